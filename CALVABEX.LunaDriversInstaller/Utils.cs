using System;
using System.Runtime.InteropServices;

namespace CALVABEX.Driver
{
    /// <summary>
    /// Windows SetupAPI calls used to install the CALVABEX drivers.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Installs the driver of the INF for every device that matches the hardware ID.
        /// </summary>
        [DllImport("newdev.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool UpdateDriverForPlugAndPlayDevices(IntPtr hwndParent, string HardwareId, string FullInfPath, uint InstallFlags, out bool bRebootRequired);

        /// <summary>
        /// Copies the INF into the driver store of the system.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool SetupCopyOEMInf(string SourceInfFileName, string OEMSourceMediaLocation, uint OEMSourceMediaType, uint CopyStyle, ref string DestinationInfFileName, int DestinationInfFileNameSize, ref uint RequiredSize, ref string DestinationInfFileNameComponent);
    }
}
