using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace CALVABEX.UsbHandlerLibrary
{
    /// <summary>
    /// This class handles all information related to USB devices used by the CALVABEX updater.
    /// USB information are read from "UsbDevices.xml" in the same directory like the updater executable.
    /// </summary>
    public class UsbInfoHandler
    {
        /// <summary>
        /// An array of declared USB devices inside the UsbDevices.xml file.
        /// </summary>
        private CALVABEXDevice[] devices;

        /// <summary>
        /// Gets an array of device (machine) names for all devices available.
        /// </summary>
        public string[] AvailableDeviceNames
        {
            get
            {
                // Distinct is needed because one machine title can appear in several XML entries,
                // one per VID/PID pair.
                return (from device in devices select device.Title).Distinct().ToArray();
            }
        }

        private UsbInfoHandler()
        {
            // The XML is looked up next to the entry assembly, not this library, so the host
            // executable decides which file is read.
            System.IO.FileInfo fi = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
            string fileName = Path.Combine(fi.DirectoryName, "UsbDevices.xml");
            if (File.Exists(fileName))
            {
                var doc = XDocument.Load(fileName);
                // Every CALVABEXDevice element must contain TITLE, VID and PID; a missing element
                // or non-decimal VID/PID throws here, inside the static initializer.
                devices = (from dev in doc.Descendants("CALVABEXDevice")
                           select new CALVABEXDevice(dev.Element("TITLE").Value, int.Parse(dev.Element("VID").Value), int.Parse(dev.Element("PID").Value))).ToArray();
            }
            else
            {
                // With no XML file the list is empty, so every lookup returns an empty string and
                // no USB device is recognised.
                devices = new CALVABEXDevice[] { };
            }
        }

        /// <summary>
        /// Gets the device name which belongs to the given VID/PID pair.
        /// </summary>
        /// <param name="vid">USB vendor ID.</param>
        /// <param name="pid">USB product ID.</param>
        /// <returns>The device name associated with VID/PID or an empty string if no machine is available with the given parameters.</returns>
        public string getDeviceName(int vid, int pid)
        {
            // When several entries match, the first in file order wins; an empty string, not null,
            // signals no match, and callers test for it.
            return (from device in devices where device.Vid == vid && device.Pid == pid select device.Title).FirstOrDefault() ?? "";
        }

        /// <summary>
        /// Gets a information string for the given machine name. This string can be used to compare to information received by a WMI query.
        /// </summary>
        /// <param name="deviceName">Machine name.</param>
        /// <returns>An information string containing VID and PID associated with this machine.</returns>
        public string getDeviceIdentifyString(string deviceName)
        {
            foreach (var device in devices)
            {
                if (device.Title.Equals(deviceName))
                {
                    // Formats as four uppercase hex digits, e.g. VID 1234 and PID 10 give
                    // "USB\VID_04D2&PID_000A".
                    return @"USB\VID_" + string.Format("{0:X4}",device.Vid) + @"&PID_" + string.Format("{0:X4}", device.Pid);
                }
            }
            // Only the first entry with an exactly matching, case-sensitive title is used; no
            // match gives an empty string.
            return "";
        }
        /// <summary>
        /// Created when the type is first used, so a load failure surfaces as a
        /// TypeInitializationException on getInstance.
        /// </summary>
        private static UsbInfoHandler instance = new UsbInfoHandler();

        /// <summary>
        /// The single and only instance of this UsbInfoHandler class.
        /// </summary>
        /// <returns>A UsbInfoHandler object.</returns>
        public static UsbInfoHandler getInstance()
        {
            return instance;
        }
    }
}
