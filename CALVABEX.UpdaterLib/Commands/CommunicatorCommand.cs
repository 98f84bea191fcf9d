/*
 * Runs as one step in a command list and changes the state of a communication port instead of
 * exchanging data with the device. execute always closes the port first. For a SerialComPort it
 * then applies any nonzero baud rate and read timeout, and it reopens the port only when open is
 * true. A setting the port refuses, or an open that fails, is raised as a CommandException with
 * code 0xff. The step returns an empty array.
 */
using System;
using System.IO.Ports;
using CALVABEX.UpdaterLib.Exceptions;
using CALVABEX.UpdaterLib.Communication;

namespace CALVABEX.UpdaterLib.Commands
{
    class CommunicatorCommand : Command
    {
        private int baudrate;
        private bool open;
        private int timeout;
        private CommunicationPort communicationPort;

        /// <summary>
        /// With this constructor baudrate and timeout are 0, so execute leaves both unchanged. With
        /// open false, the command only closes the port.
        /// </summary>
        public CommunicatorCommand(bool open, CommunicationPort communicationPort, string description)
            : base(description)
        {
            this.open = open;
            this.communicationPort = communicationPort;
            this.baudrate = 0;
            this.timeout = 0;
        }

        public CommunicatorCommand(int baudrate,bool open, CommunicationPort communicationPort, string description)
            : base(description)
        {
            this.open = open;
            this.communicationPort = communicationPort;
            this.baudrate = baudrate;
            this.timeout = 0;
        }

        public CommunicatorCommand(int baudrate, bool open, int timeout, CommunicationPort communicationPort, string description)
            : base(description)
        {
            this.open = open;
            this.baudrate = baudrate;
            this.timeout = timeout;
            this.communicationPort = communicationPort;
        }

        public override byte[] execute()
        {
            // Closing comes first in every case. A command with open false therefore ends with a
            // closed port, and one with open true reopens with the new settings applied.
            if (this.communicationPort.IsOpen)
                this.communicationPort.close();

            // Only a SerialComPort receives the baud rate and timeout. Any other kind of port is
            // just closed and possibly reopened, so those values have no effect on it.
            if (this.communicationPort is SerialComPort)
            {
                SerialPort port = ((SerialComPort)this.communicationPort).Port;
                if (this.baudrate != 0)
                {
                    // SerialPort rejects a baud rate of zero or less with
                    // ArgumentOutOfRangeException. Zero never gets here, so only negative values
                    // take this path.
                    try { port.BaudRate = this.baudrate; }
                    catch (ArgumentOutOfRangeException)
                    {
                        string commandMessage = "can not set the baudrate of " + port.PortName + " to " + this.baudrate.ToString();
                        throw new CommandException(commandMessage, 0xff, new byte[] { 0xff }, this.Description);
                    }
                }
                if (this.timeout != 0)
                {
                    // ReadTimeout accepts -1 (infinite) and any positive value. Other negative
                    // values throw and are reported here.
                    try { port.ReadTimeout = this.timeout; }
                    catch (ArgumentOutOfRangeException)
                    {
                        string commandMessage = "can not set the readtimeout of " + port.PortName + " to " + this.timeout.ToString();
                        throw new CommandException(commandMessage, 0xff, new byte[] { 0xff }, this.Description);
                    }
                }
            }
            if (this.open)
            {
                // Only InvalidOperationException from open() is turned into a CommandException.
                // Any other exception reaches the caller unchanged.
                try { this.communicationPort.open(); }
                catch (System.InvalidOperationException)
                {
                    string commandMessage = "can not open communicationPort. is it open?";
                    throw new CommandException(commandMessage, 0xff, new byte[] { 0xff }, this.Description);
                }
            }
            // An empty array tells the caller that this step produced no reply data.
            return new byte[] { };
        }
    }
}
