/*
 * xUnit tests for the driver-installation calls, the supported-device list and the connection
 * events. Machines are named by StandIn argument strings in the command-line form of the
 * SewingComputer program, and what the assertions expect differs between inside a using block and
 * after it.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using CALVABEX.Driver;
using CALVABEX.LunaDriversInstaller;
using CALVABEX.UpdaterLib.Communication;
using CALVABEX.UsbHandlerLibrary;
using Xunit;

namespace CALVABEX.Tests
{
    /// <summary>
    /// Driver installation, supported and connected devices.
    /// </summary>
    public class DeviceTests
    {
        [Fact]
        public void driverInstallsOnlyForAttachedMachine()
        {
            string deviceIdentifier = UsbInfoHandler.getInstance().getDeviceIdentifyString("5Series");
            string driverPath = Path.Combine(Path.Combine(StandIn.Folder, "drivers\\5Series_Boot_Mode\\"), "CALVABEX_5_Series.inf");
            bool rebootRequired;
            using (new StandIn("boot 4C01 1024 4096 usb 045B 0025"))
                Assert.True(Utils.UpdateDriverForPlugAndPlayDevices(new IntPtr(0), deviceIdentifier, driverPath, 1, out rebootRequired));
            // After the using block, the same call must fail and leave exactly this Win32 error
            // code.
            Assert.False(Utils.UpdateDriverForPlugAndPlayDevices(new IntPtr(0), deviceIdentifier, driverPath, 1, out rebootRequired));
            Assert.Equal(unchecked((int)0xE000020B), Marshal.GetLastWin32Error());
        }

        [Fact]
        public void installCopiesBothDriversIntoTheStore()
        {
            new DriverInstaller().Install(new Hashtable());
            // Matches on content rather than file name, because Windows gives each INF copied into
            // the store a new name.
            string[] store = Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("WINDIR"), "INF")).Select(File.ReadAllText).ToArray();
            Assert.Contains(File.ReadAllText(Path.Combine(StandIn.Folder, "drivers/5Series_Boot_Mode/CALVABEX_5_Series.inf")), store);
            Assert.Contains(File.ReadAllText(Path.Combine(StandIn.Folder, "drivers/5Series_CDC/CDC_CALVABEX_B5xx.inf")), store);
        }

        [Fact]
        public void supportedDevicesComeFromTheXml()
        {
            UsbInfoHandler handler = UsbInfoHandler.getInstance();
            Assert.Equal(new[] { "5Series" }, handler.AvailableDeviceNames);
            // 1115 and 37 are 0x045B and 0x0025 in decimal, the same IDs that appear in the
            // identify string.
            Assert.Equal("5Series", handler.getDeviceName(1115, 37));
            Assert.Equal(@"USB\VID_045B&PID_0025", handler.getDeviceIdentifyString("5Series"));
            // Unknown IDs and unknown names both give an empty string, not null.
            Assert.Equal("", handler.getDeviceName(1115, 38));
            Assert.Equal("", handler.getDeviceIdentifyString("Aurora"));
        }

        [Fact]
        public void connectedDevicesRaiseTheirEvents()
        {
            UsbDeviceConnectedNotifyer notifyer = UsbDeviceConnectedNotifyer.getInstance();
            CommunicationPort one = null;
            CommunicationPort[] several = null;
            // Each successful WaitOne on an AutoResetEvent consumes the signal, so every later
            // assertion sees only the events raised since the previous wait.
            AutoResetEvent raised = new AutoResetEvent(false);
            // the handlers stay: the notifier raises its events on every later change of the bus
            notifyer.CALVABEXDeviceConnected += port => { one = port; raised.Set(); };
            using (new StandIn(@"bsr 05.10 1.02 3.04 5.06 serial '\Device\USBSER000'"))
            {
                notifyer.forceCheck();
                Assert.True(raised.WaitOne(0));
                Assert.Equal("5SeriesBSR", one.DeviceName);
                // a second machine while the several-devices event has no subscriber
                using (new StandIn(@"boot 1i51 128 1024 serial '\Device\VCP0'"))
                {
                    notifyer.forceCheck();
                    // With two machines, the single-device event must not fire, and the
                    // several-devices event has no subscriber yet.
                    Assert.False(raised.WaitOne(0));
                    notifyer.SeveralCALVABEXDevicesConnected += ports => { several = ports; raised.Set(); };
                    notifyer.forceCheck();
                    Assert.True(raised.WaitOne(0));
                    Assert.Equal(new[] { "Aurora", "5SeriesBSR" }, several.Select(port => port.DeviceName));
                }
                using (new StandIn("boot 4C01 1024 4096 usb 045B 0025"))
                {
                    // There is no forceCheck here, so the notifier must report the USB machine on
                    // its own within 5 seconds. The list must also no longer hold Aurora, whose
                    // block has ended.
                    Assert.True(raised.WaitOne(5000));
                    Assert.Equal(new[] { "5Series", "5SeriesBSR" }, several.Select(port => port.DeviceName));
                }
            }
        }
    }
}
