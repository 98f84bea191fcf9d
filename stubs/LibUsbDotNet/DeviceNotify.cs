// Stand-in for LibUsbDotNet (namespace LibUsbDotNet.DeviceNotify): NuGet does not serve LibUsbDotNet.
// The notifier watches the folder of the USB bus stand-in and reports each device file that appears or goes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LibUsbDotNet.Main;

namespace LibUsbDotNet.DeviceNotify
{
    /// <summary>
    /// Raises OnDeviceNotify when a device is attached or removed.
    /// </summary>
    public interface IDeviceNotifier
    {
        event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;
    }

    /// <summary>
    /// Ids of the device that was attached or removed.
    /// </summary>
    public class UsbDeviceNotifyInfo
    {
        internal UsbDeviceNotifyInfo(int idVendor, int idProduct)
        {
            this.IdVendor = idVendor;
            this.IdProduct = idProduct;
        }

        public int IdVendor { get; private set; }

        public int IdProduct { get; private set; }
    }

    public class DeviceNotifyEventArgs : EventArgs
    {
        internal DeviceNotifyEventArgs(UsbDeviceNotifyInfo device)
        {
            this.Device = device;
        }

        public UsbDeviceNotifyInfo Device { get; private set; }
    }

    /// <summary>
    /// Creates the notifier.
    /// </summary>
    public static class DeviceNotifier
    {
        public static IDeviceNotifier OpenDeviceNotifier()
        {
            return new BusWatcher();
        }

        /// <summary>
        /// Compares the bus with its last listing every 100 ms on a background thread.
        /// </summary>
        private class BusWatcher : IDeviceNotifier
        {
            private HashSet<string> attached;

            public event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;

            public BusWatcher()
            {
                this.attached = listIds();
                Thread thread = new Thread(this.watch);
                thread.IsBackground = true;
                thread.Start();
            }

            private static HashSet<string> listIds()
            {
                return new HashSet<string>(UsbBus.listDevices().Select(device => device.Vid.ToString("X4") + "_" + device.Pid.ToString("X4")));
            }

            private void watch()
            {
                while (true)
                {
                    Thread.Sleep(100);
                    HashSet<string> now = listIds();
                    List<string> changed = now.Except(this.attached).Concat(this.attached.Except(now)).ToList();
                    this.attached = now;
                    foreach (string ids in changed)
                    {
                        EventHandler<DeviceNotifyEventArgs> handler = this.OnDeviceNotify;
                        if (handler != null)
                            handler(this, new DeviceNotifyEventArgs(new UsbDeviceNotifyInfo(Convert.ToInt32(ids.Substring(0, 4), 16), Convert.ToInt32(ids.Substring(5, 4), 16))));
                    }
                }
            }
        }
    }
}
