/*
 * Runs a two-step pen calibration on a full-screen window. start_to_calibrate_step1 resets the
 * device and places the crosshair on the first of four points from set_CalibrationResolution. The
 * device's point counts move the crosshair, and after the last point the window switches to step
 * 2, where it draws each pen's reported points as a white polyline. A lost receiver or Escape
 * pauses the device and shows the abort view, where the user can retry or close; finishing resumes
 * the device and opens a completion window. Calls must come in this order: SetIW_Device_acivity,
 * then set_CalibrationResolution, then step 1.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace com.dormetro.iw_driver
{
    /// <summary>
    /// The full-screen calibration of the active device: step 1 (crosshairs held with the pen),
    /// step 2 (the pen's strokes where the device now puts them) and the abort message.
    /// </summary>
    public partial class CalibrationWindow : Window
    {
        /// <summary>
        /// The device whose events drive this window. It is null until SetIW_Device_acivity runs,
        /// and nearly every other method dereferences it.
        /// </summary>
        private IW_DEVICE_with_HIDReport iw_device;
        /// <summary>
        /// Checked only by device_receiverLost; a true value keeps the calibration running without
        /// the abort view when the receiver drops.
        /// </summary>
        private bool no_more_alert = false;
        /// <summary>
        /// Index i is where the crosshair goes once the device reports that i points have been
        /// taken, so the list must be filled before step 1 starts.
        /// </summary>
        private List<CalibrationPoint> cali_points = new List<CalibrationPoint>();
        // the stroke that each pen draws in step 2, until it lifts
        private Dictionary<int, Polyline> strokes = new Dictionary<int, Polyline>();

        public String Purpose { get; set; }
        public int AtScreenIndex { get; set; }

        public CalibrationWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The device's delegates are called from its port thread; the handlers below pass them to
        /// this window's thread.
        /// </summary>
        public void SetIW_Device_acivity(ref IW_DEVICE_with_HIDReport device)
        {
            // The old device's handlers are removed first. A replaced device then stops driving
            // the window, and a repeated call with the same device ends with each handler hooked
            // once, not twice.
            if (iw_device != null)
            {
                iw_device.setPercent -= device_setPercent;
                iw_device.changeCrossHairPoint -= device_changeCrossHairPoint;
                iw_device.calibration_result -= device_calibration_result;
                iw_device.draw_should_seen_pt -= device_draw_should_seen_pt;
                iw_device.receiverLost -= device_receiverLost;
                iw_device.re_calibration -= device_re_calibration;
            }
            iw_device = device;
            iw_device.setPercent += device_setPercent;
            iw_device.changeCrossHairPoint += device_changeCrossHairPoint;
            iw_device.calibration_result += device_calibration_result;
            iw_device.draw_should_seen_pt += device_draw_should_seen_pt;
            iw_device.receiverLost += device_receiverLost;
            iw_device.re_calibration += device_re_calibration;
        }

        public IW_DEVICE_with_HIDReport get_on_activity_iw_device()
        {
            return iw_device;
        }

        /// <summary>
        /// When set, a lost receiver does not bring the abort message.
        /// </summary>
        public void set_no_more_alert(bool no_more_alert)
        {
            this.no_more_alert = no_more_alert;
        }

        /// <summary>
        /// The window takes the calibrated screen's size, and its crosshair points sit near the
        /// corners, in the order that step 1 shows them.
        /// </summary>
        public void set_CalibrationResolution(int width, int height)
        {
            // The device is told the calibrated screen's size before the window and points are
            // laid out in it.
            iw_device.setCalibrationResolution(new System.Drawing.Size(width, height));
            Width = width;
            Height = height;
            // For example, a 1920x1080 screen gives margin 108 and the points (108,108),
            // (1812,108), (1812,972) and (108,972), which run clockwise from the top left.
            int margin = Math.Min(width, height) / 10;
            int size = (int)crossHair.Width;
            // The list is cleared so that a second call replaces the points. Appended points would
            // raise cali_points.Count, and device_changeCrossHairPoint would then wait for more
            // points before step 2.
            cali_points.Clear();
            cali_points.Add(new CalibrationPoint(margin, margin, size));
            cali_points.Add(new CalibrationPoint(width - margin, margin, size));
            cali_points.Add(new CalibrationPoint(width - margin, height - margin, size));
            cali_points.Add(new CalibrationPoint(margin, height - margin, size));
        }

        public void set_mouseEventOffset(int left, int top)
        {
            // IS02_USB_DEVICE subtracts this offset from step-2 points, so the strokes land in
            // window coordinates.
            iw_device.setMouseEventOffset(left, top);
        }

        public void start_to_calibrate_step1()
        {
            calibrationStep1_grid.Visibility = Visibility.Visible;
            calibrationStep2_grid.Visibility = Visibility.Collapsed;
            calibrationAbort_grid.Visibility = Visibility.Collapsed;

            // The IW2S gets its own instructions; device_setPercent makes the same choice between
            // the two progress bars.
            bool iw2s = is_iw2s();
            iw2_instructions.Visibility = iw2s ? Visibility.Collapsed : Visibility.Visible;
            iw2s_instructions.Visibility = iw2s ? Visibility.Visible : Visibility.Collapsed;
            loadingProgress.Visibility = Visibility.Collapsed;
            loadingProgress_2.Visibility = Visibility.Collapsed;
            calibrationResult.Text = "";
            // Both are cleared: clearing strokes alone would leave the last attempt's lines on the
            // canvas, and clearing the canvas alone would let new points extend detached
            // polylines.
            strokes.Clear();
            drawCanvas.Children.Clear();

            // This puts the device back into step 1 with no points taken and unpauses it, which is
            // what lets retry and re_calibration reuse this method.
            iw_device.reset_device(1);
            move_crossHair(0);
            // The window is activated and focused so that Escape reaches
            // CalibrationWindow_KeyDown.
            Show();
            Activate();
            Focus();
        }

        private bool is_iw2s()
        {
            return iw_device.device_short_name() == "IW2S";
        }

        private void move_crossHair(int point_index)
        {
            // The crosshair is centred on the point. For example, with size 40 at (108,108), left
            // and top become 88.
            CalibrationPoint point = cali_points[point_index];
            System.Windows.Controls.Canvas.SetLeft(crossHair, point.x - point.size / 2.0);
            System.Windows.Controls.Canvas.SetTop(crossHair, point.y - point.size / 2.0);
            // Each new point starts the progress bar from zero.
            device_setPercent(0);
        }

        private void device_setPercent(float percent)
        {
            if (is_iw2s())
                loadingProgress_2.setPercent(percent);
            else
                loadingProgress.setPercent(percent);
        }

        /// <summary>
        /// The count of points taken: the next crosshair, or step 2 once all are taken.
        /// </summary>
        private void device_changeCrossHairPoint(int calibration_point_count)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new IW_DEVICE_with_HIDReport.delegateChangeCrossHairPoint(device_changeCrossHairPoint), calibration_point_count);
                return;
            }
            // For example, a count of 1 moves the crosshair to the top-right point. A count of 4
            // means all points are taken; the device has already sent the calibration result by
            // then, so step 2 opens with it shown.
            if (calibration_point_count < cali_points.Count)
            {
                move_crossHair(calibration_point_count);
                return;
            }
            calibrationStep1_grid.Visibility = Visibility.Collapsed;
            calibrationStep2_grid.Visibility = Visibility.Visible;
            // The device switches to mapped mode, so later pen reports carry points to draw
            // instead of points to average.
            iw_device.go_calibration_step2();
        }

        private void device_calibration_result(object result_str)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new IW_DEVICE_with_HIDReport.delegateCalibrationResult(device_calibration_result), result_str);
                return;
            }
            calibrationResult.Text = result_str.ToString();
        }

        private void device_draw_should_seen_pt(double should_seen_x, double should_seen_y, int pen_number, bool draw_or_clean)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new IW_DEVICE_with_HIDReport.delegate2Int(device_draw_should_seen_pt), should_seen_x, should_seen_y, pen_number, draw_or_clean);
                return;
            }
            // A pen-up forgets that pen's polyline but leaves it on the canvas, so the pen's next
            // pen-down starts a new stroke.
            if (!draw_or_clean)
            {
                strokes.Remove(pen_number);
                return;
            }
            Polyline stroke;
            // There is one polyline per pen number, so several pens draw separate strokes at the
            // same time.
            if (!strokes.TryGetValue(pen_number, out stroke))
            {
                stroke = new Polyline { Stroke = Brushes.White, StrokeThickness = 3 };
                drawCanvas.Children.Add(stroke);
                strokes[pen_number] = stroke;
            }
            stroke.Points.Add(new Point(should_seen_x, should_seen_y));
        }

        private void device_receiverLost(bool isLost, int receiver_status_flag)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new IW_DEVICE_with_HIDReport.delegateReceiverLost(device_receiverLost), isLost, receiver_status_flag);
                return;
            }
            // Only a loss brings the abort view, and only while the window is shown. A regained
            // receiver is handled by device_re_calibration instead.
            if (isLost && !no_more_alert && IsVisible)
                show_abort();
        }

        private void device_re_calibration()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new IW_DEVICE_with_HIDReport.delegateReCalibration(device_re_calibration));
                return;
            }
            // A hidden window is not reopened when the receiver comes back during a calibration.
            if (IsVisible)
                start_to_calibrate_step1();
        }

        private void show_abort()
        {
            // While paused, the device ignores pen reports, so no point is taken behind the abort
            // view.
            iw_device.pause();
            calibrationStep1_grid.Visibility = Visibility.Collapsed;
            calibrationStep2_grid.Visibility = Visibility.Collapsed;
            calibrationAbort_grid.Visibility = Visibility.Visible;
        }

        private void CalibrationWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape is ignored once the abort view shows, so the device is not paused again.
            if (e.Key == Key.Escape && calibrationAbort_grid.Visibility != Visibility.Visible)
                show_abort();
        }

        private void retryCalibration_Click(object sender, RoutedEventArgs e)
        {
            start_to_calibrate_step1();
        }

        private void closeCalibration_Click(object sender, RoutedEventArgs e)
        {
            // resume puts the device back to moving the pointer before the window hides.
            iw_device.resume();
            Hide();
        }

        private void finishCalibration_Click(object sender, RoutedEventArgs e)
        {
            iw_device.resume();
            Hide();
            CalibrationComplete calibrationComplete = new CalibrationComplete();
            calibrationComplete.replace_iw_device_string("IW2", iw_device.device_short_name());
            calibrationComplete.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            calibrationComplete.Topmost = true;
            calibrationComplete.Show();
        }
    }
}
