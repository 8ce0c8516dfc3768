/*
 * Code-behind for a borderless calibration-complete window that closes on its OK button and can
 * rewrite its third description line from the application resource string.
 */
using System;

using System.Windows;

namespace com.dormetro.iw_driver
{
    /// <summary>
    /// CalibrationComplete.xaml 的互動邏輯
    /// </summary>
    public partial class CalibrationComplete : CustomWindow
    {
        public CalibrationComplete()
        {
            InitializeComponent();

            WindowStyle = System.Windows.WindowStyle.None;

        }

        private void ok_calibration_complete_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The text is always rebuilt from the resource template rather than from the current text,
        /// so each call replaces against the original wording, not a previous result.
        /// </summary>
        public void replace_iw_device_string(string targetStr, string replaceStr)
        {
            str_lang_CalibrationCompleteDescription_3.Text = System.Windows.Application.Current.Resources["lang_CalibrationCompleteDescription_3"].ToString().Replace(targetStr, replaceStr);
        }
    }
}
