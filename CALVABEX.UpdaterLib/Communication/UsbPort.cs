using System;
using LibUsbDotNet;
using LibUsbDotNet.Main;

namespace CALVABEX.UpdaterLib.Communication
{
    class UsbPort : CommunicationPort
    {
        UsbDeviceFinder finder;
        UsbDevice usbDevice;
        byte[] readBuffer;
        int nextRecByte;
        int receivedBytes;

        /// <summary>
        /// Sets the usb port which will be used to communicate with device
        /// </summary>
        /// <param name="vendorID">Member: data of bytes size 2</param>
        /// <param name="productID">Member: data of bytes size 2</param>
        /// <param name="deviceName">the name of the device</param>
        public UsbPort(int vendorID, int productID, string deviceName) : base(deviceName)
        {
            finder = new UsbDeviceFinder(vendorID, productID);
            usbDevice = UsbDevice.OpenUsbDevice(finder);
        }

        /// <summary>
        /// writes bytes to usb port
        /// </summary>
        /// <param name="sendData">data that should be sent</param>
        public override void write(byte[] sendData)
        {
            UsbEndpointWriter writer = usbDevice.OpenEndpointWriter(WriteEndpointID.Ep01);
            int bytesWritten;
            ErrorCode ec = writer.Write(sendData, 2000, out bytesWritten);
            if (ec != ErrorCode.None)
                throw new Exception(UsbDevice.LastErrorString); //throws exeption if bytes cannot be written
            nextRecByte = 0;
        }

        /// <summary>
        /// reads all bytes from usb port
        /// </summary>
        private void readAllBytes()
        {
            UsbEndpointReader reader = usbDevice.OpenEndpointReader(ReadEndpointID.Ep02); 
            readBuffer = new byte[1024];
            int result;
            ErrorCode ec = reader.Read(readBuffer, 600, out result); // read all bytes available
            if (ec != ErrorCode.None)
                throw new Exception("USB Errorcode: " + ec.ToString()); //other error occured
            if (result == 0)
                throw new Exception("No bytes received"); // number of bytes read is equal to zero
            receivedBytes = result;
        }

        /// <summary>
        /// reads one byte from buffer
        /// reads next buffer if first one ran empty until whole byte array is read
        /// </summary>
        /// <returns>byte that was read</returns>
        public override byte readOneByte()
        {
            if(nextRecByte == 0 || nextRecByte == receivedBytes)
            {
                readAllBytes();
                nextRecByte = 0;
            }

            byte returnValue = readBuffer[nextRecByte];
            nextRecByte++;
            return returnValue;
        }

        /// <summary>
        /// Opens connection to usb port
        /// Does not reopen if already open
        /// </summary>
        public override void open()
        {
            if (usbDevice == null)
                throw new Exception("UsbDevice not found");

            if (!usbDevice.IsOpen)
                usbDevice.Open();

            IUsbDevice wholeUsbDevice = usbDevice as IUsbDevice;
            if (!ReferenceEquals(wholeUsbDevice, null))
            {
                // This is a "whole" USB device. Before it can be used, 
                // the desired configuration and interface must be selected.

                // Select config #1
                wholeUsbDevice.SetConfiguration(1);

                // Claim interface #0.
                wholeUsbDevice.ClaimInterface(0);
            }
        }
        /// <summary>
        /// Closes connection to usb port
        /// </summary>
        public override void close()
        {
            if (usbDevice.IsOpen)
                usbDevice.Close();
        }
        /// <summary>
        /// is the port open?
        /// </summary>
        public override bool IsOpen
        {
            get
            {
                return usbDevice.IsOpen;
            }
        }

    }
}
