// Stand-in for LibUsbDotNet (namespace LibUsbDotNet): NuGet does not serve LibUsbDotNet.
// A device is reached over the loopback TCP connection that its file on the USB bus stand-in names.
using System;
using System.IO;
using System.Net.Sockets;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    /// <summary>
    /// A whole USB device, whose configuration and interface are selected before use.
    /// </summary>
    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);

        bool ClaimInterface(int interfaceID);
    }

    /// <summary>
    /// A device attached on the USB bus stand-in.
    /// </summary>
    public class UsbDevice : IUsbDevice
    {
        private UsbRegistry registry;
        private TcpClient client;

        private UsbDevice(UsbRegistry registry)
        {
            this.registry = registry;
        }

        /// <summary>
        /// Gets the device the finder names, or null when it is not attached.
        /// </summary>
        public static UsbDevice OpenUsbDevice(UsbDeviceFinder finder)
        {
            foreach (UsbRegistry registry in UsbBus.listDevices())
            {
                if (registry.Vid == finder.Vid && registry.Pid == finder.Pid)
                    return new UsbDevice(registry);
            }
            LastErrorString = "device not found";
            return null;
        }

        /// <summary>
        /// Every device attached on the bus.
        /// </summary>
        public static UsbRegDeviceList AllLibUsbDevices
        {
            get { return UsbBus.listDevices(); }
        }

        /// <summary>
        /// Text of the last error.
        /// </summary>
        public static string LastErrorString { get; private set; }

        public bool IsOpen
        {
            get { return this.client != null && this.client.Connected; }
        }

        /// <summary>
        /// Connects to the device.
        /// </summary>
        public bool Open()
        {
            string[] endpoint = this.registry.Endpoint.Split(':');
            try
            {
                this.client = new TcpClient(endpoint[0], int.Parse(endpoint[1]));
                this.client.NoDelay = true;
                return true;
            }
            catch (SocketException ex)
            {
                LastErrorString = ex.Message;
                this.client = null;
                return false;
            }
        }

        public bool Close()
        {
            if (this.client != null)
                this.client.Close();
            this.client = null;
            return true;
        }

        public bool SetConfiguration(byte config)
        {
            return this.IsOpen;
        }

        public bool ClaimInterface(int interfaceID)
        {
            return this.IsOpen;
        }

        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID endpointID)
        {
            return new UsbEndpointWriter(this);
        }

        public UsbEndpointReader OpenEndpointReader(ReadEndpointID endpointID)
        {
            return new UsbEndpointReader(this);
        }

        internal ErrorCode transfer(bool write, byte[] buffer, int timeout, out int transferLength)
        {
            transferLength = 0;
            if (!this.IsOpen)
            {
                LastErrorString = "device is not open";
                return ErrorCode.IoFailed;
            }
            try
            {
                Socket socket = this.client.Client;
                if (write)
                {
                    socket.SendTimeout = timeout;
                    transferLength = socket.Send(buffer);
                    return ErrorCode.None;
                }
                // wait for the first byte, then take what has arrived
                if (!socket.Poll(timeout * 1000, SelectMode.SelectRead))
                {
                    LastErrorString = "transfer timed out";
                    return ErrorCode.IoTimedOut;
                }
                transferLength = socket.Receive(buffer);
                if (transferLength == 0)
                {
                    LastErrorString = "device closed the connection";
                    return ErrorCode.IoFailed;
                }
                return ErrorCode.None;
            }
            catch (SocketException ex)
            {
                LastErrorString = ex.Message;
                return ex.SocketErrorCode == SocketError.TimedOut ? ErrorCode.IoTimedOut : ErrorCode.IoFailed;
            }
        }
    }

    /// <summary>
    /// Bulk OUT endpoint of a device.
    /// </summary>
    public class UsbEndpointWriter
    {
        private UsbDevice device;

        internal UsbEndpointWriter(UsbDevice device)
        {
            this.device = device;
        }

        public ErrorCode Write(byte[] buffer, int timeout, out int transferLength)
        {
            return this.device.transfer(true, buffer, timeout, out transferLength);
        }
    }

    /// <summary>
    /// Bulk IN endpoint of a device.
    /// </summary>
    public class UsbEndpointReader
    {
        private UsbDevice device;

        internal UsbEndpointReader(UsbDevice device)
        {
            this.device = device;
        }

        public ErrorCode Read(byte[] buffer, int timeout, out int transferLength)
        {
            return this.device.transfer(false, buffer, timeout, out transferLength);
        }
    }
}
