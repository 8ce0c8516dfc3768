/*
 * Runs a mostly hidden window that hosts a tray icon and a pop-up device menu, and drives
 * calibration, language and update flows around attached devices. The constructor sets up file
 * logging, a registered window message, the tray icon, the helper windows and the shared device
 * manager, then subscribes to attach, detach, connect and disconnect notifications and reads
 * startup options from the registry. Device callbacks are moved onto the UI thread with
 * Dispatcher.Invoke, rebuild or update the menu's device panel, and show or hide a lost-device
 * window. Choosing a language swaps a merged resource dictionary, saves the code under keyName and
 * re-applies the texts set in code. The update check runs on its own STA thread, queries a web
 * service, downloads and unzips the newest package, and reports progress and results to the
 * settings window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using System.IO.Ports;
using NLog;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using System.Management;
using System.Net;
using System.ComponentModel;

namespace com.dormetro.iw_driver
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
        /// <summary>
        /// Created late in the constructor, after the first set_lang_ui call, so the second
        /// set_lang_ui call is the one that gives it the chosen font.
        /// </summary>
        public Pre_CalibrationWindow pre_calibrationWindow;
        
        /// <summary>
        /// Holds the id from RegisterWindowMessage, set in the constructor. RegisterWindowMessage
        /// returns the same id to any process that registers the same string, so another process
        /// can send this message to make WndProc open the menu.
        /// </summary>
        int WM_IS02_SHOW_CONTROL_PANEL = 0;
        //wpf related
        private NotifyIcon m_notifyIcon;
        public static IPC_Client ipcClient = new IPC_Client();
        /// <summary>
        /// Copied from IW_DEVICE_MANAGER.scaleFactor. Screen bounds are in physical pixels and WPF
        /// positions are in device-independent units, so positions are divided by this value; at
        /// 1.5, a screen left edge of 2880 pixels becomes 1920.
        /// </summary>
        public static double scaleFactor = 1;
        public static CalibrationWindow cali_window;
        public static SelectScreenWindow selectScreen_window;
        public static ScreenIdentifyWindow screenIdentify_window;
        /// <summary>
        /// Shared logger, set in the constructor once the file target is configured.
        /// </summary>
        public static Logger myNLog;
        private NewIWDriverMenu newContextMenu;
        private Window_Settings settingUI;
        //about HID device
        private IW_DEVICE_MANAGER iw_device_mgr;
        /// <summary>
        /// Full registry path used with Registry.GetValue and SetValue. It holds the "language" and
        /// "OpenControlCenterOnStartUp" values.
        /// </summary>
        String keyName = "HKEY_CURRENT_USER\\Software\\DORMETRO\\" + ProjectInfo.prjName;
        /// <summary>
        /// The app counts as starting at logon when this key has a value named ProjectInfo.prjName.
        /// </summary>
        String RunOnStartupKeyName = "HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
        ImageSource checkImg = (ImageSource)new ImageSourceConverter().ConvertFromString("pack://application:,,,/com.dormetro.iw_driver;component/images/icon/v3/check.png");
        /// <summary>
        /// Holds the registry value as read: the string "1" at startup, or the int 0 or 1 after
        /// toggling. Every comparison goes through Convert.ToString so that both forms match "1".
        /// </summary>
        object openControlCenter = null;
        protected const int DIGCF_DEVICEINTERFACE = 0x10;
        protected const int DIGCF_PRESENT = 0x02;
        public const uint WM_DEVICECHANGE = 0x0219;

        /// <summary>
        /// Non-null only while a lost-device alert exists. Usb_Device_Alive creates it when null
        /// and sets it back to null when the device returns.
        /// </summary>
        private LostDeviceWindow lostDeviceWindow;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "RegisterWindowMessage")]
        private static extern int RegisterWindowMessage(string lpString);

        [DllImport("setupapi.dll", SetLastError = true, EntryPoint = "SetupDiGetClassDevs")]
        protected static extern IntPtr SetupDiGetClassDevs(ref Guid gClass, [MarshalAs(UnmanagedType.LPStr)] string strEnumerator, IntPtr hParent, UInt32 nFlags);

        [DllImportAttribute("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImportAttribute("user32.dll", EntryPoint = "FindWindowEx")]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        /// <summary>
        /// Used by RefreshTrayArea to learn how far to sweep a tray toolbar.
        /// </summary>
        [DllImportAttribute("user32.dll", EntryPoint = "GetClientRect")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImportAttribute("user32.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 msg, int wParam, int lParam);

        /// <summary>
        /// The field order must match the Win32 RECT layout for GetClientRect to fill it correctly.
        /// </summary>
        public struct RECT { public int left, top, right, bottom; }




        /// <summary>
        /// The order of the steps matters. SourceInitialized is subscribed before Show so that the
        /// WndProc hook is attached when the handle is created, Hide then removes the window from
        /// view, and the device manager and observers are set up only after the menu and helper
        /// windows exist, because their handlers use them.
        /// </summary>
        public MainWindow()
		{
            InitializeComponent();
            //setup logger
            NLog.Targets.FileTarget fileTarget = new NLog.Targets.FileTarget();
            // Each entry gets a timestamp, the logger name and the message.
            fileTarget.Layout = "${longdate} ${logger} ${message}";
            fileTarget.FileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\DORMETRO\\" + ProjectInfo.prjName + "\\Driver_Log\\driver_log.log";

            // DeleteOldFileOnStartup starts a fresh log every run, and AutoFlush with
            // KeepFileOpen=false puts each entry on disk as soon as it is written.
            fileTarget.KeepFileOpen = false;
            fileTarget.Encoding = System.Text.Encoding.UTF8;
            fileTarget.AutoFlush = true;
            fileTarget.DeleteOldFileOnStartup = true;
            NLog.Config.SimpleConfigurator.ConfigureForTargetLogging(fileTarget, LogLevel.Debug);

            myNLog = LogManager.GetLogger("-" + ProjectInfo.prjName + " MainWindow-");
            myNLog.Debug("log start");
            myNLog.Debug("Ver. "+FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.ToString());

            // If the registration fails, the field stays 0 and WndProc compares against 0.
            WM_IS02_SHOW_CONTROL_PANEL = RegisterWindowMessage("WM_IS02_SHOW_CONTROL_PANEL");


            //refresh tray area
            RefreshTrayArea();

            //tray
            newContextMenu = new NewIWDriverMenu();
            settingUI = new Window_Settings();
            SourceInitialized += MainWindow_SourceInitialized;
            // Show creates the window handle and raises SourceInitialized. Hide follows right
            // after the tray icon is set up, so the main window does not stay on screen.
            Show();
            //notify icon 
            m_notifyIcon = new System.Windows.Forms.NotifyIcon();
            m_notifyIcon.Icon = Properties.Resources.iwdriver_control_2x;
            m_notifyIcon.Visible = true;
            // Any mouse button on the tray icon opens the device menu.
            m_notifyIcon.MouseDown += m_notifyIcon_MouseDown;
            Hide();

            cali_window = new CalibrationWindow();
            cali_window.Hide();
            cali_window.Visibility = System.Windows.Visibility.Hidden;
            // The handler positions the window on the target screen each time it becomes visible.
            cali_window.IsVisibleChanged += new DependencyPropertyChangedEventHandler(cali_window_IsVisibleChanged);



            selectScreen_window = new SelectScreenWindow();
            selectScreen_window.Hide();
            screenIdentify_window = new ScreenIdentifyWindow();
            screenIdentify_window.Hide();
            // First language pass, before the device list is built. newContextMenu already exists
            // here, and SetLanguageDictionary reads its Visibility.
            set_lang_ui();

            //create device manager
            iw_device_mgr = IW_DEVICE_MANAGER.sharedManager;
            scaleFactor = IW_DEVICE_MANAGER.scaleFactor;
            //initial _device_connection_list
            if (iw_device_mgr.initialIW_DEVICE() == true)
			{
				//init the device list
				UI_initial_device_list();
			}


            //link the event function
            newContextMenu.action = menuAction;
            //link the event function to observer
            NotificationCenter.defaultCenter.addNotificationObserver(NOTIFY_TYPE.DeviceAttached, AttachDevice);
            NotificationCenter.defaultCenter.addNotificationObserver(NOTIFY_TYPE.DeviceDetached, DetachDevice);

            NotificationCenter.defaultCenter.addNotificationObserver(NOTIFY_TYPE.DeviceConnect, ConnectDevice);
            NotificationCenter.defaultCenter.addNotificationObserver(NOTIFY_TYPE.DeviceDisconnect, DisconnectDevice);

            //read and test show windows.
            openControlCenter = Registry.GetValue(keyName, "OpenControlCenterOnStartUp", "1");
            if (Convert.ToString(openControlCenter) == "1")
            {
                open_control_panel();
                newContextMenu.menu_showMenuOnStart_Enabled = true;
            }
            else
            {
                newContextMenu.menu_showMenuOnStart_Enabled = false;
            }

            // Only the presence of the Run value is checked, not the path it holds.
            if (Registry.GetValue(RunOnStartupKeyName, ProjectInfo.prjName, null) == null)
            {
                newContextMenu.runOnStart_Enabled = false;
            }
            else
            {
                newContextMenu.runOnStart_Enabled = true;
            }
            try
            {
                Object objOpenAnnotatorOnScreen = Registry.GetValue("HKEY_CURRENT_USER\\Software\\DORMETRO\\" + ProjectInfo.prjName, "open_annotator_on_screen_num", null);
            }
            catch (Exception exc)
            {
            }

            link_functionPtr();
            pre_calibrationWindow = new Pre_CalibrationWindow();
            // Runs again now that pre_calibrationWindow exists, so changeFontFamily reaches it as
            // well.
            set_lang_ui();
            this.Closed += new EventHandler(MainWindow_Closed);
        }
        /// <summary>
        /// Kills every process whose name equals ProjectInfo.prjName, which includes this process
        /// when its executable has that name. Exceptions from the lookup or from Kill are
        /// swallowed.
        /// </summary>
        void MainWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                Process[] workers = Process.GetProcessesByName(ProjectInfo.prjName);
                foreach (Process worker in workers)
                {
                    worker.Kill();
                }
            }
            catch
            {
                //ignore...
            }
        }
        private void link_functionPtr()
	    {
	    }

	    /// <summary>
	    /// Writes the screen number under a separate registry key, and discards any registry
	    /// exception.
	    /// </summary>
	    private void reopenAnnoOnScreen(int onScreen)
	    {
            try
            {
                Registry.SetValue("HKEY_CURRENT_USER\\Software\\DORMETRO\\Annotator", "open_annotator_on_screen_num", onScreen);
            }
            catch (Exception exc)
            {
                // do nothing for safety
            }
	    }

		private delegate void dele_AttachDevice(string msg, object sender, object obj);
		/// <summary>
		/// The whole device panel is rebuilt instead of adding one item, so the "(n)" suffixes are
		/// renumbered. Passing isAlive=true hides any lost-device alert and may restart
		/// calibration.
		/// </summary>
		private void AttachDevice(string msg, object sender, object obj){
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new dele_AttachDevice(this.AttachDevice), new object[] {msg, sender, obj});
                return;
            }
			System.Console.WriteLine("Device Attach");
			UI_initial_device_list();
            restart_show_menu();
            String title = System.Windows.Application.Current.Resources["lang_Menu_Status_disconnected"].ToString();
            // The localized strings contain the literal "IW2". It is replaced by the short name of
            // the device that raised the event, when that device is an IW_DEVICE_with_HIDReport.
            if (sender is IW_DEVICE_with_HIDReport)
                title = title.Replace("IW2", (sender as IW_DEVICE_with_HIDReport).device_short_name());

            String text = System.Windows.Application.Current.Resources["lang_error_msg_title_plz_connect_receiver"].ToString();
            if (sender is IW_DEVICE_with_HIDReport)
                text = text.Replace("IW2", (sender as IW_DEVICE_with_HIDReport).device_short_name());

            AlertClass newAlert = new AlertClass(title, text);
            this.Usb_Device_Alive(true, newAlert, null);
            refresh_No_Device_mark();
		}

        private delegate void dele_DetachDevice(string msg, object sender, object obj);
		/// <summary>
		/// Shows the lost-device alert, hides calibration, then removes the panel item whose Tag is
		/// the detached device object itself (a reference comparison) and disposes that device.
		/// </summary>
		private void DetachDevice(string msg, object sender, object obj){
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new dele_DetachDevice(this.DetachDevice), new object[] { msg, sender, obj });
                return;
            }
            String title = System.Windows.Application.Current.Resources["lang_Menu_Status_disconnected"].ToString();
            if (sender is IW_DEVICE_with_HIDReport)
                title = title.Replace("IW2", (sender as IW_DEVICE_with_HIDReport).device_short_name());

            String text = System.Windows.Application.Current.Resources["lang_error_msg_title_plz_connect_receiver"].ToString();
            if (sender is IW_DEVICE_with_HIDReport)
                text = text.Replace("IW2", (sender as IW_DEVICE_with_HIDReport).device_short_name());

            AlertClass newAlert = new AlertClass(title, text);
            this.Usb_Device_Alive(false, newAlert, null);
            cali_window.Visibility = System.Windows.Visibility.Hidden;

            foreach (UC_iw_device controlItem in newContextMenu.devicePanel.Children)
			{
				if (controlItem.Tag == sender)
				{
					(controlItem.Tag as IW_DEVICE).Dispose() ;
					// The break that follows is required: removing from Children inside this
					// foreach makes the next step of the enumeration throw.
					newContextMenu.devicePanel.Children.Remove(controlItem);
					// Recomputed so that whichever item is now first gets the rounded top corners.
					Adjust_UC_iw_device_corner();
					restart_show_menu();
					break;
				}
			}
            refresh_No_Device_mark();
        }

        /// <summary>
        /// The "no device" placeholder is shown only when the panel has no items.
        /// </summary>
        private void refresh_No_Device_mark()
        {
            if(newContextMenu.devicePanel.Children.Count > 0){
                newContextMenu.no_device.Visibility = System.Windows.Visibility.Collapsed;
            }else{
                newContextMenu.no_device.Visibility = System.Windows.Visibility.Visible;
            }
        }

		/// <summary>
		/// obj must be a boxed int holding a ConnectStatus value, otherwise the cast throws.
		/// NO_ERROR hides the alert and marks the item connected, FIRST_TIME_FAILED does nothing,
		/// and RECONNECT_FAILED shows the alert with isAlive false because hasIssue stays true.
		/// </summary>
		private void ConnectDevice(string msg, object sender, object obj){
			
			int state = (int)obj;


			bool hasIssue = true;
			//success
			if(state == (int)ConnectStatus.NO_ERROR){
				hasIssue = false;
                this.Usb_Device_Alive(!hasIssue, new AlertClass("", ""));
				change_iw_device_status(sender as IW_DEVICE, true);
			}
			//fail while 1st connecting
			if (state == (int)ConnectStatus.FIRST_TIME_FAILED)
			{

			}
			//failed while during reconnecting
			if (state == (int)ConnectStatus.RECONNECT_FAILED)
			{
                String title = System.Windows.Application.Current.Resources["lang_error_msg_title_plz_cam_disconnected"].ToString();
                if (sender is IW_DEVICE_with_HIDReport)
                    title = title.Replace("IW2", (sender as IW_DEVICE_with_HIDReport).device_short_name());

                String text = System.Windows.Application.Current.Resources["lang_error_msg_content_plz_cam_disconnected"].ToString();
                AlertClass newAlert = new AlertClass(title, text);
                // No device is passed, so Usb_Device_Alive centers the alert on screen index 0.
                this.Usb_Device_Alive(!hasIssue, newAlert, null);
			}
		}

		/// <summary>
		/// Only RECONNECT_FAILED has an effect here. hasIssue is still true in that branch, so the
		/// alert is always shown and the item is always marked disconnected.
		/// </summary>
		private void DisconnectDevice(string msg, object sender, object obj){
			int state = (int)obj;

            bool hasIssue = true;
			//success
			if(state == (int)ConnectStatus.NO_ERROR){	
				hasIssue = false;
			}
			//fail while 1st connecting
			if (state == (int)ConnectStatus.FIRST_TIME_FAILED)
			{
                
            }
            //failed while during reconnecting
			if (state == (int)ConnectStatus.RECONNECT_FAILED)
			{
                String title = System.Windows.Application.Current.Resources["lang_error_msg_title_plz_cam_disconnected"].ToString();
                if (sender is IW_DEVICE_with_HIDReport)
                    title = title.Replace("IW2", (sender as IW_DEVICE_with_HIDReport).device_short_name());

                String text = System.Windows.Application.Current.Resources["lang_error_msg_content_plz_cam_disconnected"].ToString();
                AlertClass newAlert = new AlertClass(title, text);
                // Passing sender lets Usb_Device_Alive place the alert on that device's screen
                // when there are several monitors.
                this.Usb_Device_Alive(!hasIssue, newAlert, sender);
                if(hasIssue )
                    change_iw_device_status(sender as IW_DEVICE, false);
			}
		}

        private delegate void dele_change_iw_device_status(IW_DEVICE specified_iw_device, bool isConnected);
		/// <summary>
		/// Every child of devicePanel is cast to UC_iw_device, and the first item whose Tag is the
		/// same object as the device is updated.
		/// </summary>
		private void change_iw_device_status(IW_DEVICE specified_iw_device, Boolean isConnected){            
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new dele_change_iw_device_status(change_iw_device_status), new object[] { specified_iw_device, isConnected });
                return;
            }
            foreach(var item in newContextMenu.devicePanel.Children){
                if( ((UC_iw_device)item).Tag == specified_iw_device){
                    ((UC_iw_device) item).IsConnected = isConnected;
					break;
				}
			}
		}

		/// <summary>
		/// Makes two passes: the first counts devices per short name, and the second adds a "(n)"
		/// suffix only when a name occurs more than once. For the list IW2, IW2S, IW2 the labels
		/// are "IW2 (1)", "IW2S", "IW2 (2)". Other short names never get a suffix.
		/// </summary>
		private void UI_initial_device_list(){
            //count the iw2 & iw2s
            var iw2_count = 0;
            var iw2s_count = 0;
            for (int i = 0; i < iw_device_mgr.iw_device_list.Count; i++)
            {
                if (iw_device_mgr.iw_device_list[i].device_short_name() == "IW2")
                    iw2_count++;
                else if (iw_device_mgr.iw_device_list[i].device_short_name() == "IW2S")
                    iw2s_count++;
            }
            var iw2_index = 0;
            var iw2s_index = 0;
            // Cleared first so that repeated rebuilds do not duplicate items.
            newContextMenu.devicePanel.Children.Clear();
			for (int i = 0; i < iw_device_mgr.iw_device_list.Count; i++){
				UC_iw_device UCDevice = new UC_iw_device();                
				UCDevice.DeviceName =  iw_device_mgr.iw_device_list[i].device_short_name();
                if (iw_device_mgr.iw_device_list[i].device_short_name() == "IW2" && iw2_count > 1)
                {
                    iw2_index++;
                    UCDevice.DeviceName += " (" + iw2_index + ")";
                }
                else if (iw_device_mgr.iw_device_list[i].device_short_name() == "IW2S" && iw2s_count > 1)
                {
                    iw2s_index++;
                    UCDevice.DeviceName += " (" + iw2s_index + ")";
                }
				// The Tag holds the device object itself, and detach and status updates find the
				// item by reference through it.
				UCDevice.Tag = iw_device_mgr.iw_device_list[i];
				UCDevice.calibration = device_call_calibration;
				newContextMenu.devicePanel.Children.Add(UCDevice);
			}
			Adjust_UC_iw_device_corner();
            refresh_No_Device_mark();
		}

        /// <summary>
        /// The first item gets 5-unit rounded top corners and all others are square, so the panel's
        /// rounded top edge follows whichever item comes first.
        /// </summary>
        private void Adjust_UC_iw_device_corner()
        {
            for (int i = 0; i < newContextMenu.devicePanel.Children.Count; i++){
                
				if( i == 0 && newContextMenu.devicePanel.Children[i] is UC_iw_device){
					(newContextMenu.devicePanel.Children[i] as UC_iw_device).CornerRadius = new CornerRadius(5.0, 5.0, 0.0, 0.0);
				}else{
					(newContextMenu.devicePanel.Children[i] as UC_iw_device).CornerRadius = new CornerRadius(0.0, 0.0, 0.0, 0.0);
				}
			}
        }


        /// <summary>
        /// The selected device must be handed to cali_window before show_pre_calibrationWindow
        /// runs, because that method reads it back with get_on_activity_iw_device and uses its
        /// short name.
        /// </summary>
        private void device_call_calibration(Object obj)
        {
            var iw_device = (obj as UC_iw_device).Tag as IW_DEVICE_with_HIDReport;
            cali_window.SetIW_Device_acivity(ref iw_device);
            // do calibration request here
            contextmenu_calibrate_Click(null, null);
        }

        private void device_call_diagnosis(Object obj)
        {
            var iw_device = (obj as UC_iw_device).Tag as IW_DEVICE_with_HIDReport;
            cali_window.SetIW_Device_acivity(ref iw_device);
            // do diagnosis request here
            contextmenu_diagnosis_Click(null, null);
        }

        /// <summary>
        /// Returns -1 for every input.
        /// </summary>
        private int get_item_named_index(string itemName)
        {
            return -1;
        }

        /// <summary>
        /// Uses the stored language when there is one. Otherwise, UI cultures starting with "zh"
        /// keep their full lowercased name (zh-TW becomes zh-tw, matching a switch case) and all
        /// others keep their first two letters (fr-CA becomes fr). The "as String" cast gives null
        /// for a non-string registry value, and SetLanguageDictionary then falls back to English.
        /// </summary>
        private void set_lang_ui()
        {
            object languageID = Registry.GetValue(keyName, "language", null);
            
            if (languageID == null)
            {
                languageID = CultureInfo.CurrentUICulture.Name.StartsWith("zh") ? CultureInfo.CurrentUICulture.Name.ToLower() : CultureInfo.CurrentUICulture.Name.Substring(0, 2);
            }
            var menuItemIndex = get_item_named_index("contextmenu_language");
            SetLanguageDictionary(languageID as String);
            settingUI.setPresetLang(languageID as String);
        }

		/// <summary>
		/// IsVisibleChanged fires on both show and hide, so the window is positioned only when it
		/// becomes Visible. A single screen, or a primary target screen, puts it at 0,0. Otherwise
		/// it goes to the target screen's working-area origin divided by scaleFactor; at 1.25, a
		/// left edge of 2400 pixels gives 1920.
		/// </summary>
		void cali_window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e){
			//0 = visible, others = invisible
			if (((Window)(sender)).Visibility == System.Windows.Visibility.Visible){
                if (System.Windows.Forms.Screen.AllScreens.Length == 1)
                {
                    (sender as Window).Left = 0;
                    (sender as Window).Top = 0;
                }
                else{
                    // IW_DEVICE_MANAGER.calibrationAtScreenIndex must be a valid index into
                    // AllScreens.
                    if (System.Windows.Forms.Screen.AllScreens[IW_DEVICE_MANAGER.calibrationAtScreenIndex].Primary)
                    {
                        (sender as Window).Left = 0;
                        (sender as Window).Top = 0;
                    }
                    else
                    {
                        var devToStart = System.Windows.Forms.Screen.AllScreens[IW_DEVICE_MANAGER.calibrationAtScreenIndex];
                        var bounds = devToStart.WorkingArea;
                        (sender as Window).Left = bounds.Left / scaleFactor;
                        (sender as Window).Top = bounds.Top / scaleFactor;
                    }
                }
                
                (sender as CalibrationWindow).set_mouseEventOffset((int)(sender as Window).Left, (int)(sender as Window).Top);
			}
		}

		private void openControlCenterOnStartUp_check_change(object sender, RoutedEventArgs e){
			int itemIndex = get_item_named_index("contextmenu_check_ShowControlCenterOnProgramStartup");
            
		}


		/// <summary>
		/// An HwndSource exists only once the native window has been created, which is why the hook
		/// is attached here and not in the constructor.
		/// </summary>
		private void MainWindow_SourceInitialized(Object sender, EventArgs e) {
            System.Windows.Interop.HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source.AddHook(WndProc);
		}
        private delegate void dele_Usb_Device_Alive(Boolean isAlive, AlertClass alertText, Object iw_device = null);
        private Boolean no_more_alert = false;
		/// <summary>
		/// Must run on the UI thread, so calls from other threads are re-invoked through the
		/// Dispatcher. When the device is lost, the alert window is created only if none exists and
		/// no_more_alert is false, then centered on the chosen screen. When the device is back, the
		/// alert is dropped and a calibration in progress may restart.
		/// </summary>
		public void Usb_Device_Alive(Boolean isAlive, AlertClass alertText, Object iw_device = null){
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new dele_Usb_Device_Alive(this.Usb_Device_Alive), new object[] { isAlive, alertText, iw_device });
                return;
            }
			if(!isAlive){
                
                if (lostDeviceWindow == null && !no_more_alert)
                {
                    lostDeviceWindow = null;
                    lostDeviceWindow = new LostDeviceWindow();
                    lostDeviceWindow.setTitle(alertText.alertTitle);
                    lostDeviceWindow.setText(alertText.alertTextMore);
                    lostDeviceWindow.Show();
                    lostDeviceWindow.Topmost = true;

                }
                // The default is screen 0. With a device and more than one monitor, the
                // calibration window's screen is used while it is visible, and the device's
                // configured screen otherwise.
                var screen_index = 0;
                if( iw_device != null){
                    if(System.Windows.Forms.Screen.AllScreens.Length > 1){
                        if (cali_window.IsVisible)
                        {
                            screen_index = cali_window.AtScreenIndex;
                        }
                        else
                        {
                            screen_index = (iw_device as IW_DEVICE_with_HIDReport).use_iw_driver_in_screen;
                        }
                    }
                }

                var devToStart = System.Windows.Forms.Screen.AllScreens[screen_index];

                // Centers the window in physical pixels, then converts to WPF units. With scale
                // 1.5, a screen with left edge 2880 and width 2880, and a window 400 wide: (2880 +
                // (2880 - 600) / 2) / 1.5 = 2680.
                lostDeviceWindow.Left = (devToStart.Bounds.Left + (devToStart.Bounds.Width - lostDeviceWindow.Width * scaleFactor) / 2) / scaleFactor;
                lostDeviceWindow.Top = (devToStart.Bounds.Top + (devToStart.Bounds.Height - lostDeviceWindow.Height * scaleFactor) / 2) / scaleFactor;
                
             }else{
                 no_more_alert = false;
                if( lostDeviceWindow != null){
                    lostDeviceWindow.Hide();
                    lostDeviceWindow = null;
                }


                //under calibration window
                if ( cali_window != null && cali_window.Visibility == System.Windows.Visibility.Visible ){
                    // Calibration restarts at step 1 whether the device dropped during step 1 or
                    // step 2. An abort screen that is already showing is left as it is.
                    if (cali_window.calibrationStep1_grid.Visibility == System.Windows.Visibility.Visible)
                    {
                        cali_window.start_to_calibrate_step1();
                        return;
                    }
                    else if (cali_window.calibrationStep2_grid.Visibility == System.Windows.Visibility.Visible)
                    {
                        cali_window.start_to_calibrate_step1();
                        return;
                    }
                    else if (cali_window.calibrationAbort_grid.Visibility == System.Windows.Visibility.Visible)
                    {
                        //stay in abort message, do nothing
                        return;
                    }
                }
			}
		}

        /// <summary>
        /// The language code last passed to SetLanguageDictionary.
        /// </summary>
        public static String appLang { get; set; }
        /// <summary>
        /// Maps the code to a pack URI and saves the normalized code. "en-US" and any unknown code
        /// both load English and are stored as "en". The old language dictionaries are removed
        /// before the new one is added, and the texts set in code are refreshed only after the new
        /// dictionary is in place, because they read from Application.Current.Resources.
        /// </summary>
        private void SetLanguageDictionary(string lang)
        {
            appLang = lang;
            ResourceDictionary dict = new ResourceDictionary();
            switch (lang)
            {
                case "en-US":
                case "en":
                    dict.Source = new Uri("pack://application:,,,/com.dormetro.iw_driver;component/lang/lang_en.xaml", UriKind.Absolute);
                    Registry.SetValue(keyName, "language", "en");
                    break;
                case "fr":
                    dict.Source = new Uri("pack://application:,,,/com.dormetro.iw_driver;component/lang/lang_fr.xaml", UriKind.Absolute);
                    Registry.SetValue(keyName, "language", "fr");
                    break;
                case "de":
                    dict.Source = new Uri("pack://application:,,,/com.dormetro.iw_driver;component/lang/lang_de.xaml", UriKind.Absolute);
                    Registry.SetValue(keyName, "language", "de");
                    break;
                case "es":
                    dict.Source = new Uri("pack://application:,,,/com.dormetro.iw_driver;component/lang/lang_es.xaml", UriKind.Absolute);
                    Registry.SetValue(keyName, "language", "es");
                    break;
                case "it":
                    dict.Source = new Uri("pack://application:,,,/com.dormetro.iw_driver;component/lang/lang_it.xaml", UriKind.Absolute);
                    Registry.SetValue(keyName, "language", "it");
                    break;
                case "zh-tw":
                    dict.Source = new Uri("pack://application:,,,/com.dormetro.iw_driver;component/lang/lang_zh-tw.xaml", UriKind.Absolute);
                    Registry.SetValue(keyName, "language", "zh-tw");
                    break;
                case "zh-cn":
                    dict.Source = new Uri("pack://application:,,,/com.dormetro.iw_driver;component/lang/lang_zh-cn.xaml", UriKind.Absolute);
                    Registry.SetValue(keyName, "language", "zh-cn");
                    break;
                case "ja":
                    dict.Source = new Uri("pack://application:,,,/com.dormetro.iw_driver;component/lang/lang_ja.xaml", UriKind.Absolute);
                    Registry.SetValue(keyName, "language", "ja");
                    break;
                default:
                    dict.Source = new Uri("pack://application:,,,/com.dormetro.iw_driver;component/lang/lang_en.xaml", UriKind.Absolute);
                    Registry.SetValue(keyName, "language", "en");
                    break;
            }

            remove_lang_dict();
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(dict);
            change_menu_multi_language();
            //reopen the window
            if(newContextMenu.Visibility == System.Windows.Visibility.Visible){
                
                // New strings can change the menu's size, and restart_show_menu recomputes its
                // position from ActualWidth and ActualHeight.
                restart_show_menu();
            }
            changeFontFamily(lang);
                
        }
        /// <summary>
        /// Both Chinese codes use PMingLiU and every other code uses Segoe UI. Each window is
        /// null-checked because the first call, from the constructor, comes before some of them are
        /// created.
        /// </summary>
        private void changeFontFamily(String lang)
        {
            System.Windows.Media.FontFamily fontfamily;
            if (lang == "zh-tw" || lang == "zh-cn")
                fontfamily = new System.Windows.Media.FontFamily("PMingLiU");
            else
                fontfamily = new System.Windows.Media.FontFamily("Segoe UI");
            this.FontFamily = fontfamily;
            if (cali_window != null)
                cali_window.FontFamily = fontfamily;
            if (lostDeviceWindow != null)
                lostDeviceWindow.FontFamily = fontfamily;
            if (newContextMenu != null)
                newContextMenu.FontFamily = fontfamily;
            if (pre_calibrationWindow != null)
                pre_calibrationWindow.FontFamily = fontfamily;
            if (screenIdentify_window != null)
                screenIdentify_window.FontFamily = fontfamily;
            if (selectScreen_window != null)
                selectScreen_window.FontFamily = fontfamily;
        }

        /// <summary>
        /// Replaces the box's content with one centered paragraph, then colors only the first
        /// occurrence of searchText, and makes it bold when fontWeight is 1. For "Press OK now"
        /// with "OK", indexStart is 6 and indexEnd is 7, so the range spans offsets 6 to 8.
        /// </summary>
        private void colorPartInRTB(System.Windows.Controls.RichTextBox richTextBox1, String srcText, String searchText, SolidColorBrush myColor, int fontWeight = -1)
        {
            FlowDocument myFlowDoc1 = new FlowDocument();
            Paragraph myParagraph1 = new Paragraph();
            myParagraph1.Inlines.Add(new Run(srcText));
            myFlowDoc1.Blocks.Add(myParagraph1);
            myFlowDoc1.TextAlignment = TextAlignment.Center;
            richTextBox1.Document = myFlowDoc1;

            //colored & bold setting
            string richText = srcText;
            int length = richText.Length;

            string toSearch = searchText;
            int searchTextLength = toSearch.Length;

            int indexStart = 0;
            int indexEnd = 0;

            // An empty source or search text, or a search text that is not found, leaves the plain
            // text in place.
            if (length > 0 && searchTextLength > 0)
            {
                indexStart = richText.IndexOf(toSearch, indexStart);
                if (indexStart < 0)  return;
                
                indexEnd = indexStart + toSearch.Length - 1;

                // GetNextInsertionPosition steps past the opening paragraph and run tags to the
                // first character. Because the text sits in a single Run, offsets from there equal
                // character indexes.
                TextPointer startPointer = richTextBox1.Document.ContentStart.GetNextInsertionPosition(LogicalDirection.Forward).GetPositionAtOffset(indexStart, LogicalDirection.Forward);
                TextPointer endPointer = richTextBox1.Document.ContentStart.GetNextInsertionPosition(LogicalDirection.Forward).GetPositionAtOffset((indexEnd + 1), LogicalDirection.Forward);
                TextRange range = new TextRange(startPointer, endPointer);
                range.ApplyPropertyValue(TextElement.ForegroundProperty, myColor);
                if(fontWeight == 1)
                    range.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
            }
        }

        private void change_menu_multi_language()
        {
            // Re-applies the stored status so that any status text follows the new language.
            change_iw2_status_msg(m_iw2_status);
            
            if ( cali_window != null)
            {
                this.colorPartInRTB(cali_window.rtb_7, System.Windows.Application.Current.Resources["lang_CalibrationWindowDescription_7"].ToString(), System.Windows.Application.Current.Resources["lang_CalibrationWindowDescription_7_colorPart"].ToString(), new SolidColorBrush(Colors.Red));
                this.colorPartInRTB(cali_window.iw2s_rtb_7, System.Windows.Application.Current.Resources["lang_CalibrationWindowDescription_7"].ToString(), System.Windows.Application.Current.Resources["lang_CalibrationWindowDescription_7_colorPart"].ToString(), new SolidColorBrush(Colors.Red));
                // colorPartInRTB always centers the text, so the IW2S variants are set back to
                // left alignment afterwards.
                cali_window.iw2s_rtb_7.Document.TextAlignment = System.Windows.TextAlignment.Left;
                this.colorPartInRTB(cali_window.iw2s_rtb8, System.Windows.Application.Current.Resources["lang_iw2s_calibration_tips4"].ToString(), System.Windows.Application.Current.Resources["lang_iw2s_calibration_tips4_part"].ToString(), new SolidColorBrush(Color.FromArgb(255, 0, 178, 255)), 1);
                cali_window.iw2s_rtb8.Document.TextAlignment = System.Windows.TextAlignment.Left;
                cali_window.CalibrationWindowDescription_8.Text = System.Windows.Application.Current.Resources["lang_CalibrationWindowTitle_step1_4_1"].ToString();
                cali_window.iw2s_CalibrationWindowDescription_8.Text = System.Windows.Application.Current.Resources["lang_iw2s_calibration_tips5"].ToString();

                // The abort texts are replaced only when the calibration window's Purpose is
                // "calibration".
                if (cali_window.Purpose == "calibration") {
                    cali_window.abortTitle.Text = System.Windows.Application.Current.Resources["lang_Abort_Calibration"].ToString();
                    cali_window.abortContent.Text = System.Windows.Application.Current.Resources["lang_Abort_Calibration_msg"].ToString();
                }
            }

        }
        /// <summary>
        /// Walks backwards so that RemoveAt does not shift indexes that have not been visited yet.
        /// Any merged dictionary whose Source contains "lang/lang_" counts as a language
        /// dictionary.
        /// </summary>
        private void remove_lang_dict()
        {
            
            for (int i = System.Windows.Application.Current.Resources.MergedDictionaries.Count - 1; i >= 0; i--)
            {
                if( System.Windows.Application.Current.Resources.MergedDictionaries[i].Source.OriginalString.Contains("lang/lang_") ){
                    System.Windows.Application.Current.Resources.MergedDictionaries.RemoveAt(i);
                }
            }
        }

        private void clear_all_lang_check()
        {
            var menuItemIndex = get_item_named_index("contextmenu_language");
        }

        /// <summary>
        /// sender must be a MenuItem. Only five item names are handled, and any other item is just
        /// checked, with no change of language.
        /// </summary>
        private void menu_lang_Click(object sender, RoutedEventArgs e)
        {
            clear_all_lang_check();
            
            System.Windows.Controls.MenuItem content = sender as System.Windows.Controls.MenuItem;
            content.IsChecked = true;
            if (content.Name == "menu_lang_en")
            {
                Registry.SetValue(keyName, "language", "en");
                SetLanguageDictionary("en");
            }
            else if(content.Name == "menu_lang_de"){
                Registry.SetValue(keyName, "language", "de");
                SetLanguageDictionary("de");
            }
            else if(content.Name == "menu_lang_fr"){
				Registry.SetValue(keyName, "language", "fr");
				SetLanguageDictionary("fr");
			}
			else if(content.Name == "menu_lang_es"){
				Registry.SetValue(keyName, "language", "es");
				SetLanguageDictionary("es");
			}
            else if(content.Name == "menu_lang_it"){
				Registry.SetValue(keyName, "language", "it");
				SetLanguageDictionary("it");
			}
        }
        private void contextmenu_drawing_mode_Click(object sender, RoutedEventArgs e)
        {
        }

        private void contextmenu_whiteboard_mode_Click(object sender, RoutedEventArgs e)
        {
        }

        private void contextmenu_multipen_mode_Click(object sender, RoutedEventArgs e)
        {
        }
        private void contextmenu_recording_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SetDownloadComplete(Object downloadInfo)
        {
            settingUI.setDownloadComplete(downloadInfo);
        }
        private void SetDownloadProgress(Object downloadInfo)
        {
            settingUI.setDownloadProgress(downloadInfo);
        }

        /// <summary>
        /// The update check runs on its own STA thread so that the network call and the WMI query
        /// do not block the UI thread. The product name is passed as the thread argument.
        /// </summary>
        private void UpdateItem_isSelect()
        {
            Thread notifyNewestWindow = new Thread(new ParameterizedThreadStart(appHaveNewerVersion_2));
            notifyNewestWindow.SetApartmentState(ApartmentState.STA);
            notifyNewestWindow.Start("IW Driver");
        }

        /// <summary>
        /// Keeps a client id in the registry, created as a new GUID on first use. It gets the
        /// processor address width from WMI (64 becomes "x64", and the last processor listed wins),
        /// queries the version service with the current culture name, and downloads the first entry
        /// returned. Every outcome, including failures, reaches the settings window through
        /// SetDownloadComplete.
        /// </summary>
        public void appHaveNewerVersion_2(Object appName)
        {
            System.Collections.Generic.Dictionary<String, String> queryInfo2 = new System.Collections.Generic.Dictionary<String, String>();
            
            //get GUID
            string GUID_path = "HKEY_CURRENT_USER\\Software\\DORMETRO\\" + ProjectInfo.prjName;
            Object guidForUpdate = Registry.GetValue(GUID_path, "guidForUpdate", null);
            if (guidForUpdate == null)
            {
                guidForUpdate = Guid.NewGuid();
                Registry.SetValue(GUID_path, "guidForUpdate", Convert.ToString(guidForUpdate));
            }


            HttpWebResponse response;
            HttpWebRequest request;

            //get Lang
            String RegLanguageKey = "HKEY_CURRENT_USER\\Software\\DORMETRO\\" + ProjectInfo.prjName;
            String Language = (String)Registry.GetValue(RegLanguageKey, "language", "en");

            
            string ProductName = (String)appName;
            string Version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.ToString();
            string Type = "msi";
            System.Version OSVersion = System.Environment.OSVersion.Version;
            
            // 64 or 32?
            String arch = string.Empty;
            ConnectionOptions conn_Options = new ConnectionOptions();
            ManagementScope managementScope = new ManagementScope(@"\\localhost", conn_Options);

            ObjectQuery objectQuery = new ObjectQuery("select AddressWidth from Win32_Processor");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, objectQuery);

            foreach (ManagementObject mObj in searcher.Get())
            {
                arch = String.Format("x{0}", mObj["AddressWidth"]);
            }


            try
            {
                int product_id = 150;
                string httpTarget = String.Format("https://updates.example/api/update/version?product_id={0}&version={1}&type={2}&platform={3}&arch={4}&client_id={5}&lang={6}&os_version={7}", product_id, Version, Type, "windows", arch, guidForUpdate.ToString(), System.Globalization.CultureInfo.CurrentCulture.Name, OSVersion.ToString());
                String tmpPath = System.IO.Path.GetTempPath();
                request = (HttpWebRequest)HttpWebRequest.Create(new Uri(httpTarget));
                request.Headers["DORMETRO-API-KEY"] = "YOUR_API_KEY";
                // The timeout is in milliseconds, so this allows 15 seconds.
                request.Timeout = 15 * 1000;
                response = (HttpWebResponse)request.GetResponse();
                using (System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    // The response must be a JSON array whose entries deserialize into
                    // string-to-string dictionaries with "version" and "release_note". A missing
                    // key throws and is reported through the catch.
                    List<Object> jsonData = JsonConvert.DeserializeObject<List<Object>>(sr.ReadToEnd());
                    string totalReleaseNote = "";
                    for (int i = 0; i < jsonData.Count; i++)
                    {
                        queryInfo2 = JsonConvert.DeserializeObject<Dictionary<String, String>>(jsonData[i].ToString());
                        // Builds one text block from all entries, with each version followed by
                        // its note and separated by dashes.
                        totalReleaseNote = totalReleaseNote + queryInfo2["version"] + "\n-----\n" + queryInfo2["release_note"] + "\n\n";
                    }
                    if (jsonData.Count > 0)
                    {
                        // Only the first entry's "download_url" is downloaded, into the temp
                        // folder, under the URL's file name.
                        queryInfo2 = JsonConvert.DeserializeObject<Dictionary<String, String>>(jsonData[0].ToString());
                        using (WebClient client2 = new WebClient())
                        {
                            string sourceURL = queryInfo2["download_url"];
                            string fileName = System.IO.Path.GetFileName(sourceURL);
                            client2.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(client2_DownloadFileCompleted);
                            client2.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client2_DownloadProgressChanged);
                            Uri uri = new Uri(sourceURL);
                            queryInfo2["tmpPath"] = tmpPath;
                            queryInfo2["fileName2"] = fileName;
                            if (!queryInfo2.ContainsKey("total_release_note"))
                            {
                                queryInfo2.Add("total_release_note", totalReleaseNote);
                            }
                            else
                            {
                                queryInfo2["total_release_note"] = totalReleaseNote;
                            }
                            // The dictionary passed as user state carries tmpPath, fileName2 and
                            // the combined notes through to client2_DownloadFileCompleted.
                            client2.DownloadFileAsync(uri, tmpPath + fileName, queryInfo2);
                        }
                    }
                    else
                    {
                        // An empty array means there is nothing newer, and this message is
                        // reported instead of starting a download.
                        queryInfo2["msg"] = "Application is up to date.";
                        SetDownloadComplete(queryInfo2);
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                // Timeouts, HTTP errors, bad JSON and missing keys all end up here, and the
                // exception message is passed to the settings window.
                queryInfo2["msg"] = e.Message;
                SetDownloadComplete(queryInfo2);
            }
        }

        /// <summary>
        /// Opens the downloaded file as a zip archive and extracts every entry into the temp folder
        /// by file name only, so any folders inside the archive are flattened. The last entry
        /// extracted becomes "exe_filePath".
        /// </summary>
        private void client2_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            
            Dictionary<String, String> infoDict = e.UserState as Dictionary<String, String>;
            try
            {
                System.IO.Compression.ZipStorer zip = System.IO.Compression.ZipStorer.Open(infoDict["tmpPath"] + infoDict["fileName2"], System.IO.FileAccess.Read);

                List<System.IO.Compression.ZipStorer.ZipFileEntry> archFiles = zip.ReadCentralDir();
                string exeFilePath;
                string exeFileName = "";
                try
                {
                    foreach (System.IO.Compression.ZipStorer.ZipFileEntry entry in archFiles)
                    {
                        exeFileName = System.IO.Path.GetFileName(entry.FilenameInZip);
                        exeFilePath = System.IO.Path.Combine(infoDict["tmpPath"], exeFileName);
                        zip.ExtractFile(entry, exeFilePath);
                    }
                }
                finally
                {
                    // Closed in finally so the archive file is released even when extraction
                    // fails.
                    zip.Close();
                }
                //path of update installer
                infoDict["exe_filePath"] = infoDict["tmpPath"] + exeFileName;
                infoDict["msg"] = "download_complete";
                SetDownloadComplete(infoDict);
                isDownloadingNow = false;
            }
            catch (Exception ex)
            {
                isDownloadingNow = false;
                // A failed download leaves a missing or partial file, so opening it throws. The
                // download's own error, when there is one, is reported in preference to that
                // extraction exception.
                infoDict["msg"] = (e.Error ?? ex).Message;
                SetDownloadComplete(infoDict);
            }
        }
        /// <summary>
        /// Set by the first progress event and cleared on completion, whether it succeeds or fails.
        /// </summary>
        static bool isDownloadingNow = false;
        void client2_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            isDownloadingNow = true;
            // Forwards the percentage, which ranges from 0 to 100.
            SetDownloadProgress(e.ProgressPercentage);
        }

        /// <summary>
        /// Opens the menu when the registered message arrives. It returns zero and leaves handled
        /// false, so every message still goes on to default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if( msg == WM_IS02_SHOW_CONTROL_PANEL){
                open_control_panel();
            }else{
                
            }
			return IntPtr.Zero;

		}

        /// <summary>
        /// Makes the main window the menu's owner and shows the menu at the tray corner, keeping
        /// the main window on top.
        /// </summary>
        private void m_notifyIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            this.Show();

            newContextMenu.InvalidateVisual();
            newContextMenu.Owner = this;
            restart_show_menu();
            this.Focus();
            this.Topmost = true;
        }

        /// <summary>
        /// Resets the auto-hide delay, shows the menu, then anchors it to the bottom-right of the
        /// primary work area, 5 units from the right edge. With a work area whose right edge is
        /// 1920 and bottom edge 1040, and a menu of 300 by 400, Left is 1615 and Top is 640.
        /// </summary>
        private void restart_show_menu(){
            newContextMenu.AutoHideDelay = 3;
            newContextMenu.UpdateLayout();
            newContextMenu.Show();
            Rect rcWorkArea = SystemParameters.WorkArea;
            
            newContextMenu.restart_autohide();
            newContextMenu.Left = rcWorkArea.Right - newContextMenu.ActualWidth - 5;
            newContextMenu.Top = rcWorkArea.Bottom - newContextMenu.ActualHeight;
            
        }

        private void contextmenu_calibrate_Click(object sender, RoutedEventArgs e)
        {
            show_pre_calibrationWindow();
        }

        private void contextmenu_diagnosis_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// cali_window must already hold an IW_DEVICE_with_HIDReport, because its short name
        /// replaces "IW2" in the pre-calibration texts. The calibration window's own alert
        /// suppression is reset first.
        /// </summary>
        public void show_pre_calibrationWindow()
        {
            cali_window.set_no_more_alert(false);
            this.pre_calibrationWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            this.pre_calibrationWindow.Topmost = true;
            this.pre_calibrationWindow.replace_iw_device_string("IW2",(cali_window.get_on_activity_iw_device() as IW_DEVICE_with_HIDReport).device_short_name());
            
            this.pre_calibrationWindow.Show();
        }

        /// <summary>
        /// Starts as Disconnected. change_iw2_status_msg updates it, and change_menu_multi_language
        /// re-applies it after a language change.
        /// </summary>
        private static IW2_Status.connection_status m_iw2_status = IW2_Status.connection_status.Disconnected;
        /// <summary>
        /// Only Connected and Disconnected are stored, and any other value leaves the previous
        /// status in place.
        /// </summary>
        public static void change_iw2_status_msg(IW2_Status.connection_status iw2_status)
        {
            String verStr = " (" + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.ToString() + ")";

            if (iw2_status == IW2_Status.connection_status.Connected)
            {
                m_iw2_status = iw2_status;
            }
            else if (iw2_status == IW2_Status.connection_status.Disconnected)
            {
                m_iw2_status = iw2_status;
            }
        }
        /// <summary>
        /// Dispatches the string commands sent by the menu, and ignores unknown strings.
        /// </summary>
        private void menuAction(String act_str)
        {
            if (act_str == "quit")
            {
                // The tray icon is hidden before exiting so that it does not stay in the tray, and
                // Close raises MainWindow_Closed before Environment.Exit ends the process.
                m_notifyIcon.Visible = false;
                this.Close();
                Environment.Exit(110);
            }
            else if (act_str == "switch_drawingMode")
            {
                contextmenu_drawing_mode_Click(null, null);
            }
            else if (act_str == "switch_whiteboardMode")
            {
                contextmenu_whiteboard_mode_Click(null, null);
            }
            else if (act_str == "switch_multipenMode")
            {
                contextmenu_multipen_mode_Click(null, null);
            }
            else if (act_str == "menu_recording")
            {
                contextmenu_recording_Click(null, null);
            }
            else if (act_str == "switch_showDrawingTool")
            {
                // do nothing.
            }
            else if (act_str == "setting")
            {
                // The settings window is wired to this window's language and update callbacks
                // before being shown, unless it is already a child of mainCanvas.
                if (!this.mainCanvas.Children.Contains(this.settingUI))
                {
                    settingUI.controlOwner = this;
                    settingUI.setLanguage = this.SetLanguageDictionary;
                    settingUI.updateItem_isSelect = this.UpdateItem_isSelect;
                    settingUI.Show();
                }
            }
            else if(act_str == "openAnnotator")
            {
                contextmenu_openAnnotator_Click(null, null);
            }
            else if(act_str == "click_showMenuOnStart"){
                if (Convert.ToString(openControlCenter) == "1")
                {
                    openControlCenter = 0;
                    newContextMenu.menu_showMenuOnStart_Enabled = false;
                }else{
                    openControlCenter = 1;
                    newContextMenu.menu_showMenuOnStart_Enabled = true;
                }
                // Saved as the string "0" or "1", which the constructor compares against "1" at
                // the next start.
                Registry.SetValue(keyName, "OpenControlCenterOnStartUp", Convert.ToString(openControlCenter));
            }
            else if (act_str == "click_runIWOnStart")
            {
                // Needs the install location from HKLM, and nothing happens when it is missing.
                // The saved command is that location with prjName.exe appended directly, so the
                // stored location must end with a path separator.
                Object tmpObj = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\DORMETRO\\" + ProjectInfo.prjName, "InstallLocation", null);

                if (tmpObj != null)
                {
                    try
                    {
                        using (RegistryKey RegUserKeyStartup = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                        {
                            // runOnStart_Enabled decides whether the Run value is written or
                            // deleted. Any registry failure, including deleting a value that does
                            // not exist, is swallowed.
                            if (newContextMenu.runOnStart_Enabled)
                                RegUserKeyStartup.SetValue(ProjectInfo.prjName, tmpObj.ToString() + ProjectInfo.prjName + ".exe");
                            else
                                RegUserKeyStartup.DeleteValue(ProjectInfo.prjName);
                        }
                    }
                    catch { }
                }
            }
        }


        private void contextmenu_open_control_panel_Click(object sender, RoutedEventArgs e)
        {            
            open_control_panel();
        }

        private void open_control_panel()
        {
            restart_show_menu();
        }

        /// <summary>
        /// Finds the tray's icon toolbar by following window classes from the taskbar down, and
        /// matches the toolbar by its caption. When the "Notification Area" caption is not found,
        /// it falls back to the promoted area and also sweeps the overflow window.
        /// </summary>
        public void RefreshTrayArea()
        {
            var systemTrayContainerHandle = FindWindowEx(
                FindWindowEx(
                    FindWindow("Shell_TrayWnd", null),
                    IntPtr.Zero,
                    "TrayNotifyWnd",
                    null),
                IntPtr.Zero,
                "SysPager",
                null);

            var systemTrayHandle = FindWindowEx(systemTrayContainerHandle, IntPtr.Zero, "ToolbarWindow32", "Notification Area");
            
            // look for the "overflow" area of the tray if not found
            if (systemTrayHandle == IntPtr.Zero)
            {
                systemTrayHandle = FindWindowEx(systemTrayContainerHandle, IntPtr.Zero, "ToolbarWindow32", "User Promoted Notification Area");
                RefreshTrayArea(FindWindowEx(FindWindow("NotifyIconOverflowWindow", null), IntPtr.Zero, "ToolbarWindow32", "Overflow Notification Area"));
            }

            RefreshTrayArea(systemTrayHandle);
        }

        /// <summary>
        /// Sweeps the toolbar's client area on a 5-pixel grid with WM_MOUSEMOVE. lParam packs y
        /// into the high word and x into the low word, so x=10, y=20 gives (20 &lt;&lt; 16) + 10 =
        /// 1310730.
        /// </summary>
        private static void RefreshTrayArea(IntPtr windowHandle)
        {
            const uint WM_MOUSEMOVE = 0x0200;

            RECT rect;
            GetClientRect(windowHandle, out rect);

            for (var x = 0; x < rect.right; x += 5)
                for (var y = 0; y < rect.bottom; y += 5)
                    SendMessage(windowHandle, WM_MOUSEMOVE, 0, (y << 16) + x);
        }

        /// <summary>
        /// Looks up a separate program's install folder, with HKLM taking precedence over HKCU, and
        /// launches the executable there if the file exists. Otherwise it asks Yes/No and, on Yes,
        /// opens a support page with the system's default handler.
        /// </summary>
        private void contextmenu_openAnnotator_Click(object sender, RoutedEventArgs e)
        {
            Object tmpObj = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\DORMETRO\\Annotator", "InstallLocation", null);
            Object tmpObjCU = Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\DORMETRO\\Annotator", "InstallLocation", null);

            String annotatorLocation = null;
            if (tmpObj != null)
            {
                annotatorLocation = tmpObj.ToString() + "\\Annotator.exe";
            }
            else if (tmpObjCU != null)
            {
                annotatorLocation = tmpObjCU.ToString() + "\\Annotator.exe";
            }
            // check is the app existed
            if (annotatorLocation != null && File.Exists(annotatorLocation))
            {
                System.Diagnostics.Process.Start(annotatorLocation);
            }
            else
            {
                if (System.Windows.MessageBox.Show(System.Windows.Application.Current.Resources["lang_Cannot_Open_Annotator"].ToString() + "\r\n" + System.Windows.Application.Current.Resources["lang_Download_Annotator"].ToString(), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    System.Diagnostics.Process.Start("http://support.example/support/qa/Annotator");
                }
            }
        }
    }
}
