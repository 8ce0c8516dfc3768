using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace com.dormetro.iw_driver {
    /// <summary>
    /// IW2 pen receiver (PID 0x1202) on its HID port. The IW2S (IW2ST_USB_DEVICE) speaks the same
    /// reports.
    /// </summary>
    public class IS02_USB_DEVICE : IW_DEVICE_with_HIDReport {
        // Report layouts: byte 0 is the report id; every number is signed 16 bit, little-endian.
        //   in  status       [id][receiver status flag, 0 = receiver ready]
        //   in  pen          [id][pen number][1 = pen down][x][y]  raw sensor point in raw mode,
        //                    desktop point in mapped mode
        //   out mode         [id][mode]
        //   out resolution   [id][width][height]   the calibrated screen's size
        //   out offset       [id][left][top]       its place on the desktop
        //   out calibration  [id] then [x][y] of each point, raw, as cali_data holds them
        public const byte REPORT_STATUS = 0x01;
        public const byte REPORT_PEN = 0x02;
        public const byte REPORT_MODE = 0x10;
        public const byte REPORT_RESOLUTION = 0x11;
        public const byte REPORT_OFFSET = 0x12;
        public const byte REPORT_CALIBRATION = 0x13;
        public const byte MODE_POINTER = 0; // the device moves the pointer: normal use
        public const byte MODE_RAW = 1;     // pen reports carry raw points: calibration step 1
        public const byte MODE_MAPPED = 2;  // pen reports carry desktop points: calibration step 2

        public const int CALIBRATION_POINTS = 4;
        public const int BYTES_PER_POINT = 4;
        public const int SAMPLES_PER_POINT = 30; // pen-down reports that take a crosshair point
        public const int RECEIVER_CHECK_MS = 1000; // an input report is due within this time

        private readonly object sync = new object();
        private Timer check_timer;
        private bool disposed = false;
        private bool first_check = true;
        private bool report_received = false;
        private int receiver_status_flag = 0;
        private volatile bool paused = false;

        private System.Drawing.Size calibration_resolution;
        private int left_offset = 0;
        private int top_offset = 0;

        private List<int[]> taken_points = new List<int[]>();
        private bool point_taken = false;
        private int sample_count = 0;
        private long sum_x = 0;
        private long sum_y = 0;

        public IS02_USB_DEVICE(int vid, int pid, string devicePath) {
            data_state = IS02_data_state.after_calibration_complete;
            usb.VendorId = vid;
            usb.ProductId = pid;
            usb.DevicePath = devicePath;
            usb.OnDataReceived += usb_OnDataReceived;
            usb.Open();
            start_check_data_received_timer();
        }

        public override string device_short_name() { return "IW2"; }

        public override void Dispose() {
            lock (sync) {
                disposed = true;
                if (check_timer != null) {
                    check_timer.Dispose();
                }
            }
            usb.Close();
        }

        /// <summary>
        /// The first check comes one interval after the start, once MainWindow observes the
        /// device; each check re-arms the next one, so checks never overlap.
        /// </summary>
        public override void start_check_data_received_timer() {
            check_timer = new Timer(check_data_received, null, RECEIVER_CHECK_MS, Timeout.Infinite);
        }

        private void check_data_received(object state) {
            bool ready, first;
            int flag;
            lock (sync) {
                ready = report_received && receiver_status_flag == 0;
                flag = receiver_status_flag;
                first = first_check;
                report_received = false;
                first_check = false;
            }
            if (ready && !receiverAvailable) {
                receiverAvailable = true;
                if (receiverLost != null) receiverLost(false, flag);
                NotificationCenter.defaultCenter.postNotification(NOTIFY_TYPE.DeviceConnect, this, (int)ConnectStatus.NO_ERROR);
                if (device_short_name() == "IW2") {
                    rewrite_cali_data();
                }
                bool calibrating = data_state == IS02_data_state.calibration_step1 || data_state == IS02_data_state.calibration_step2;
                if (calibrating && !paused && re_calibration != null) re_calibration();
            }
            else if (!ready && receiverAvailable) {
                receiverAvailable = false;
                if (receiverLost != null) receiverLost(true, flag);
                NotificationCenter.defaultCenter.postNotification(NOTIFY_TYPE.DeviceDisconnect, this, (int)ConnectStatus.RECONNECT_FAILED);
            }
            else if (!ready && first) {
                NotificationCenter.defaultCenter.postNotification(NOTIFY_TYPE.DeviceConnect, this, (int)ConnectStatus.FIRST_TIME_FAILED);
            }
            lock (sync) {
                if (!disposed) {
                    check_timer.Change(RECEIVER_CHECK_MS, Timeout.Infinite);
                }
            }
        }

        private void usb_OnDataReceived(object sender, UsbLibrary.DataReceivedEventArgs args) {
            byte[] report = args.data;
            lock (sync) {
                report_received = true;
                if (report[0] == REPORT_STATUS) {
                    receiver_status_flag = report[1];
                }
            }
            if (report[0] != REPORT_PEN || paused) {
                return;
            }
            int pen = report[1];
            bool down = report[2] == 1;
            int x = read_int16(report, 3);
            int y = read_int16(report, 5);
            if (data_state == IS02_data_state.calibration_step1) {
                take_calibration_sample(down, x, y);
            }
            else if (data_state == IS02_data_state.calibration_step2 && draw_should_seen_pt != null) {
                draw_should_seen_pt(x - left_offset, y - top_offset, pen, down);
            }
        }

        /// <summary>
        /// A point is taken once the pen has stayed down for SAMPLES_PER_POINT reports; it is the
        /// average of them. Lifting the pen earlier drops the samples.
        /// </summary>
        private void take_calibration_sample(bool down, int x, int y) {
            float percent = -1;
            int crosshair_point = -1;
            byte[,] cali_data = null;
            string result = null;
            lock (sync) {
                if (!down) {
                    if (point_taken) {
                        point_taken = false;
                        crosshair_point = taken_points.Count;
                        if (taken_points.Count == CALIBRATION_POINTS) {
                            cali_data = new byte[CALIBRATION_POINTS, BYTES_PER_POINT];
                            StringBuilder text = new StringBuilder();
                            for (int i = 0; i < CALIBRATION_POINTS; i++) {
                                write_int16(cali_data, i, 0, taken_points[i][0]);
                                write_int16(cali_data, i, 2, taken_points[i][1]);
                                text.AppendFormat("({0}, {1}) ", taken_points[i][0], taken_points[i][1]);
                            }
                            result = text.ToString().Trim();
                        }
                    }
                    else if (sample_count > 0) {
                        percent = 0;
                    }
                    sample_count = 0;
                    sum_x = 0;
                    sum_y = 0;
                }
                else if (!point_taken && taken_points.Count < CALIBRATION_POINTS) {
                    sample_count++;
                    sum_x += x;
                    sum_y += y;
                    percent = (float)sample_count / SAMPLES_PER_POINT;
                    if (sample_count == SAMPLES_PER_POINT) {
                        taken_points.Add(new int[] { (int)(sum_x / sample_count), (int)(sum_y / sample_count) });
                        point_taken = true;
                    }
                }
            }
            if (percent >= 0 && setPercent != null) setPercent(percent);
            if (cali_data != null) {
                calibrationWrite(cali_data, true);
                if (calibration_result != null) calibration_result(result);
            }
            if (crosshair_point >= 0 && changeCrossHairPoint != null) changeCrossHairPoint(crosshair_point);
        }

        public override void setMouseEventOffset(int left_offset, int top_offset) {
            this.left_offset = left_offset;
            this.top_offset = top_offset;
            send_numbers(REPORT_OFFSET, left_offset, top_offset);
        }

        public override void setCalibrationResolution(System.Drawing.Size resolution) {
            calibration_resolution = resolution;
            send_numbers(REPORT_RESOLUTION, resolution.Width, resolution.Height);
        }

        /// <summary>
        /// Sends the points' raw coordinates to the device; with writeFile they are also stored
        /// for this device's path.
        /// </summary>
        public override bool calibrationWrite(byte[,] cali_data, bool writeFile) {
            byte[] cali_bytes = new byte[cali_data.Length];
            Buffer.BlockCopy(cali_data, 0, cali_bytes, 0, cali_bytes.Length);
            byte[] report = new byte[1 + cali_bytes.Length];
            report[0] = REPORT_CALIBRATION;
            cali_bytes.CopyTo(report, 1);
            bool sent = usb.SendData(report);
            if (writeFile) {
                IW_CONFIG_DATA.add_and_save_config(usb, cali_bytes);
            }
            use_iw_driver_in_screen = IW_DEVICE_MANAGER.calibrationAtScreenIndex;
            return sent;
        }

        /// <summary>
        /// Writes the calibration stored for this device's path back to it, if there is one.
        /// </summary>
        public override void rewrite_cali_data() {
            byte[] cali_bytes = IW_CONFIG_DATA.get_cali_data_byte(usb.DevicePath);
            if (cali_bytes == null) {
                return;
            }
            byte[,] cali_data = new byte[cali_bytes.Length / BYTES_PER_POINT, BYTES_PER_POINT];
            Buffer.BlockCopy(cali_bytes, 0, cali_data, 0, cali_data.Length);
            calibrationWrite(cali_data, false);
        }

        public override void go_calibration_step2() {
            data_state = IS02_data_state.calibration_step2;
            usb.SendData(new byte[] { REPORT_MODE, MODE_MAPPED });
        }

        public override void pause() {
            paused = true;
        }

        /// <summary>
        /// Only step 1 resets the device: a new calibration with no point taken.
        /// </summary>
        public override bool reset_device(int step = 1) {
            if (step != 1) {
                return false;
            }
            lock (sync) {
                taken_points.Clear();
                point_taken = false;
                sample_count = 0;
                sum_x = 0;
                sum_y = 0;
            }
            data_state = IS02_data_state.calibration_step1;
            paused = false;
            return usb.SendData(new byte[] { REPORT_MODE, MODE_RAW });
        }

        /// <summary>
        /// Ends a calibration or an abort: the device moves the pointer again.
        /// </summary>
        public override void resume() {
            data_state = IS02_data_state.after_calibration_complete;
            paused = false;
            usb.SendData(new byte[] { REPORT_MODE, MODE_POINTER });
        }

        private bool send_numbers(byte report_id, params int[] numbers) {
            byte[] report = new byte[1 + 2 * numbers.Length];
            report[0] = report_id;
            for (int i = 0; i < numbers.Length; i++) {
                report[1 + 2 * i] = (byte)numbers[i];
                report[2 + 2 * i] = (byte)(numbers[i] >> 8);
            }
            return usb.SendData(report);
        }

        private static int read_int16(byte[] report, int index) {
            return (short)(report[index] | report[index + 1] << 8);
        }

        private static void write_int16(byte[,] cali_data, int point, int index, int value) {
            cali_data[point, index] = (byte)value;
            cali_data[point, index + 1] = (byte)(value >> 8);
        }
    }
}
