using System.Linq;

namespace CALVABEX.UpdaterLib.Communication
{
    /// <summary>
    /// Communication port encapsulates the communication with a device
    /// It has functions to send an receive bytes
    /// </summary>
    public abstract class CommunicationPort
    {
        /// <summary>
        /// Set once by the constructor. Only read through DeviceName.
        /// </summary>
        private string deviceName;

        /// <summary>
        /// Constructor for CommunicationPort
        /// </summary>
        /// <param name="deviceName">the name of the device which will communicate</param>
        public CommunicationPort(string deviceName)
        {
            this.deviceName = deviceName;
        }

        /// <summary>
        /// Creates serial communication port
        /// </summary>
        /// <param name="portName">name of port</param>
        /// <param name="deviceName">name of device</param>
        /// <returns>the communication port</returns>
        static public CommunicationPort getSerialComPort(string portName, string deviceName)
        {
            // The port is created but not opened, so open must be called before write or
            // readOneByte.
            return new SerialComPort(portName, deviceName);
        }
        /// <summary>
        /// Creates USB communication port
        /// </summary>
        /// <param name="vendorID"> Member: data of bytes size 2</param>
        /// <param name="productID">Member: data of bytes size 2</param>
        /// <param name="deviceName">name of device</param>
        /// <returns></returns>
        static public CommunicationPort getUsbPort(int vendorID, int productID, string deviceName)
        {
            // vendorID and productID are passed to UsbPort unchanged.
            return new UsbPort(vendorID, productID, deviceName);
        }

        /// <summary>
        /// write bytes to communication port
        /// </summary>
        /// <param name="sendData">byte array of command</param>
        public abstract void write(byte[] sendData);

        /// <summary>
        /// read response from device
        /// </summary>
        /// <returns>one byte received</returns>
        public abstract byte readOneByte();

        /// <summary>
        /// Opens communication channel between host and device
        /// </summary>
        public abstract void open();

        /// <summary>
        /// Closes communication channel between host and device
        /// </summary>
        public abstract void close();

        /// <summary>
        /// If connection is open or close
        /// </summary>
        public abstract bool IsOpen
        {
            // Lets callers check the port before calling open or close.
            get;
        }

        /// <summary>
        /// Name of device
        /// </summary>
        public string DeviceName
        {
            get
            {
                return deviceName;
            }
        }
    }
}
