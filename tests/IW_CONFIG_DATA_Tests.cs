/*
 * Checks how IW_CONFIG_DATA saves and reads calibration bytes for each device path. The last save
 * for a path wins and an unknown path gives null. A common folder that cannot be created does not
 * stop the per-user save. The custom_cali_data_path registry value decides where DRIVER_CONFIG.xml
 * is written. Each test first points the store at a new empty folder through TestStore.
 */
using System;
using System.IO;
using System.Reflection;
using UsbLibrary;
using Xunit;

namespace com.dormetro.iw_driver.Tests
{
    public class IW_CONFIG_DATA_Tests
    {
        static UsbHidPort Port(string devicePath)
        {
            // The IDs are the same for every port, so records differ only by path.
            return new UsbHidPort { DevicePath = devicePath, VendorId = 0x1778, ProductId = 0x1202 };
        }

        [Fact]
        public void Each_device_reads_back_its_last_saved_calibration_and_an_unknown_path_none()
        {
            TestStore.UseNewFolder();
            string first = "config-first-" + Guid.NewGuid(), second = "config-second-" + Guid.NewGuid();

            IW_CONFIG_DATA.add_and_save_config(Port(first), new byte[] { 0x0A, 0xFF });
            IW_CONFIG_DATA.add_and_save_config(Port(second), new byte[] { 1, 2, 3 });
            // This second save for first replaces its two bytes with four.
            IW_CONFIG_DATA.add_and_save_config(Port(first), new byte[] { 0x10, 0x20, 0x30, 0x40 });

            Assert.Equal(new byte[] { 0x10, 0x20, 0x30, 0x40 }, IW_CONFIG_DATA.get_cali_data_byte(first));
            Assert.Equal(new byte[] { 1, 2, 3 }, IW_CONFIG_DATA.get_cali_data_byte(second));
            Assert.Null(IW_CONFIG_DATA.get_cali_data_byte("config-unknown-" + Guid.NewGuid()));
        }

        [Fact]
        public void A_common_folder_that_cannot_be_made_still_leaves_the_per_user_save()
        {
            TestStore.UseNewFolder();
            string devicePath = "config-no-common-" + Guid.NewGuid();
            // The private static field is read by reflection, so it can be swapped here and
            // restored afterwards for the other tests.
            FieldInfo common = typeof(IW_CONFIG_DATA).GetField("common_cali_data_path", BindingFlags.NonPublic | BindingFlags.Static);
            object commonPath = common.GetValue(null);
            // A file where the common folder's parent should be stands for a folder without rights.
            string blocker = Path.GetTempFileName();
            // A folder cannot be created under a file, so saving to the common location fails.
            common.SetValue(null, blocker + "\\DRIVER_CONFIG");
            try
            {
                // The save must not throw even though the common folder cannot be made.
                IW_CONFIG_DATA.add_and_save_config(Port(devicePath), new byte[] { 5, 6 });
            }
            finally
            {
                common.SetValue(null, commonPath);
                File.Delete(blocker);
            }

            // The common path has been restored by now, so these bytes come from the per-user
            // save.
            Assert.Equal(new byte[] { 5, 6 }, IW_CONFIG_DATA.get_cali_data_byte(devicePath));
        }

        [Fact]
        public void The_registry_value_custom_cali_data_path_moves_the_store()
        {
            string folder = TestStore.UseNewFolder();
            string devicePath = "config-moved-" + Guid.NewGuid();

            IW_CONFIG_DATA.add_and_save_config(Port(devicePath), new byte[] { 7 });

            // The file lands in the folder named by the registry value, not in the default
            // location.
            Assert.True(File.Exists(folder + "\\DRIVER_CONFIG.xml"));
            Assert.Contains(devicePath, File.ReadAllText(folder + "\\DRIVER_CONFIG.xml"));
        }
    }
}
