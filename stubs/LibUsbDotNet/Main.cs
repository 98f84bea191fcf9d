// Stand-in for LibUsbDotNet (namespace LibUsbDotNet.Main): NuGet does not serve LibUsbDotNet.
// Devices live on the USB bus stand-in: the folder named by USB_STANDIN_BUS (default: usb-standin-bus
// in the temp folder) holds one file per attached device, named VVVV_PPPP and holding 127.0.0.1:PORT.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace LibUsbDotNet.Main
{
    /// <summary>
    /// Result of a transfer.
    /// </summary>
    public enum ErrorCode
    {
        None = 0,
        IoTimedOut = -1,
        IoFailed = -2
    }

    /// <summary>
    /// Endpoint used for writing.
    /// </summary>
    public enum WriteEndpointID : byte
    {
        Ep01 = 0x01
    }

    /// <summary>
    /// Endpoint used for reading.
    /// </summary>
    public enum ReadEndpointID : byte
    {
        Ep02 = 0x82
    }

    /// <summary>
    /// Selects the device with the given vendor and product ID.
    /// </summary>
    public class UsbDeviceFinder
    {
        public UsbDeviceFinder(int vid, int pid)
        {
            this.Vid = vid;
            this.Pid = pid;
        }

        public int Vid { get; private set; }

        public int Pid { get; private set; }
    }

    /// <summary>
    /// An attached device as the bus lists it.
    /// </summary>
    public class UsbRegistry
    {
        internal UsbRegistry(int vid, int pid, string endpoint)
        {
            this.Vid = vid;
            this.Pid = pid;
            this.Endpoint = endpoint;
        }

        public int Vid { get; private set; }

        public int Pid { get; private set; }

        /// <summary>
        /// Loopback address where the device answers.
        /// </summary>
        internal string Endpoint { get; private set; }
    }

    /// <summary>
    /// List of attached devices.
    /// </summary>
    public class UsbRegDeviceList : List<UsbRegistry>
    {
    }

    /// <summary>
    /// Reads the bus folder.
    /// </summary>
    internal static class UsbBus
    {
        internal static string Folder
        {
            get
            {
                return Environment.GetEnvironmentVariable("USB_STANDIN_BUS") ?? Path.Combine(Path.GetTempPath(), "usb-standin-bus");
            }
        }

        internal static UsbRegDeviceList listDevices()
        {
            UsbRegDeviceList devices = new UsbRegDeviceList();
            if (!Directory.Exists(Folder))
                return devices;
            foreach (string file in Directory.GetFiles(Folder, "????_????"))
            {
                string[] ids = Path.GetFileName(file).Split('_');
                int vid, pid;
                if (!int.TryParse(ids[0], NumberStyles.HexNumber, null, out vid) || !int.TryParse(ids[1], NumberStyles.HexNumber, null, out pid))
                    continue;
                try
                {
                    devices.Add(new UsbRegistry(vid, pid, File.ReadAllText(file).Trim()));
                }
                catch (IOException)
                {
                    // the device was removed while the bus was read
                }
            }
            return devices;
        }
    }
}
