/*
 * Starts calibration from a small launcher window. With one display, it sets up the shared
 * calibration window for the primary screen and starts it at once. With several displays, it shows
 * a screen-picker window, hooks its per-screen buttons to the handlers here, and starts
 * calibration on the screen that is clicked. Hovering a picker button shows an identify label near
 * the top of that screen. All the other windows are static members of MainWindow, so this class
 * only coordinates them and hides itself after handing off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Runtime.CompilerServices;

namespace com.dormetro.iw_driver
{
    /// <summary>
    /// Pre_CalibrationWindow.xaml 的互動邏輯
    /// </summary>
    public partial class Pre_CalibrationWindow : Window
    {
        public Pre_CalibrationWindow() : base()
        {
            InitializeComponent();
        }

        private void startPreCalibration_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.cali_window.WindowState = System.Windows.WindowState.Normal;
            if (System.Windows.Forms.Screen.AllScreens.Length > 1)
            {
                MainWindow.selectScreen_window.showScreenIdentify();

                // user select desktop and calibration by selectScreen_window
                MainWindow.selectScreen_window.Topmost = true;
                // Puts the active device's short name in place of the "IW2" placeholder in the
                // picker's text. The cast assumes the active device is an
                // IW_DEVICE_with_HIDReport.
                MainWindow.selectScreen_window.replace_iw_device_string("IW2", (MainWindow.cali_window.get_on_activity_iw_device() as IW_DEVICE_with_HIDReport).device_short_name());
                MainWindow.selectScreen_window.Show();
                MainWindow.selectScreen_window.Focus();

                // Each child of screenCanvas is treated as a Button whose Tag holds its screen's
                // index into Screen.AllScreens, which the handlers below read back.
                for (var i = 0; i < MainWindow.selectScreen_window.screenCanvas.Children.Count; i++)
                {
                    (MainWindow.selectScreen_window.screenCanvas.Children[i] as System.Windows.Controls.Button).Click += menuItem_Click;
                    (MainWindow.selectScreen_window.screenCanvas.Children[i] as System.Windows.Controls.Button).MouseEnter += SelectScreen_MouseEnter;
                    (MainWindow.selectScreen_window.screenCanvas.Children[i] as System.Windows.Controls.Button).MouseLeave += SelectScreen_MouseLeave;
                }
                this.Hide();
            }
            else
            {
                // there is only one display, and calibration doesn't have to select app option.
                MainWindow.cali_window.Top = 0;
                MainWindow.cali_window.Left = 0;
                // PrimaryScreenWidth and PrimaryScreenHeight are doubles in WPF units, so they are
                // converted to int before being set as the calibration resolution.
                MainWindow.cali_window.set_CalibrationResolution(System.Convert.ToInt32(System.Windows.SystemParameters.PrimaryScreenWidth), System.Convert.ToInt32(System.Windows.SystemParameters.PrimaryScreenHeight));
                MainWindow.cali_window.Purpose = "calibration";
                MainWindow.cali_window.WindowState = System.Windows.WindowState.Maximized;
                MainWindow.cali_window.start_to_calibrate_step1();

                this.Hide();
            }
        }

        private void SelectScreen_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MainWindow.screenIdentify_window.Hide();
        }

        private void SelectScreen_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Tag is a zero-based index, and the label shows it one-based, so index 0 displays
            // "1".
            var screenIndex = (int)((sender as System.Windows.FrameworkElement).Tag);

            MainWindow.screenIdentify_window.SetIdentifyContent(
                (screenIndex + 1).ToString()
                );
            // WorkingArea is in Windows Forms pixels and is divided by scaleFactor to get WPF
            // units. For example, with Left 1920, Width 1920, a label width of 200 and scaleFactor
            // 1.5, Left = (1920 + 860) / 1.5 ≈ 1853.3.
            MainWindow.screenIdentify_window.Top = (100 + System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Top) / MainWindow.scaleFactor;
            MainWindow.screenIdentify_window.Left = (System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Left
                + (System.Windows.Forms.Screen.AllScreens[screenIndex].WorkingArea.Width - MainWindow.screenIdentify_window.Width) / 2) / MainWindow.scaleFactor;
            MainWindow.screenIdentify_window.Show();
        }

        private void menuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.Screen screen;

            MainWindow.selectScreen_window.Hide();
            int screenIndex = (int)((sender as System.Windows.FrameworkElement).Tag);
            screen = System.Windows.Forms.Screen.AllScreens[screenIndex];

            // The chosen index is stored both on IW_DEVICE_MANAGER and on the calibration window.
            IW_DEVICE_MANAGER.calibrationAtScreenIndex = screenIndex;

            // Bounds are divided by scaleFactor and then truncated, so a 3840-wide screen at 1.5
            // gives 2560.
            MainWindow.cali_window.set_CalibrationResolution((int)(screen.Bounds.Width / MainWindow.scaleFactor), (int)(screen.Bounds.Height / MainWindow.scaleFactor));
            MainWindow.cali_window.AtScreenIndex = screenIndex;
            MainWindow.cali_window.Purpose = "calibration";
            MainWindow.cali_window.start_to_calibrate_step1();

            this.Hide();
        }

        /// <summary>
        /// Cancel only hides the window, so the same instance can be shown again.
        /// </summary>
        private void cancelPreCalibration_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        public void replace_iw_device_string(String targetStr, String replaceStr)
        {
            // The text is rebuilt from the original resource string on every call, so repeated
            // replacements never stack.
            str_lang_iw2_detected.Content = System.Windows.Application.Current.Resources["lang_IW2_detected"].ToString().Replace(targetStr, replaceStr);
        }
    }
}
