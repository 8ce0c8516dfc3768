using System;

namespace com.dormetro.iw_driver {
    /// <summary>
    /// IW2S pen receiver (PID 0x1204): the IW2's reports, but it keeps its calibration itself, so
    /// nothing is written back when its receiver is ready.
    /// </summary>
    public class IW2ST_USB_DEVICE : IS02_USB_DEVICE {
        public IW2ST_USB_DEVICE(int vid, int pid, string devicePath) : base(vid, pid, devicePath) {
        }

        public override string device_short_name() { return "IW2S"; }
    }
}
