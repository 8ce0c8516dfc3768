/*
 * Drives IS02_USB_DEVICE and IW2ST_USB_DEVICE against a simulated HID device. Each test plugs a
 * fake device under a fresh path, feeds it input reports built by Pen and Status, and checks the
 * events, notifications and output reports that result. Output reports are read through
 * LastReport, and results that arrive later, such as receiver checks, are polled with WaitFor.
 * Every test disposes its device and unplugs its path in a finally block, so a failed assertion
 * leaves no plugged device for the next test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UsbLibrary;
using Xunit;

namespace com.dormetro.iw_driver.Tests
{
    /// <summary>
    /// The tests play the device through the UsbLibrary stand-in.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// An IW2 and an IW2S share the vendor ID and differ only in product ID, which each test
        /// passes both to Plug and to the device constructor.
        /// </summary>
        const int VID = 0x1778, IW2_PID = 0x1202, IW2S_PID = 0x1204;

        /// <summary>
        /// Layout: report ID, pen number, 1 for down or 0 for up, then x and y as 16-bit
        /// little-endian values. For x = 1000 the bytes are 0xE8, 0x03, and a negative x keeps its
        /// two's complement low 16 bits.
        /// </summary>
        static byte[] Pen(int x, int y, bool down, int pen = 1)
        {
            return new byte[] { IS02_USB_DEVICE.REPORT_PEN, (byte)pen, (byte)(down ? 1 : 0), (byte)x, (byte)(x >> 8), (byte)y, (byte)(y >> 8) };
        }

        /// <summary>
        /// The flag byte gives the receiver state: the tests use 0 for ready and 3 for flagged.
        /// </summary>
        static byte[] Status(int flag)
        {
            return new byte[] { IS02_USB_DEVICE.REPORT_STATUS, (byte)flag };
        }

        /// <summary>
        /// Polls every 20 ms for up to five receiver-check periods, then evaluates the condition
        /// once more. A condition that turns true right at the deadline still passes.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5 * IS02_USB_DEVICE.RECEIVER_CHECK_MS)
                Thread.Sleep(20);
            return condition();
        }

        /// <summary>
        /// Returns the newest output report with the given ID, or null if there is none. It reads
        /// under the list's own lock, so a report added meanwhile cannot disturb the search.
        /// </summary>
        static byte[] LastReport(HIDDevice device, byte reportId)
        {
            lock (device.OutputReports)
                return device.OutputReports.LastOrDefault(report => report[0] == reportId);
        }

        [Fact]
        public void Step1_takes_four_held_points_and_writes_and_stores_their_calibration()
        {
            // The calibration gets saved, so the store is pointed at a new empty folder first.
            TestStore.UseNewFolder();
            string path = "iw2-" + Guid.NewGuid();
            HIDDevice hid = HIDDevice.Plug(path, VID, IW2_PID);
            IS02_USB_DEVICE device = new IS02_USB_DEVICE(VID, IW2_PID, path);
            List<float> percents = new List<float>();
            List<int> crosshairs = new List<int>();
            string result = null;
            device.setPercent += percent => percents.Add(percent);
            device.changeCrossHairPoint += count => crosshairs.Add(count);
            device.calibration_result += text => result = (string)text;
            try
            {
                // Starting step 1 must first switch the device to raw mode.
                device.reset_device(1);
                Assert.Equal(new byte[] { IS02_USB_DEVICE.REPORT_MODE, IS02_USB_DEVICE.MODE_RAW }, LastReport(hid, IS02_USB_DEVICE.REPORT_MODE));

                // lifted early: the progress goes back to 0 and no point is taken
                for (int i = 0; i < 5; i++) hid.SendInputReport(Pen(9000, 9000, true));
                hid.SendInputReport(Pen(9000, 9000, false));
                // Each held sample adds one thirtieth to the progress, so five samples reach 5/30
                // before the lift.
                Assert.Equal(new[] { 1f / 30, 2f / 30, 3f / 30, 4f / 30, 5f / 30, 0f }, percents);
                Assert.Empty(crosshairs);

                int[,] points = { { 1000, 1100 }, { 31000, 1200 }, { 30000, 29000 }, { 900, 28000 } };
                for (int p = 0; p < 4; p++)
                {
                    percents.Clear();
                    // samples 1 apart around the point: their average is the point
                    for (int i = 0; i < IS02_USB_DEVICE.SAMPLES_PER_POINT + 5; i++)
                        hid.SendInputReport(Pen(points[p, 0] + (i % 2 == 0 ? 1 : -1), points[p, 1], true));
                    // Only the first SAMPLES_PER_POINT samples count: the five extra ones report
                    // no progress, and the point is not taken while the pen stays down.
                    Assert.Equal(IS02_USB_DEVICE.SAMPLES_PER_POINT, percents.Count);
                    Assert.Equal(1f, percents.Last());
                    Assert.Equal(p, crosshairs.Count);
                    hid.SendInputReport(Pen(points[p, 0], points[p, 1], false));
                    // Lifting after a full point is what advances the crosshair count to p + 1.
                    Assert.Equal(p + 1, crosshairs.Last());
                }

                // The calibration report must carry exactly these 16 bytes after its ID, and the
                // store must hold the same bytes for this path.
                byte[] expected = { 0xE8, 0x03, 0x4C, 0x04, 0x18, 0x79, 0xB0, 0x04, 0x30, 0x75, 0x48, 0x71, 0x84, 0x03, 0x60, 0x6D };
                Assert.Equal(new byte[] { IS02_USB_DEVICE.REPORT_CALIBRATION }.Concat(expected), LastReport(hid, IS02_USB_DEVICE.REPORT_CALIBRATION));
                Assert.Equal(expected, IW_CONFIG_DATA.get_cali_data_byte(path));
                // The result lists the four averaged points in the order they were taken.
                Assert.Equal("(1000, 1100) (31000, 1200) (30000, 29000) (900, 28000)", result);
            }
            finally
            {
                device.Dispose();
                HIDDevice.Unplug(path);
            }
        }

        [Fact]
        public void A_ready_receiver_turns_connected_and_a_flagged_one_lost()
        {
            string path = "iw2-" + Guid.NewGuid();
            HIDDevice hid = HIDDevice.Plug(path, VID, IW2_PID);
            List<string> posted = new List<string>();
            List<bool> lost = new List<bool>();
            // The notification center is shared, so the observer keeps only posts from this
            // device, matched by path. It reads the boxed int info as a ConnectStatus.
            NotificationCenter.NotificationObserver observer = (name, sender, info) =>
            {
                if (sender is IS02_USB_DEVICE && ((IS02_USB_DEVICE)sender).usb.DevicePath == path)
                    lock (posted) posted.Add(name + " " + (ConnectStatus)(int)info);
            };
            NotificationCenter.defaultCenter.addNotificationObserver(NOTIFY_TYPE.DeviceConnect, observer);
            NotificationCenter.defaultCenter.addNotificationObserver(NOTIFY_TYPE.DeviceDisconnect, observer);
            IS02_USB_DEVICE device = new IS02_USB_DEVICE(VID, IW2_PID, path);
            device.receiverLost += (isLost, flag) => { lock (lost) lost.Add(isLost); };
            try
            {
                hid.SendInputReport(Status(0));
                // WaitFor covers the delay until the device has handled the ready report.
                Assert.True(WaitFor(() => device.receiverAvailable));
                hid.SendInputReport(Status(3));
                Assert.True(WaitFor(() => !device.receiverAvailable));

                // receiverLost fires with false for the ready report and with true for the flagged
                // one.
                Assert.Equal(new[] { false, true }, lost);
                // A receiver check may run before the first status report and post
                // FIRST_TIME_FAILED. Those posts are filtered out so the result does not depend on
                // timing.
                Assert.Equal(new[] { "DeviceConnect NO_ERROR", "DeviceDisconnect RECONNECT_FAILED" },
                    posted.Where(name => !name.EndsWith("FIRST_TIME_FAILED")));
            }
            finally
            {
                // Removing the observers keeps later tests' posts out of this test's lists.
                NotificationCenter.defaultCenter.removeNotificationObserver(NOTIFY_TYPE.DeviceConnect, observer);
                NotificationCenter.defaultCenter.removeNotificationObserver(NOTIFY_TYPE.DeviceDisconnect, observer);
                device.Dispose();
                HIDDevice.Unplug(path);
            }
        }

        [Fact]
        public void A_first_check_without_reports_posts_first_time_failed()
        {
            string path = "iw2-" + Guid.NewGuid();
            HIDDevice.Plug(path, VID, IW2_PID);
            List<int> states = new List<int>();
            NotificationCenter.NotificationObserver observer = (name, sender, info) =>
            {
                if (sender is IS02_USB_DEVICE && ((IS02_USB_DEVICE)sender).usb.DevicePath == path)
                    lock (states) states.Add((int)info);
            };
            NotificationCenter.defaultCenter.addNotificationObserver(NOTIFY_TYPE.DeviceConnect, observer);
            IS02_USB_DEVICE device = new IS02_USB_DEVICE(VID, IW2_PID, path);
            try
            {
                // With no report sent, the first receiver check posts DeviceConnect with
                // FIRST_TIME_FAILED. WaitFor allows five check periods for it.
                Assert.True(WaitFor(() => { lock (states) return states.Count > 0; }));
                Assert.Equal((int)ConnectStatus.FIRST_TIME_FAILED, states[0]);
                Assert.False(device.receiverAvailable);
            }
            finally
            {
                NotificationCenter.defaultCenter.removeNotificationObserver(NOTIFY_TYPE.DeviceConnect, observer);
                device.Dispose();
                HIDDevice.Unplug(path);
            }
        }

        [Fact]
        public void An_iw2_writes_back_its_stored_calibration_when_ready_and_an_iw2s_does_not()
        {
            TestStore.UseNewFolder();
            byte[] stored = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
            string iw2Path = "iw2-" + Guid.NewGuid(), iw2sPath = "iw2s-" + Guid.NewGuid();
            HIDDevice iw2Hid = HIDDevice.Plug(iw2Path, VID, IW2_PID);
            HIDDevice iw2sHid = HIDDevice.Plug(iw2sPath, VID, IW2S_PID);
            // Both paths store the same bytes, so any difference in what the two devices write
            // comes from the device type.
            IW_CONFIG_DATA.add_and_save_config(new UsbHidPort { DevicePath = iw2Path }, stored);
            IW_CONFIG_DATA.add_and_save_config(new UsbHidPort { DevicePath = iw2sPath }, stored);
            IS02_USB_DEVICE iw2 = new IS02_USB_DEVICE(VID, IW2_PID, iw2Path);
            IW2ST_USB_DEVICE iw2s = new IW2ST_USB_DEVICE(VID, IW2S_PID, iw2sPath);
            try
            {
                iw2Hid.SendInputReport(Status(0));
                iw2sHid.SendInputReport(Status(0));
                Assert.True(WaitFor(() => iw2.receiverAvailable && iw2s.receiverAvailable));

                // The IW2 sends its stored bytes as a calibration report once its receiver is
                // ready.
                Assert.Equal(new byte[] { IS02_USB_DEVICE.REPORT_CALIBRATION }.Concat(stored), LastReport(iw2Hid, IS02_USB_DEVICE.REPORT_CALIBRATION));
                // The IW2S sends no calibration report, so LastReport returns null.
                Assert.Null(LastReport(iw2sHid, IS02_USB_DEVICE.REPORT_CALIBRATION));
            }
            finally
            {
                iw2.Dispose();
                iw2s.Dispose();
                HIDDevice.Unplug(iw2Path);
                HIDDevice.Unplug(iw2sPath);
            }
        }

        [Fact]
        public void Step2_draws_pen_points_moved_by_the_offset_until_paused_or_resumed()
        {
            string path = "iw2s-" + Guid.NewGuid();
            HIDDevice hid = HIDDevice.Plug(path, VID, IW2S_PID);
            IW2ST_USB_DEVICE device = new IW2ST_USB_DEVICE(VID, IW2S_PID, path);
            List<string> drawn = new List<string>();
            device.draw_should_seen_pt += (x, y, pen, down) => drawn.Add(x + "," + y + "," + pen + "," + down);
            try
            {
                // Drawn points are pen coordinates minus this offset: x = -1500 - (-1920) = 420
                // and y = 400 - 100 = 300.
                device.setMouseEventOffset(-1920, 100);
                device.go_calibration_step2();
                Assert.Equal(new byte[] { IS02_USB_DEVICE.REPORT_MODE, IS02_USB_DEVICE.MODE_MAPPED }, LastReport(hid, IS02_USB_DEVICE.REPORT_MODE));

                // The pen number, 2 here, is passed to the drawing event unchanged.
                hid.SendInputReport(Pen(-1500, 400, true, 2));
                hid.SendInputReport(Pen(-1500, 400, false, 2));
                // Neither the point sent while paused nor the one sent after resume is drawn.
                device.pause();
                hid.SendInputReport(Pen(-1400, 500, true));
                device.resume();
                hid.SendInputReport(Pen(-1300, 600, true));

                Assert.Equal(new[] { "420,300,2,True", "420,300,2,False" }, drawn);
                // After pause and resume, the last mode report is pointer mode.
                Assert.Equal(new byte[] { IS02_USB_DEVICE.REPORT_MODE, IS02_USB_DEVICE.MODE_POINTER }, LastReport(hid, IS02_USB_DEVICE.REPORT_MODE));
            }
            finally
            {
                device.Dispose();
                HIDDevice.Unplug(path);
            }
        }
    }
}
