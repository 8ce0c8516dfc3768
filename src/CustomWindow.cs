using System;
using System.Windows;
using System.Windows.Input;

namespace com.dormetro.iw_driver
{
    /// <summary>
    /// A borderless window that sizes to its content and is dragged by its body.
    /// </summary>
    public class CustomWindow : Window
    {
        private bool dragHooked = false;

        public CustomWindow()
        {
            WindowStyle = System.Windows.WindowStyle.None;
            ResizeMode = System.Windows.ResizeMode.NoResize;
            SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            Loaded += CustomWindow_Loaded;
        }

        /// <summary>
        /// Runs on Loaded for every such window; a subclass that calls it again hooks nothing more.
        /// </summary>
        protected void CustomWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (dragHooked)
                return;
            dragHooked = true;
            MouseLeftButtonDown += CustomWindow_MouseLeftButtonDown;
        }

        private void CustomWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
