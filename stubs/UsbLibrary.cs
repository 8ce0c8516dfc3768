// Stand-in for the UsbLibrary HID library and the device behind it: an in-memory HID bus.
// A test plays the device: HIDDevice.Plug puts a device on the bus, SendInputReport raises the
// data event of the port opened on it, OutputReports holds what the program sent, Unplug takes
// it off again. It is not the real library and drives no hardware.
using System;
using System.Collections.Generic;

namespace UsbLibrary
{
    public class DataReceivedEventArgs : EventArgs
    {
        public readonly byte[] data;

        public DataReceivedEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs args);

    /// <summary>
    /// A device plugged on the bus at a device path.
    /// </summary>
    public class HIDDevice
    {
        private static readonly Dictionary<string, HIDDevice> bus = new Dictionary<string, HIDDevice>();

        public string DevicePath { get; private set; }
        public int VendorId { get; private set; }
        public int ProductId { get; private set; }

        /// <summary>
        /// The output reports that the program sent to this device, in order.
        /// </summary>
        public readonly List<byte[]> OutputReports = new List<byte[]>();

        internal UsbHidPort port;

        public static HIDDevice Plug(string devicePath, int vid, int pid)
        {
            HIDDevice device = new HIDDevice { DevicePath = devicePath, VendorId = vid, ProductId = pid };
            lock (bus)
            {
                bus[devicePath] = device;
            }
            return device;
        }

        public static void Unplug(string devicePath)
        {
            HIDDevice device;
            lock (bus)
            {
                if (!bus.TryGetValue(devicePath, out device))
                    return;
                bus.Remove(devicePath);
            }
            if (device.port != null)
                device.port.DeviceRemoved();
        }

        /// <summary>
        /// The device sends an input report; the port opened on it raises OnDataReceived.
        /// </summary>
        public void SendInputReport(byte[] report)
        {
            if (port != null)
                port.ReportReceived(report);
        }

        public static List<string> FindDeviceVidPid_DevicePath(int vid, int pid)
        {
            List<string> paths = new List<string>();
            lock (bus)
            {
                foreach (HIDDevice device in bus.Values)
                {
                    if (device.VendorId == vid && device.ProductId == pid)
                        paths.Add(device.DevicePath);
                }
            }
            return paths;
        }

        public static bool FindDevicePathInHID(string devicePath)
        {
            lock (bus)
            {
                return bus.ContainsKey(devicePath);
            }
        }

        internal static HIDDevice Find(string devicePath)
        {
            HIDDevice device;
            lock (bus)
            {
                bus.TryGetValue(devicePath, out device);
            }
            return device;
        }
    }

    /// <summary>
    /// A port on one device path.
    /// </summary>
    public class UsbHidPort
    {
        private HIDDevice device;

        public string DevicePath { get; set; }
        public int VendorId { get; set; }
        public int ProductId { get; set; }

        public event EventHandler OnDeviceArrived;
        public event EventHandler OnDeviceRemoved;
        public event EventHandler OnSpecifiedDeviceArrived;
        public event EventHandler OnSpecifiedDeviceRemoved;
        public event DataReceivedEventHandler OnDataReceived;

        /// <summary>
        /// Opens the port on DevicePath; false when no device is plugged there.
        /// </summary>
        public bool Open()
        {
            device = HIDDevice.Find(DevicePath);
            if (device == null)
                return false;
            device.port = this;
            if (OnDeviceArrived != null)
                OnDeviceArrived(this, EventArgs.Empty);
            if (OnSpecifiedDeviceArrived != null)
                OnSpecifiedDeviceArrived(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Hands an output report to the device; false when the port is not open on a plugged device.
        /// </summary>
        public bool SendData(byte[] report)
        {
            HIDDevice target = device;
            if (target == null || !HIDDevice.FindDevicePathInHID(target.DevicePath))
                return false;
            lock (target.OutputReports)
            {
                target.OutputReports.Add((byte[])report.Clone());
            }
            return true;
        }

        public void Close()
        {
            if (device != null && device.port == this)
                device.port = null;
            device = null;
        }

        internal void ReportReceived(byte[] report)
        {
            if (OnDataReceived != null)
                OnDataReceived(this, new DataReceivedEventArgs(report));
        }

        internal void DeviceRemoved()
        {
            device = null;
            if (OnSpecifiedDeviceRemoved != null)
                OnSpecifiedDeviceRemoved(this, EventArgs.Empty);
            if (OnDeviceRemoved != null)
                OnDeviceRemoved(this, EventArgs.Empty);
        }
    }
}
