namespace com.dormetro.iw_driver.Properties
{
    /// <summary>
    /// The tray icon, a plain embedded resource (a .resx file reference would need
    /// System.Resources.Extensions with this SDK).
    /// </summary>
    internal class Resources
    {
        internal static System.Drawing.Icon iwdriver_control_2x
        {
            get
            {
                return new System.Drawing.Icon(typeof(Resources).Assembly.GetManifestResourceStream("com.dormetro.iw_driver.Resources.iwdriver_control_2x.ico"));
            }
        }
    }
}
