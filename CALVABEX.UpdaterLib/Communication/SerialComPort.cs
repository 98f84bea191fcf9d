using System.IO.Ports;

namespace CALVABEX.UpdaterLib.Communication
{
    /// <summary>
    /// Class with SerialComPort communication port and all its functions
    /// </summary>
    class SerialComPort : CommunicationPort
    {
        private SerialPort serialPort; //the serial communication port
        
        /// <summary>
        /// Sets the serial port which will be used to communicate with device
        /// </summary>
        /// <param name="portName">the name of the serial port</param>
        /// <param name="deviceName">the name of the device</param>
        public SerialComPort(string portName, string deviceName) : base(deviceName)
        {
            // A SerialPort built from the name alone uses the library defaults: 9600 baud, no
            // parity, 8 data bits, one stop bit and no read timeout. The port stays closed.
            serialPort = new SerialPort(portName);
        }

        /// <summary>
        /// writes bytes to serial port
        /// </summary>
        /// <param name="sendData">data that should be sent</param>
        public override void write(byte[] sendData)
        {
            // SerialPort.Write throws if the port is not open.
            serialPort.Write(sendData, 0, sendData.Length);
        }
        /// <summary>
        /// reads one byte from serial port
        /// </summary>
        /// <returns>byte that was read</returns>
        public override byte readOneByte()
        {
            //buffer for the received byte
            byte[] buffer = new byte[1];
            int count = 0;

            // SerialPort.Read blocks until at least one byte arrives. With a read timeout set, it
            // throws a TimeoutException instead of returning 0.
            count = serialPort.Read(buffer, 0, 1);
            //if the buffer has been filled return the item in the array
            //otherwise the device has not answered
            if (count == 1)
                return buffer[0];
            else
                return 0xFE;
        }

        /// <summary>
        /// opens serial port
        /// if it is already open nothing happens
        /// </summary>
        public override void open()
        {
            // SerialPort.Open throws on a port that is already open, so this check makes repeated
            // calls harmless.
            if (!serialPort.IsOpen)
                serialPort.Open();
        }

        /// <summary>
        /// closes serial port
        /// if it is already closed nothing happens
        /// </summary>
        public override void close()
        {
            // Closing only an open port keeps repeated calls harmless.
            if (serialPort.IsOpen)
                serialPort.Close();
        }

        /// <summary>
        /// the underlying serial port
        /// </summary>
        public SerialPort Port
        {
            get
            {
                // Gives callers access to settings such as baud rate and timeouts, which must be
                // set to suit the device.
                return serialPort;
            }
        }

        /// <summary>
        /// true if serial port is open and false if it isn't
        /// </summary>
        public override bool IsOpen
        {
            get
            {
                return serialPort.IsOpen;
            }
        }
    }
}
