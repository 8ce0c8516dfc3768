/*
 * Keeps the driver's device bookkeeping: calibration bytes stored per device as hex text in an XML
 * file, a singleton manager that finds HID devices by vendor and product ID and follows plug and
 * unplug events, the abstract HID device base with its callback delegates, and a small
 * notification hub keyed by name. IW_DEVICE_MANAGER.sharedManager builds the manager on first use,
 * and its constructor reads the screen DPI and starts two WMI watchers. initialIW_DEVICE fills the
 * device list, and later insertion and removal events add or drop entries and post DeviceAttached
 * or DeviceDetached through NotificationCenter.defaultCenter. IW_CONFIG_DATA shares one
 * XmlDocument that each read and write reloads from disk first, preferring the per-user file to
 * the machine-wide one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Management;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace com.dormetro.iw_driver {
    class CalibrationPoint {
        public int x;
        public int y;
        public int size;

        /// <summary>
        /// When no size is given it is stored as -1.
        /// </summary>
        public CalibrationPoint(int x1,int y1,int size1 = -1) {
            x = x1;
            y = y1;
            size = size1;
        }
    }

    //-------------------------------------------------------------
    /// <summary>
    /// USB線材當作config data的設定方式去記錄已校正過的資料
    /// </summary>
    public class IW_CONFIG_DATA {
        /// <summary>
        /// Per-user folder under roaming AppData; load_custom_cali_data_path may replace it with a
        /// folder named in the registry.
        /// </summary>
        static string cali_data_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\DORMETRO\\"+ProjectInfo.prjName+"\\"+ "DRIVER_CONFIG";
        /// <summary>
        /// Machine-wide folder under CommonApplicationData, written as a second copy and read only
        /// when the per-user file is absent.
        /// </summary>
        static string common_cali_data_path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\DORMETRO\\" + ProjectInfo.prjName + "\\" + "DRIVER_CONFIG";
        /// <summary>
        /// Shared by all methods; it stays null until a file is loaded or add_and_save_config
        /// creates a fresh document, and a loaded document is kept when no file is found later.
        /// </summary>
        static private XmlDocument xmlDoc;

        /// <summary>
        /// A non-empty registry value replaces the per-user folder for the rest of the process,
        /// since the field is static; a missing key, an empty value or any registry exception
        /// leaves the current path as it is.
        /// </summary>
        private static void load_custom_cali_data_path() {
            string root = @"HKEY_CURRENT_USER\SOFTWARE\DORMETRO\" + ProjectInfo.prjName;
            try {
                object val = Microsoft.Win32.Registry.GetValue(
                        root, "custom_cali_data_path", null);
                if ((val != null)&&(val.ToString()!="")) {
                    cali_data_path = val.ToString();
                }
            }
            catch { }
        }

        /// <summary>
        /// 此method會檢查與存檔兩份，一份是common應用程式路徑，一份是一般使用者路徑，如果無權限存在common應用程式路徑，這會寫在一般使用者路徑
        /// </summary>
        /// <param name="usb_data"></param>
        /// <param name="cali_data_all_byte"></param>
        public static void add_and_save_config(UsbLibrary.UsbHidPort usb_data, Byte[] cali_data_all_byte) {
            load_custom_cali_data_path();
            try {
                if (!Directory.Exists(cali_data_path)) {
                    Directory.CreateDirectory(cali_data_path);
                }
                // Reloading first means the save keeps the entries of other devices already on
                // disk; when neither file exists the document from an earlier call, if any, is
                // reused.
                load_iw_driver_config();
                XmlNode rootNode;
                if (xmlDoc == null) {
                    xmlDoc = new XmlDocument();
                    rootNode = xmlDoc.CreateElement("iw_devices");
                    xmlDoc.AppendChild(rootNode);
                }
                // Selected again so the same code path serves both a new document and one loaded
                // from disk.
                rootNode = xmlDoc.SelectSingleNode("//iw_devices");

                //select single node
                XmlNodeList xnl = xmlDoc.SelectNodes("//iw_devices/device");
                // Entries are matched by devicePath alone, here and in get_cali_data_byte; vid and
                // pid are written as attributes but play no part in the lookup.
                XmlNode findNode = null;
                foreach (XmlNode node in xnl) {
                    if (usb_data.DevicePath == node.Attributes["devicePath"].Value) {
                        findNode = node;
                        break;
                    }
                }
                if (findNode == null) {
                    //add node
                    XmlNode node = xmlDoc.CreateElement("device");
                    rootNode.AppendChild(node);//create child node

                    XmlAttribute att_vid = xmlDoc.CreateAttribute("vid");
                    att_vid.Value = usb_data.VendorId.ToString();
                    node.Attributes.Append(att_vid);

                    XmlAttribute att_pid = xmlDoc.CreateAttribute("pid");
                    att_pid.Value = usb_data.ProductId.ToString();
                    node.Attributes.Append(att_pid);

                    XmlAttribute att_devicePath = xmlDoc.CreateAttribute("devicePath");
                    att_devicePath.Value = usb_data.DevicePath.ToString();
                    node.Attributes.Append(att_devicePath);

                    // Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} is stored as
                    // "0AFF".
                    node.InnerText = ToHexString(cali_data_all_byte);
                }
                else {
                    // A device seen before has its stored bytes replaced entirely, not merged.
                    findNode.InnerText = ToHexString(cali_data_all_byte);
                }

                // The per-user save comes first. If it throws, the common copy is not written
                // either. If the common folder or save fails, for example for lack of rights, the
                // per-user file has already been written and the exception is only logged.
                xmlDoc.Save(cali_data_path + "\\DRIVER_CONFIG.xml");
                if (!Directory.Exists(common_cali_data_path)) {
                    Directory.CreateDirectory(common_cali_data_path);
                }
                xmlDoc.Save(common_cali_data_path + "\\DRIVER_CONFIG.xml");

            }
            catch (Exception ex) {
                // Every failure ends here and is only written to the console; the caller gets no
                // sign that the save did not happen.
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// The per-user file wins whenever it exists; with neither file present the method does
        /// nothing and xmlDoc keeps its last value.
        /// </summary>
        public static void load_iw_driver_config() {
            load_custom_cali_data_path();
            string xml_path = "";
            if (File.Exists(cali_data_path + "\\DRIVER_CONFIG.xml")) {
                xml_path = cali_data_path + "\\DRIVER_CONFIG.xml";
            }else if (File.Exists(common_cali_data_path + "\\DRIVER_CONFIG.xml")) {
                xml_path = common_cali_data_path + "\\DRIVER_CONFIG.xml";
            }
            if (xml_path!="") { //有設定檔才讀
                xmlDoc = new XmlDocument();
                // With no resolver, external DTDs or entities named in the file are not fetched
                // while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(xml_path);//讀取xml檔
            }
        }


        /// <summary>
        /// Returns null when no config file has been loaded or no entry matches the path; otherwise
        /// it decodes that entry's hex text.
        /// </summary>
        public static byte[] get_cali_data_byte(string devicePath) {
            load_iw_driver_config();
            if (xmlDoc == null) {
                return null;
            }
            XmlNodeList xnl = xmlDoc.SelectNodes("//iw_devices/device");
            foreach (XmlNode node in xnl) {
                if (devicePath == node.Attributes["devicePath"].Value) {
                    // The count of skipped characters is not needed for a lookup.
                    int discarded = 0;
                    return GetBytes(node.InnerText, out discarded);
                }
            }
            return null;
        }

        /// <summary>
        /// A null array yields an empty string, as does an empty array.
        /// </summary>
        private static string ToHexString(byte[] bytes) {
            string hexString = string.Empty;
            if (bytes != null) {
                StringBuilder strB = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++) {
                    strB.Append(bytes[i].ToString("X2"));
                }
                hexString = strB.ToString();
            }
            return hexString;
        }

        /// <summary>
        /// Example: "0A:FF7" drops ':' (discarded 1), leaving "0AFF7"; the odd length drops the
        /// trailing '7' (discarded 2), and the result is {0x0A, 0xFF}.
        /// </summary>
        private static byte[] GetBytes(string hexString, out int discarded) {
            discarded = 0;
            string newString = "";
            char c;
            // remove all none A-F, 0-9, characters
            for (int i = 0; i < hexString.Length; i++) {
                c = hexString[i];
                if (Uri.IsHexDigit(c)) {
                    newString += c;
                }
                else
                    discarded++;
            }
            // if odd number of characters, discard last character
            if (newString.Length % 2 != 0) {
                discarded++;
                newString = newString.Substring(0, newString.Length - 1);
            }

            byte[] data = new byte[newString.Length / 2];
            for (int i = 0; i < data.Length; i++) {
                string byteValue = "" + newString[i * 2] + newString[(i * 2) + 1];
                data[i] = HexToByte(byteValue);
            }

            return data;
        }

        /// <summary>
        /// GetBytes always passes exactly two hex digits, so the length check cannot fire from that
        /// caller.
        /// </summary>
        private static byte HexToByte(string hex) {
            if (hex.Length > 2 || hex.Length <= 0)
                throw new ArgumentException("hex must be 1 or 2 characters in length");
            byte newByte = byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
            return newByte;
        }
    }
    //-------------------------------------------------------------

    /// <summary>
    /// Super class of all IW_DEVICE
    /// device manger 會宣告此物件
    /// Only subClass has its own iw_device_fun_obj.
    /// </summary>
    public class IW_DEVICE {
        public virtual string device_short_name() { return ""; }
        public virtual void Dispose() { }
    }

    //============================================================
    public class IW_DEVICE_MANAGER {


        /// <summary>
        /// 96 dpi is the Windows baseline for 100% scaling, so scaleFactor is 1.0 there.
        /// </summary>
        const double DEFAULT_DPI = 96.0;

        private ManagementEventWatcher watcherAttach;
        private ManagementEventWatcher watcherRemove;
        static IW_DEVICE_MANAGER m_manager;
        /// <summary>
        /// Serialises initialIW_DEVICE and both WMI handlers, which run on WMI threads, so scans
        /// and removals do not change the device list at the same time.
        /// </summary>
        private object obj = new object();//連線安全

        private const int DORMETRO_IS02_VID = 0x1778; //6008
        private const int DORMETRO_IS02_PID = 0x1202; //4610
        private const int DORMETRO_IW2ST_PID = 0x1204;//4612


        /// <summary>
        /// Set to the number of paths found for each product ID in the latest scan that found any;
        /// they are replaced on each scan, not added up.
        /// </summary>
        private int IW2_Found_count = 0;
        private int IW2ST_Found_count = 0;

        /// <summary>
        /// Order matters: index 0 creates IS02_USB_DEVICE and index 1 creates IW2ST_USB_DEVICE in
        /// the switch statements, so a new product ID also needs a matching case.
        /// </summary>
        private int[] device_enum = { DORMETRO_IS02_PID, DORMETRO_IW2ST_PID };

        

        private List<IW_DEVICE> m_IW_device_list = new List<IW_DEVICE>();

        //SetAwareness
        //http://stackoverflow.com/questions/3482811/displaying-the-name-of-the-screen-on-which-a-window-appears
        [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
        private static extern int GetDeviceCaps(IntPtr hdc, int Index);

        [DllImport("user32.dll", EntryPoint = "GetDC")]
        private static extern IntPtr GetDC(IntPtr Hwnd);

        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        private static extern int ReleaseDC(IntPtr Hwnd, IntPtr hdc);
        /// <summary>
        /// Example: a desktop at 144 dpi gives 144 / 96 = 1.5.
        /// </summary>
        public static double scaleFactor = 1.0;// 取代原本的 DPI_scale_x.
        public static int calibrationAtScreenIndex = 0;//紀錄主題驅動程式在哪個螢幕上執行，螢幕index來自螢幕排列順序來決定

        public IW_DEVICE_MANAGER() {
            double dpiX = 0, dpiY = 0;
            // DPI is read once, when the manager is built; later changes to the display scaling
            // are not picked up.
            GetDpiSetting(out dpiX, out dpiY);
            scaleFactor = dpiX / DEFAULT_DPI;// 取代原本的 DPI_scale_x.
            

            //設定watcher與handler，偵測是否有USB插入或移除
            AddUSBInsertionHandler();
            AddUSBRemovalHandler();
        }

        private void AddUSBRemovalHandler() {
            // USB removal
            watcherRemove = new ManagementEventWatcher();
            watcherRemove.EventArrived += new EventArrivedEventHandler(USBRemoved);
            // In Win32_DeviceChangeEvent, EventType 3 is device removal and 2 is device arrival;
            // each watcher receives only its own type.
            watcherRemove.Query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");
            // Events are delivered asynchronously on a WMI thread, so handlers run off the UI
            // thread.
            watcherRemove.Start();
        }

        private void AddUSBInsertionHandler() {
            //USB insertion
            watcherAttach = new ManagementEventWatcher();
            watcherAttach.EventArrived += new EventArrivedEventHandler(USBAdded);
            watcherAttach.Query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");
            watcherAttach.Start();

        }
        /// <summary>
        /// A removal event does not say which device left, so every listed device's path is checked
        /// against the HID paths present now; each missing one is dropped and reported with the
        /// device as sender. Iterating a ToArray copy allows removal from the list inside the loop.
        /// </summary>
        private void USBRemoved(object sender, EventArgs e) {
            lock (obj) {
                try {
                    foreach (IW_DEVICE iw_device in m_IW_device_list.ToArray()) {
                        if (!UsbLibrary.HIDDevice.FindDevicePathInHID((iw_device as IW_DEVICE_with_HIDReport).usb.DevicePath)) {
                            m_IW_device_list.Remove(iw_device);
                            NotificationCenter.defaultCenter.postNotification(NOTIFY_TYPE.DeviceDetached, iw_device, null);
                        }
                    }
                }
                catch (Exception ex) {
                    // Any exception ends the pass quietly, and devices not yet checked stay listed
                    // until the next removal event.
                    return;
                }
            }
        }

        /// <summary>
        /// Each arrival event rescans every product ID and adds only paths not already listed, so
        /// repeated events or unrelated USB devices add no duplicates. Observers of DeviceAttached
        /// run while the lock is held.
        /// </summary>
        private void USBAdded(object sender, EventArgs e) {
            lock (obj) {
                //添加在此的target PID都需要被開始偵測，並且顯示在轉接頭該有的資訊
                for (int pid_index = 0; pid_index < device_enum.Length; pid_index++) {
                    List<String> device_path_list = UsbLibrary.HIDDevice.FindDeviceVidPid_DevicePath(DORMETRO_IS02_VID, device_enum[pid_index]);

                    if (device_path_list.Count > 0) {  //discover device
                        switch (pid_index) {
                        case 0:
                            IW2_Found_count = device_path_list.Count;
                            for (int count = 0; count < device_path_list.Count; count++) {
                                if (!IW_device_list_contain_devicePath(device_path_list[count])) {
                                    IW_DEVICE iw2_usb_obj = new IS02_USB_DEVICE(DORMETRO_IS02_VID, DORMETRO_IS02_PID, device_path_list[count]);
                                    m_IW_device_list.Add(iw2_usb_obj);
                                    NotificationCenter.defaultCenter.postNotification(NOTIFY_TYPE.DeviceAttached, iw2_usb_obj, null);
                                }
                            }
                            break;
                        case 1:
                            IW2ST_Found_count = device_path_list.Count;
                            for (int count = 0; count < device_path_list.Count; count++) {
                                if (!IW_device_list_contain_devicePath(device_path_list[count])) {
                                    IW_DEVICE iw2ST_usb_obj = new IW2ST_USB_DEVICE(DORMETRO_IS02_VID, DORMETRO_IW2ST_PID, device_path_list[count]);
                                    m_IW_device_list.Add(iw2ST_usb_obj);
                                    NotificationCenter.defaultCenter.postNotification(NOTIFY_TYPE.DeviceAttached, iw2ST_usb_obj, null);
                                }
                            }
                            break;
                        default:
                            break;
                        }

                    }
                }
            }
        }



        //方便以devicePath查詢Usb，以判斷是否為新插入的Usb裝置
        private bool IW_device_list_contain_devicePath(string devicePath) {
            // Linear search by devicePath; it assumes every listed device is an
            // IW_DEVICE_with_HIDReport.
            foreach (IW_DEVICE iwDevice in m_IW_device_list) {
                if ((iwDevice as IW_DEVICE_with_HIDReport).usb.DevicePath == devicePath) {
                    return true;
                }
            }
            return false;
        }

        public static IW_DEVICE_MANAGER sharedManager {
            get {
                // Created on first access, which also starts the USB watchers.
                if (m_manager == null) {
                    m_manager = new IW_DEVICE_MANAGER();
                }
                return m_manager;
            }
        }




        private void GetDpiSetting(out double DpiX, out double DpiY) {
            try {
                IntPtr desktopDc = GetDC(IntPtr.Zero);
                // Reads the horizontal and vertical DPI of the whole-screen device context
                // obtained with a zero window handle.
                DpiX = GetDeviceCaps(desktopDc, /* LOGPIXELSX */88);
                DpiY = GetDeviceCaps(desktopDc, /* LOGPIXELSY */90);
                ReleaseDC(IntPtr.Zero, desktopDc);
            }
            catch (Exception ex) {
                // If a native call throws, both values fall back to 96, so scaleFactor becomes
                // 1.0.
                DpiX = DEFAULT_DPI;
                DpiY = DEFAULT_DPI;
            }
        }



        /// <summary>
        /// 如果Device Manager已經初始設備驅動，則無須反覆呼叫此method。
        /// 這method 這個model主要使用在驅動設備中，僅呼叫一次用來取IW_DEVICE列表。除非需求只需要IW_DEVICE指派給GestureMagicianDriver使用。
        /// </summary>
        /// <version>20190720 fix for 轉接頭與#3009B model帶來的影響。</version>
        /// <returns>成功搜索到任何一台硬體。</returns>
        public bool initialIW_DEVICE() {
            // Unlike USBAdded, this clears the list and builds a new device object for every path
            // found, and posts no DeviceAttached notifications.
            bool haveFoundIWObj = false;
            lock (obj) {
                IW2_Found_count = 0;
                IW2ST_Found_count = 0;
                m_IW_device_list.Clear();
                for (int pid_index = 0; pid_index < device_enum.Length; pid_index++) {
                    List<String> device_path_list = UsbLibrary.HIDDevice.FindDeviceVidPid_DevicePath(DORMETRO_IS02_VID, device_enum[pid_index]);
                    //--
                    if (device_path_list.Count > 0) {  //discover device
                        switch (pid_index) {
                        case 0:
                            IW2_Found_count = device_path_list.Count;
                            haveFoundIWObj = true; //true value means found IW_DEVICES.
                            for (int count = 0; count < device_path_list.Count; count++) {
                                m_IW_device_list.Add(new IS02_USB_DEVICE(DORMETRO_IS02_VID, DORMETRO_IS02_PID, device_path_list[count]));
                            }
                            break;
                        case 1:
                            IW2ST_Found_count = device_path_list.Count;
                            haveFoundIWObj = true; //true value means found IW_DEVICES.
                            for (int count = 0; count < device_path_list.Count; count++) {
                                m_IW_device_list.Add(new IW2ST_USB_DEVICE(DORMETRO_IS02_VID, DORMETRO_IW2ST_PID, device_path_list[count]));
                            }
                            break;
                        default:
                            break;
                        }
                    }
                }
            }
            // True when at least one path was found for either product ID.
            return haveFoundIWObj; //false value means no IW_DEVICE was found.
        }


        public List<IW_DEVICE> iw_device_list {
            // Returns the live list, not a copy, so entries added or removed later by the watcher
            // threads show up to callers holding it.
            get { return m_IW_device_list; }
        }


    }

    /// <summary>
    /// Super class of all IW_DEVICE_with_HID
    /// This class has defines override methods.
    /// </summary>
    public abstract class IW_DEVICE_with_HIDReport : IW_DEVICE {

        /// <summary>
        /// The manager and the calibration file use this port's DevicePath as the key for the
        /// device.
        /// </summary>
        public UsbLibrary.UsbHidPort usb;

        // 封裝繪製所需參數 point. color type 和 bool tell usage ,Yes to  draw point or just use it into something , like cleaning.
        public delegate void delegate2Int(double should_seen_x, double should_seen_y, int pen_number, bool draw_or_clean);
        public delegate2Int draw_should_seen_pt;

        /// <summary>
        /// formerly iw_device_state
        /// </summary>
        public enum IS02_data_state { calibration_step1, calibration_step2, after_calibration_complete, after_calibration_complete_not_ready}
        public IS02_data_state data_state;


        // 顯示 calibration 的校正數據 ( 右上角  )
        public delegate void delegateCalibrationResult(object result_str);
        public delegateCalibrationResult calibration_result;

        // 校正時，十字叉要顯示的點
        public delegate void delegateChangeCrossHairPoint(int calibration_point_count);
        public delegateChangeCrossHairPoint changeCrossHairPoint;

        // 送出  校正完成訊號 給  IW_DEVICE
        public delegate void delegateReCalibration();
        /// <summary>
        /// Delegate fields are set by whoever uses the device.
        /// </summary>
        public delegateReCalibration re_calibration; // notify receiver all screens are ready to redo calibration

        // device is ready for work or not ?
        public delegate void delegateReceiverLost(bool isLost, int receiver_status_flag);
        public delegateReceiverLost receiverLost;

        public delegate void dele_setPercent(float percent);
        /// <summary>
        /// Matches the signature of the progress controls' setPercent, so one of those methods can
        /// be assigned here.
        /// </summary>
        public dele_setPercent setPercent;

        public abstract void start_check_data_received_timer();
        public abstract void setMouseEventOffset(int left_offset, int top_offset);
        public abstract void setCalibrationResolution(System.Drawing.Size resolution);

        public abstract bool calibrationWrite(byte[,] cali_data, bool writeFile);



        public abstract void go_calibration_step2();

        public abstract void pause();
        public abstract bool reset_device(int step = 1);
        public abstract void resume();


        public bool receiverAvailable { get; set; } //indicate receiver was lost.



        public virtual void rewrite_cali_data() { } //for IS2

        public IW_DEVICE_with_HIDReport() {
            // The port is created and its events are hooked here; the general arrival and removal
            // handlers only log, and the specified-device handlers do nothing.
            usb = new UsbLibrary.UsbHidPort();

            usb.OnDeviceArrived += new EventHandler(usb_OnDeviceArrived);
            usb.OnDeviceRemoved += new EventHandler(usb_OnDeviceRemoved);
            usb.OnSpecifiedDeviceArrived += new EventHandler(usb_OnSpecifiedDeviceArrived);
            usb.OnSpecifiedDeviceRemoved += new EventHandler(usb_OnSpecifiedDeviceRemoved);
        }
        void usb_OnDeviceArrived(object sender, EventArgs e) {
            System.Console.WriteLine("Found a Device");
        }
        void usb_OnDeviceRemoved(object sender, EventArgs e) {
            System.Console.WriteLine("Device was removed");
        }
        void usb_OnSpecifiedDeviceArrived(object sender, EventArgs e) {

        }
        void usb_OnSpecifiedDeviceRemoved(object sender, EventArgs e) {

        }






        #region Mock
        public int use_iw_driver_in_screen { get; set; }
        #endregion

    }

    //=========================================================================================
    //=========================================================================================
    //=========================================================================================
    //========================================================================================= NotificationCenter Imitation


    public class NotificationCenter {
        //A NotificationCenter is also a singleton.
        private NotificationCenter() { }


        public abstract class Notification {
            public const string LOGKIT = "LOGKIT";
        }


        //definition of DelegateFunctionName
        public delegate void NotificationObserver(string notificationName, object sender, object userInfo);//objc裡面沒有訂defines，但與該代理相對應的方法名則定義在notification頭標檔中.
        /// <summary>
        /// One multicast delegate per notification name; an entry exists only while it has at least
        /// one observer.
        /// </summary>
        private Dictionary<string, NotificationObserver> m_ObserverDictionary = new Dictionary<string, NotificationObserver>();

        //Singleton
        private static NotificationCenter m_DefaultCenter;

        // return a "NotificationCenter" object..
        public static NotificationCenter defaultCenter {
            // Created on first access with no locking.
            get {
                if (m_DefaultCenter == null)
                    m_DefaultCenter = new NotificationCenter();
                return m_DefaultCenter;
            }
        }

        // Register or Subscribe
        // #version 20180817
        // adapt for module_communication_can_post_notification feature.
        public void addNotificationObserver(string notificationName, NotificationObserver observer) {
            // Combining with += means several observers of one name are all called, in the order
            // they subscribed; adding the same observer twice makes it run twice per post.
            if (m_ObserverDictionary.ContainsKey(notificationName))
                m_ObserverDictionary[notificationName] += observer;
            else
                m_ObserverDictionary[notificationName] = observer;
        }

        public void removeNotificationObserver(string notificationName, NotificationObserver observer) {
            // -= takes off the most recently added matching observer; when none remain the entry
            // is removed so that later posts skip the name.
            if (m_ObserverDictionary.ContainsKey(notificationName) && (m_ObserverDictionary[notificationName] -= observer) == null) {
                m_ObserverDictionary.Remove(notificationName);
            }
        }

        /// <summary>
        /// Runs synchronously on the posting thread and ignores names with no observers; an
        /// exception from one observer propagates to the poster and skips the observers after it.
        /// </summary>
        public void postNotification(string notificationName, object sender, object userInfo) {
            if (m_ObserverDictionary.ContainsKey(notificationName)) {
                m_ObserverDictionary[notificationName](notificationName, sender, userInfo);
            }
        }
    }

    /// <summary>
    /// These strings are the keys used with NotificationCenter; the manager posts DeviceAttached
    /// and DeviceDetached with the device as sender and null user info.
    /// </summary>
    public class NOTIFY_TYPE {
        public const string DeviceAttached = "DeviceAttached"; //8990時偵測到硬體插入時抛出此notify，直到收到硬體Ready的Event。
        public const string DeviceDetached = "DeviceDetached";
        public const string DeviceConnect = "DeviceConnect";
        public const string DeviceDisconnect = "DeviceDisconnect";
    }
}
