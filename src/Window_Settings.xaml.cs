/*
 * Code-behind for the settings window, which holds language radio buttons, a version display, an
 * update tab and a drag thumb. The window calls the owner-assigned setLanguage delegate when a
 * language radio button is checked, and updateItem_isSelect when the update tab is selected.
 * Update progress and results arrive through setDownloadProgress and setDownloadComplete, which
 * may be called from any thread and marshal themselves onto the UI thread. Closing only hides the
 * window, so the same instance and its delegates can be reused.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;

using System.Diagnostics;
using System.Reflection;


namespace com.dormetro.iw_driver
{
    /// <summary>
    /// Window_Settings.xaml 的互動邏輯
    /// </summary>
    public partial class Window_Settings : CustomWindow
    {
        private List<String> audio_list;

        // Event

        public delegate void deleSetLanguage(String lang);
        /// <summary>
        /// Receives the Tag of the checked language radio button, and is invoked only when that tag
        /// is non-empty.
        /// </summary>
        public deleSetLanguage setLanguage;


        public delegate void dele_audio_select_change(int selectIndex);
        public dele_audio_select_change audio_select_change;

        public delegate void dele_updateItem_isSelect();
        public dele_updateItem_isSelect updateItem_isSelect;

        public Window_Settings()
        {
            InitializeComponent();


            // 版本資訊
            labelVersion.Content = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.ToString();

        }
        /// <summary>
        /// Takes the Tag of the first checked RadioButton in langCanvas as the language code; if
        /// none is checked or no handler is set, nothing changes. The link is chosen by code:
        /// "zh-tw" and "ja" each get their own, and every other code gets the default.
        /// </summary>
        private void lang_Checked(object sender, RoutedEventArgs e)
        {
            String lang = "";
            foreach (var item in langCanvas.Children)
            {
                if (item is RadioButton)
                {
                    if ((item as RadioButton).IsChecked == true)
                    {
                        lang = (item as RadioButton).Tag.ToString();
                        break;
                    }
                }
            }

            if (setLanguage != null && lang != "")
            {
                setLanguage(lang);

                if (lang == "zh-tw")
                {
                    corp_link_text.Text = "www.vendor-tw.example";
                    corp_link.NavigateUri = new Uri("http://www.vendor-tw.example");
                }
                else if (lang == "ja")
                {
                    corp_link_text.Text = "www.vendor-jp.example";
                    corp_link.NavigateUri = new Uri("http://www.vendor-jp.example");
                }
                else
                {
                    corp_link_text.Text = "www.vendor.example";
                    corp_link.NavigateUri = new Uri("http://www.vendor.example");
                }
            }

        }


        /// <summary>
        /// Checks the radio button whose Tag equals lang, which raises that button's Checked event.
        /// An unknown code such as "fr" falls through to lang_EN.
        /// </summary>
        public void setPresetLang(String lang)
        {
            foreach (var item in langCanvas.Children)
            {
                if ((item is RadioButton) && (item as RadioButton).Tag.ToString() == lang)
                {
                    (item as RadioButton).IsChecked = true;
                    return;
                }
            }

            lang_EN.IsChecked = true;
        }

        /// <summary>
        /// Hide rather than Close keeps this instance and its delegate hookups alive so the window
        /// can be shown again.
        /// </summary>
        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// SelectionChanged bubbles up from nested selectors too, and only tabUpdateItem.IsSelected
        /// is tested, so updateItem_isSelect can fire more than once while the tab stays selected.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabUpdateItem.IsSelected)
            {
                if (updateItem_isSelect != null)
                    updateItem_isSelect();
            }
        }

        public delegate void deleSetDownloadComplete(Object downloadInfo);

        /// <summary>
        /// Expects a Dictionary&lt;string,string&gt; with a "msg" key; on "download_complete" it
        /// also reads "version", "exe_filePath" and "total_release_note". A missing key or an
        /// argument of another type throws into the catch, and the controls keep whatever was set
        /// before the throw.
        /// </summary>
        public void setDownloadComplete(Object downloadInfo)
        {
            
            try
            {
                if (!this.Dispatcher.CheckAccess())
                {
                    // Invoke blocks the calling thread until the UI thread has rerun this method
                    // with the same argument.
                    this.Dispatcher.Invoke(new deleSetDownloadComplete(setDownloadComplete), downloadInfo);
                    return;
                }

                {
                    latestVersion.Content = "";

                    String appVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion.ToString();
                    latestVersion.Content = appVersion;

                    var msg_dict = downloadInfo as Dictionary<string, string>;

                    if (msg_dict["msg"] == "download_complete")
                    {
                        updateBtn.IsEnabled = true;
                        updateMsg.Visibility = Visibility.Hidden;
                        latestVersion.Content = appVersion + " -> " + msg_dict["version"];
                        // The installer path is kept in the button's Tag, and updateBtn_Click
                        // launches it from there.
                        updateBtn.Tag = msg_dict["exe_filePath"];
                        updateInfo.Text = msg_dict["total_release_note"];

                    }
                    else
                    {
                        updateBtn.IsEnabled = false;

                        updateMsg.Visibility = Visibility.Visible;

                        // Any other message is a failure of the check or the download, shown as it is.
                        if (msg_dict["msg"] == "Application is up to date.")
                        {
                            // Only this exact English text is swapped for the localized resource
                            // string.
                            updateMsgText.Text = this.FindResource("lang_App_is_up_to_date").ToString();
                        }
                        else
                            updateMsgText.Text = msg_dict["msg"];
                    }
                }

            }
            catch (Exception)
            {
                // do nothing
            }



        }

        public delegate void deleSetDownloadProgress(Object downloadInfo);

        /// <summary>
        /// Expects a boxed int percentage; for 42 the message reads "42 %". There is no catch here,
        /// so an argument that is not an int throws to the caller, or to the Invoke caller when the
        /// call is marshalled.
        /// </summary>
        public void setDownloadProgress(Object downloadInfo)
        {

            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new deleSetDownloadProgress(setDownloadProgress), downloadInfo);
                return;
            }

            {
                updateMsg.Visibility = Visibility.Visible;

                updateMsgText.Text = ((int)(downloadInfo)).ToString() + " %";

            }

        }


        /// <summary>
        /// The owner sets this value; the window itself never reads it.
        /// </summary>
        public Object controlOwner { get; set; }





        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The absolute URI is handed to Process.Start, and setting Handled stops any further
            // handling of the navigation.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// Mouse position relative to this window at the previous drag step, used to turn absolute
        /// positions into per-step deltas.
        /// </summary>
        private Point prePoint;

        private void thumbMove_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            
            var Position = Mouse.GetPosition(this);

            prePoint = new Point(Position.X, Position.Y);
        }

        /// <summary>
        /// Adds the mouse movement since the previous step to the Canvas.Top and Canvas.Left
        /// attached values of this window. Example: a move from (100,50) to (110,45) adds 10 to
        /// Left and -5 to Top. If either value was never set it reads as NaN and stays NaN.
        /// </summary>
        private void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            double tempTop, tempLeft;

         

            var Position = Mouse.GetPosition(this);

            Point currentPos = new Point(Position.X, Position.Y);

            double moveLeftCount = 0;
            double moveTopCount = 0;



            if (prePoint != null)
            {
                moveLeftCount = currentPos.X - prePoint.X;
                moveTopCount = currentPos.Y - prePoint.Y;
            }


            tempTop = Canvas.GetTop(this) + moveTopCount;
            tempLeft = Canvas.GetLeft(this) + moveLeftCount;

            Canvas.SetTop(this, tempTop);
            Canvas.SetLeft(this, tempLeft);


            // Storing the current point makes the next delta relative to this step rather than to
            // the start of the drag.
            prePoint = currentPos;

          
        }

        /// <summary>
        /// Launches the installer path that setDownloadComplete stored in Tag, then ends the
        /// process immediately with exit code 1. If no string was stored, nothing happens.
        /// </summary>
        private void updateBtn_Click(object sender, RoutedEventArgs e)
        {
            if((updateBtn.Tag is String))
            {
                Process.Start(updateBtn.Tag as String);
                Environment.Exit(1);
            }
        }
    }
}
