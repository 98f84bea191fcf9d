using System;
using System.Collections.Generic;
using System.Linq;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using LibUsbDotNet.DeviceNotify;
using CALVABEX.UpdaterLib.Communication;
using Microsoft.Win32;
using System.Threading;

namespace CALVABEX.UsbHandlerLibrary
{
    /// <summary>
    /// This class handles all supported CALVABEX devices which are connected via USB.
    /// </summary>
    /// <remarks>
    /// The list of supported devices is read from file "UsbDevices.xml" in the same directory where the updater is located.
    /// </remarks>
    public class UsbDeviceConnectedNotifyer
    {
        /// <summary>
        /// Occurs when a CALVABEX device is connected.
        /// </summary>
        public event CALVABEXDeviceConnectedEventHandler CALVABEXDeviceConnected;

        /// <summary>
        /// Occurs when more than 1 CALVABEX device is connected.
        /// </summary>
        public event CALVABEXSeveralDevicesConnectedEventHandler SeveralCALVABEXDevicesConnected;

        /// <summary>
        /// Creates a new UsbDeviceConnectedNotifyer object and adds a EventHandler.
        /// </summary>
        private UsbDeviceConnectedNotifyer()
        {
            // The notifier field is initialised before this constructor body runs, so it is
            // already open when the handler is attached.
            usbDeviceNotifier.OnDeviceNotify += new EventHandler<DeviceNotifyEventArgs>(UsbDeviceNotify);
        }

        private void UsbDeviceNotify(object sender, DeviceNotifyEventArgs e)
        {
            if (e.Device != null)
            {
                string deviceName = UsbInfoHandler.getInstance().getDeviceName(e.Device.IdVendor, e.Device.IdProduct);
                // Only arrivals or removals of devices listed in the XML trigger a rescan; other
                // USB traffic is ignored.
                if(!deviceName.Equals(""))
                {
                    // A full rescan runs rather than reporting just e.Device, so the events always
                    // reflect every connected machine.
                    forceCheck();
                }
            }
        }

        /// <summary>
        /// Gets an array of device names for all devices supported by the CALVABEX updater.
        /// </summary>
        public string[] AvailableDeviceNames
        {
            get
            {
                return UsbInfoHandler.getInstance().AvailableDeviceNames;
            }
        }

        private IDeviceNotifier usbDeviceNotifier = DeviceNotifier.OpenDeviceNotifier();
        private CommunicationPort[] checkLibUsbDevices()
        {
            // Only devices reachable through LibUsb are listed; a supported machine bound to
            // another driver is not found here.
            UsbRegDeviceList deviceList = UsbDevice.AllLibUsbDevices;
            List<CommunicationPort> ports = new List<CommunicationPort>();
            foreach (UsbRegistry registry in deviceList)
            {
                string deviceName = UsbInfoHandler.getInstance().getDeviceName(registry.Vid, registry.Pid);
                if (!deviceName.Equals(""))
                {
                    ports.Add(CommunicationPort.getUsbPort(registry.Vid, registry.Pid, deviceName));
                }
            }
            return ports.ToArray();
        }

        private CommunicationPort[] checkIfAuroraIsConnected()
        {
            // The short pause gives the system time to update the SERIALCOMM registry entries
            // after a notification before they are read.
            System.Threading.Thread.Sleep(50);
            RegistryKey readEntry = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
            if (readEntry != null)
            {
                string[] valueNames = readEntry.GetValueNames();
                // Each value name is a device path and its value is the COM port name; every
                // virtual COM port of this kind is reported as "Aurora".
                CommunicationPort[] ports = (from item in valueNames where item.StartsWith(@"\Device\VCP") select CommunicationPort.getSerialComPort((string)readEntry.GetValue(item), "Aurora")).ToArray();
                readEntry.Close();
                return ports;
            }
            return new CommunicationPort[] { };
        }

        private CommunicationPort[] checkIfLunaBSRIsConnected()
        {
            System.Threading.Thread.Sleep(50);
            RegistryKey readEntry = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
            if (readEntry != null)
            {
                string[] valueNames = readEntry.GetValueNames();
                // Every USBSER serial port is reported as "5SeriesBSR", whatever device actually
                // created it.
                CommunicationPort[] ports = (from item in valueNames where item.StartsWith(@"\Device\USBSER") select CommunicationPort.getSerialComPort((string)readEntry.GetValue(item), "5SeriesBSR")).ToArray();
                readEntry.Close();
                return ports;
            }
            return new CommunicationPort[] { };
        }
        /// <summary>
        /// Creating the instance opens the device notifier, so notifications begin as soon as this
        /// type is first touched.
        /// </summary>
        private static UsbDeviceConnectedNotifyer instance = new UsbDeviceConnectedNotifyer();
        
        /// <summary>
        /// The single and only instance of this UsbDeviceConnectedNotifyer class.
        /// </summary>
        /// <returns>An UsbDeviceConnectedNotifyer object.</returns>
        public static UsbDeviceConnectedNotifyer getInstance()
        {
            return instance;
        }
        /// <summary>
        /// Forces the check if a CALVABEX device ist connected and raises event.
        /// </summary>
        public void forceCheck()
        {
            var devices = ConnectedDevices;
            // Exactly one event is raised per check: several ports raise the several-devices
            // event, one port the single event, none raises nothing.
            if (devices.Length > 1)
            {
                // An event without a subscriber is not raised.
                if (SeveralCALVABEXDevicesConnected != null)
                    SeveralCALVABEXDevicesConnected(devices);
            }
            else if (devices.Length == 1)
            {
                if (CALVABEXDeviceConnected != null)
                    CALVABEXDeviceConnected(devices[0]);
            }
        }

        
        /// <summary>
        /// Gets an array containing all available CALVABEX devices.
        /// </summary>
        public CommunicationPort[] ConnectedDevices
        {
            get
            {
                List<CommunicationPort> ports = new List<CommunicationPort>();
                // Order is LibUsb devices first, then Aurora serial ports, then 5SeriesBSR serial
                // ports; with one port, devices[0] comes from whichever source found it.
                ports.AddRange(checkLibUsbDevices());
                ports.AddRange(checkIfAuroraIsConnected());
                ports.AddRange(checkIfLunaBSRIsConnected());
                return ports.ToArray();
            }
        }
    }
    /// <summary>
    /// This delegate is called in the event a CALVABEX device is connected.
    /// </summary>
    /// <param name="port">CommunicationPort which givez access to the received CALVABEX device.</param>
    public delegate void CALVABEXDeviceConnectedEventHandler(CommunicationPort port);

    /// <summary>
    /// This delegate is called if more than 1 CALVABEX device is connected.
    /// </summary>
    /// <param name="ports">Array of CommunicationPorts which gives access to the received CALVABEX devices.</param>
    public delegate void CALVABEXSeveralDevicesConnectedEventHandler(CommunicationPort[] ports);
}
