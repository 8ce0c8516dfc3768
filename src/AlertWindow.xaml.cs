/*
 * Pairs an alert title with detail text, and shows a WPF window whose two text elements are set by
 * setTitle and setText and which closes on its OK button.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.iw_driver
{
    public class AlertClass
    {
        public String alertTitle;
        public String alertTextMore;
        public AlertClass(String title, String text)
        {
            alertTitle = title;
            alertTextMore = text;
        }
        
    }
    /// <summary>
    /// Interaction logic for LostDeviceWindow.xaml
    /// </summary>
    public partial class LostDeviceWindow :Window
    {
        public LostDeviceWindow()
        {
            // Creates the named text elements, so it must run before setTitle or setText.
            InitializeComponent();
        }

        private void lostDevice_ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void setTitle(String alertText)
        {
            // Writes the alertText element, not the window's own Title.
            this.alertText.Text = alertText;
        }

        public void setText(String alertTextMore)
        {
            this.alertTextMore.Text = alertTextMore;
        }



    }
}
