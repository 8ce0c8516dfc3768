using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The program's classes share static state: the notification center, the config store.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.dormetro.iw_driver.Tests
{
    static class TestStore
    {
        /// <summary>
        /// Points IW_CONFIG_DATA at a new empty folder through the registry value that it reads.
        /// </summary>
        public static string UseNewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "iw_driver_tests_" + Guid.NewGuid().ToString("N"));
            Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\DORMETRO\" + ProjectInfo.prjName, "custom_cali_data_path", folder);
            return folder;
        }
    }
}
