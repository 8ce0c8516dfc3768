/*
 * Starts the WPF application. Before base startup it hooks two handlers, one for unhandled
 * exceptions on the application domain and one for those on the UI dispatcher, and each shows the
 * sender and the exception text in a message box. It then calls WpfSingleInstance.Make with the
 * application title and this instance.
 */
using System;

using System.Xml.XPath;

using System.Windows;

namespace com.dormetro.iw_driver
{
  /// <summary>
  /// App.xaml 的交互逻辑
  /// </summary>
  public partial class App : Application
  {
    protected override void OnStartup(StartupEventArgs e)
    {
      AppDomain.CurrentDomain.UnhandledException += 
                new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

      // This handler never sets e.Handled, so after the message box is closed WPF still treats the
      // exception as unhandled.
      this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(UnhandledDispatcherException);

      // 呼叫single单件
      com.dormetro.iw_driver.WpfSingleInstance.Make("DORMETRO IW Driver", this);
     
      base.OnStartup(e);
    }

    void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        MessageBox.Show(sender.ToString() + "\n" + e.ExceptionObject.ToString());
    }


    void UnhandledDispatcherException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        MessageBox.Show(sender.ToString() + "\n" + e.Exception.ToString());
    }
  }
}
