/*
 * Code-behind for a window that lays out one numbered square button per connected monitor on a
 * canvas. Its title can also be filled from a resource template with a device string substituted
 * in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace com.dormetro.iw_driver
{
    /// <summary>
    /// SelectScreenWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SelectScreenWindow : Window
    {
        public SelectScreenWindow()
        {
            InitializeComponent();

        }

        /// <summary>
        /// The canvas is cleared first, so each call rebuilds the buttons from scratch for the
        /// current monitor count.
        /// </summary>
        public void showScreenIdentify()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.screenCanvas.Children.Clear();

            System.Windows.Controls.Button[] screenButton_list = new System.Windows.Controls.Button[Screen.AllScreens.Length];

            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                screenButton_list[i] = new System.Windows.Controls.Button();

                // 設定按鈕
                screenButton_list[i].Width = (screenCanvas.Width - 100) / (Screen.AllScreens.Length);
                screenButton_list[i].Height = screenButton_list[i].Width;

                if (i >= 0)
                {
                    // Buttons are spaced by their width plus 10, so with 2 screens and width 200
                    // the second button sits at left 210.
                    Canvas.SetLeft(screenButton_list[i], i * (screenButton_list[i].Width + 10));
                }

                // Tag keeps the zero-based index into Screen.AllScreens, while the label shows the
                // number one-based.
                screenButton_list[i].Tag = i;

                screenButton_list[i].Content = (i + 1).ToString();

                this.screenCanvas.Children.Add(screenButton_list[i]);

            }
        }


        public void replace_iw_device_string(string targetStr, string replaceStr)
        {
            onWhichScreenTitle.Text = System.Windows.Application.Current.Resources["lang_On_which_screen"].ToString().Replace(targetStr, replaceStr);
        }

    }
}
