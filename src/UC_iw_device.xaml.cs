/*
 * User control that shows one device entry: a name and a corner radius through dependency
 * properties, a connection light, and calibration and diagnosis buttons. Clicks on the buttons go
 * to delegates that the owner assigns, and each delegate receives the control itself, so the
 * handler can read properties such as systemDevicePath. Setting IsConnected swaps the light image
 * and shows or hides the calibration button.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using System.Xml.XPath;

namespace com.dormetro.iw_driver
{
    /// <summary>
    /// UC_iw_device.xaml 的互動邏輯
    /// </summary>

    public partial class UC_iw_device : UserControl
    {
        // DP DeviceName -- iw_device device name

        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register("DeviceName", typeof(String), typeof(UC_iw_device), new UIPropertyMetadata("DEVICE NAME"));

        public String DeviceName
        {

            get { return (string)GetValue(DeviceNameProperty); }

            set { SetValue(DeviceNameProperty, value); }
        }

        // DP CornerRadius

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(UC_iw_device), new UIPropertyMetadata(new CornerRadius()));



        public CornerRadius CornerRadius
        {

            get { return (CornerRadius)GetValue(CornerRadiusProperty); }

            // The setter copies the value to totalUC directly. A value set through SetValue, a
            // binding or a style bypasses this CLR setter, so only assignment through this
            // property updates totalUC.
            set { totalUC.CornerRadius = value; SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Both light images are loaded once per control instance from pack URIs inside the
        /// application assembly.
        /// </summary>
        private BitmapSource green_light_icon = new BitmapImage(new Uri(@"pack://application:,,,/com.dormetro.iw_driver;component/images/icon/v3/green_light.png", UriKind.RelativeOrAbsolute));
        private BitmapSource red_light_icon = new BitmapImage(new Uri(@"pack://application:,,,/com.dormetro.iw_driver;component/images/icon/v3/red_light.png", UriKind.RelativeOrAbsolute));

        public UC_iw_device()
        {
            InitializeComponent();
        }

        // Event
        public delegate void dele_calibration(Object refObj);

        public delegate void dele_diagnosis(Object refObj);

        /// <summary>
        /// Both delegates are null until the owner assigns one; a click with no delegate assigned
        /// does nothing.
        /// </summary>
        public dele_calibration calibration;

        public dele_diagnosis diagnosis;

        /// <summary>
        /// The owner sets this value; the control itself never reads it.
        /// </summary>
        public String systemDevicePath { get; set; }

        private void iw_device_calibration_btn_Click(object sender, RoutedEventArgs e)
        {
            if (calibration != null)
            {
                calibration(this);
            }
        }

        private void iw_device_diagnosis_btn_Click(object sender, RoutedEventArgs e)
        {
            if (diagnosis != null)
            {
                diagnosis(this);
            }
        }




        // IsConnected

        private bool _IsConnected;

        /// <summary>
        /// Hidden rather than Collapsed keeps the calibration button's layout space when the device
        /// is disconnected, so the rest of the row does not shift.
        /// </summary>
        public bool IsConnected
        {
            get { return _IsConnected; }
            set
            {
                _IsConnected = value;

                if (_IsConnected)
                {
                    connect_mark.Source = green_light_icon;

                    iw_device_calibration_btn.Visibility = Visibility.Visible;
                }
                else
                {
                    connect_mark.Source = red_light_icon;

                    iw_device_calibration_btn.Visibility = Visibility.Hidden;
                }
            }
        }



    }
}
