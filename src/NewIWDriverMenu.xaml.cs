/*
 * A small popup menu window that turns clicks on its SubMenuButton items into command strings sent
 * through the action delegate, and hides itself after a set delay. One DispatcherTimer runs that
 * delay. Showing the window, the mouse leaving it, or a call to restart_autohide restarts the
 * countdown; moving the mouse over the window or closing it stops the countdown. Two settings show
 * their state as a check icon or a blank icon.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using NLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Management;
using System.Windows.Threading;

namespace com.dormetro.iw_driver
{
    public partial class NewIWDriverMenu : CustomWindow
    {
        /// <summary>
        /// Receives command strings such as "quit" or "setting" from menu_Click; the receiver
        /// decides what each one does.
        /// </summary>
        public delegate void dele_action(string menuAction);
        public dele_action action;

        private DispatcherTimer timer;
        private bool _showDrawingTool = true;
        private int _autoHideDelay;
        private bool _runOnStart;

        /// <summary>
        /// Both icons are loaded once per window; enable_icon marks an option as on and
        /// disable_icon, a blank image, marks it as off.
        /// </summary>
        BitmapSource enable_icon = new BitmapImage(new Uri("pack://application:,,,/com.dormetro.iw_driver;component/images/icon/v3/check.png", UriKind.RelativeOrAbsolute));
        BitmapSource disable_icon = new BitmapImage(new Uri("pack://application:,,,/com.dormetro.iw_driver;component/images/icon/v3/20x20_empty.png", UriKind.RelativeOrAbsolute));

        public NewIWDriverMenu()
        {
            // Loaded is hooked before InitializeComponent so the handler is in place before any
            // XAML-driven loading happens.
            this.Loaded += NewIWDriverMenu_Loaded;
            InitializeComponent();

            this.MouseMove += AutoHide_MouseMove;
            this.MouseLeave += NewIWDriverMenu_MouseLeave;
            this.IsVisibleChanged += NewIWDriverMenu_IsVisibleChanged;
            this.Closed += AutoHide_Closed;

            // AutoHideDelay is still 0 here, so the interval stays zero until a caller sets
            // AutoHideDelay.
            timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
            timer.Interval = TimeSpan.FromSeconds(AutoHideDelay);
            timer.Stop();
            timer.Tick += timer_Tick;

            // Goes through the property setter so the run-on-start item shows the blank icon; this
            // needs the named XAML elements created by InitializeComponent.
            this.runOnStart_Enabled = false;
        }

        private void NewIWDriverMenu_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Stop then Start resets the countdown, so the menu hides a full AutoHideDelay after
            // the mouse leaves.
            timer.Stop();
            timer.Start();
        }

        private void NewIWDriverMenu_Loaded(object sender, RoutedEventArgs e)
        {
            // Set before the base Loaded logic runs so the menu stays out of the taskbar.
            base.ShowInTaskbar = false;
            this.ShowInTaskbar = false;
            base.CustomWindow_Loaded(sender, e);
        }

        private void NewIWDriverMenu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only restarts the countdown when the window becomes visible; hiding does not stop a
            // running timer, but timer_Tick ignores a hidden window.
            if (this.Visibility == System.Windows.Visibility.Visible)
            {
                timer.Stop();
                timer.Start();
            }
        }

        /// <summary>
        /// The width is 262 unless a child of meunPanel is wider; then it is the widest child's.
        /// For example, a 300-wide child gives 300. The height passes through.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // The base result is discarded; only the width rule from the summary above and the
            // given height are returned.
            base.ArrangeOverride(arrangeBounds);

            double arrangeWidth = 262;
            foreach (FrameworkElement item in this.meunPanel.Children)
            {
                if (item.ActualWidth > arrangeWidth)
                    arrangeWidth = item.ActualWidth;
            }

            return new Size(arrangeWidth, arrangeBounds.Height);
        }

        #region Auto Hide Function
        public int AutoHideDelay
        {
            get
            {
                return _autoHideDelay;
            }
            set
            {
                _autoHideDelay = value;
                // Changing the interval while the timer runs takes effect for the current
                // countdown; a delay of 5 gives a hide 5 seconds after the last restart.
                timer.Interval = TimeSpan.FromSeconds(AutoHideDelay);
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (this.Visibility == System.Windows.Visibility.Visible)
            {
                // Hidden rather than Collapsed keeps the window's layout; stopping afterwards
                // prevents repeated ticks until the next restart.
                this.Visibility = System.Windows.Visibility.Hidden;
                timer.Stop();
            }
        }

        /// <summary>
        /// A moving mouse holds the menu open; the countdown resumes only on mouse leave, a
        /// visibility change, or restart_autohide.
        /// </summary>
        private void AutoHide_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            timer.Stop();
        }

        private void AutoHide_Closed(object sender, EventArgs e)
        {
            timer.Stop();
        }

        /// <summary>
        /// Lets outside code restart the full countdown, for example after changing what the menu
        /// shows.
        /// </summary>
        public void restart_autohide()
        {

            timer.Stop();
            timer.Start();
        }
        #endregion

        public bool runOnStart_Enabled
        {
            get { return _runOnStart; }
            set
            {
                _runOnStart = value;
                if (value)
                {
                    this.menu_runIWOnStart.Image = enable_icon;
                }
                else
                {
                    this.menu_runIWOnStart.Image = disable_icon;
                }
            }
        }

        /// <summary>
        /// Only stores the flag; unlike runOnStart_Enabled it changes no icon.
        /// </summary>
        public bool ShowDrawingTool_Enabled
        {
            get
            {
                return _showDrawingTool;
            }
            set
            {
                _showDrawingTool = value;
            }
        }

        private void menu_Click(object sender, RoutedEventArgs e)
        {
            // With no listener, clicks do nothing at all, including the local toggles below.
            if (action != null)
            {
                String senderName = (sender as SubMenuButton).Name;

                if (senderName.Equals("menu_quit"))
                {
                    action("quit");
                }
                else if (senderName.Equals("menu_showMenuOnStart"))
                {
                    // Only notifies; this item's icon changes only when a caller sets
                    // menu_showMenuOnStart_Enabled.
                    action("click_showMenuOnStart");
                }
                else if (senderName.Equals("menu_runIWOnStart"))
                {
                    // The flag and icon flip before the listener is told, so the listener reads
                    // the new value.
                    runOnStart_Enabled = !runOnStart_Enabled;
                    action("click_runIWOnStart");
                }
                else if (senderName.Equals("menu_showDrawingTool"))
                {
                    ShowDrawingTool_Enabled = !ShowDrawingTool_Enabled;
                    action("switch_showDrawingTool");
                }
                else if (senderName.Equals("menu_setting"))
                {
                    action("setting");
                }
                else if (senderName.Equals("switch_drawingMode"))
                {
                    action("switch_drawingMode");
                }
                else if (senderName.Equals("switch_whiteboardMode"))
                {
                    action("switch_whiteboardMode");

                }
                else if (senderName.Equals("switch_multipenMode"))
                {
                    action("switch_multipenMode");
                }
                else if (senderName.Equals("menu_screenshot"))
                {
                    action("menu_screenshot");
                }
                else if (senderName.Equals("menu_recording"))
                {
                    action("menu_recording");
                }
            }
        }

        /// <summary>
        /// Write-only: it swaps the icon but stores no state that could be read back.
        /// </summary>
        public bool menu_showMenuOnStart_Enabled
        {
            set
            {
                if (value)
                {
                    this.menu_showMenuOnStart.Image = enable_icon;
                }
                else
                {
                    this.menu_showMenuOnStart.Image = disable_icon;
                }
            }
        }
    }
}
