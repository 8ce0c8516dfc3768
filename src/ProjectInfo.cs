using System;

namespace com.dormetro.iw_driver
{
    public class ProjectInfo
    {
        /// <summary>
        /// The program's file name without ".exe"; it names the registry keys, the data folders,
        /// the process look-up and the Run entry.
        /// </summary>
        public const String prjName = "com.dormetro.iw_driver";
    }

    /// <summary>
    /// The userInfo of DeviceConnect and DeviceDisconnect, read back with (int)obj.
    /// </summary>
    public enum ConnectStatus { NO_ERROR, FIRST_TIME_FAILED, RECONNECT_FAILED }

    public class IW2_Status
    {
        public enum connection_status { Connected, Disconnected }
    }

    public class IPC_Client
    {
    }
}
