/*
 * Code-behind for a window whose only runtime behaviour is setting the identifyStr label's content
 * to a given string.
 */
using System;

using System.Windows;
using System.Windows.Controls;


namespace com.dormetro.iw_driver
{
    /// <summary>
    /// ScreenIdentifyWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ScreenIdentifyWindow : Window
    {
        public ScreenIdentifyWindow()
        {
            InitializeComponent();
        }
        public void SetIdentifyContent(String str)
        {
            identifyStr.Content = str;
        }

    }



}
