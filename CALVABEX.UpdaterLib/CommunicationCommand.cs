using System;
using System.Text;
using CALVABEX.UpdaterLib.Communication;
using CALVABEX.UpdaterLib.Exceptions;

namespace CALVABEX.UpdaterLib
{
    /// <summary>
    /// Communication command encapsulates the communication with a device.
    /// It has one call to send bytes and one call to receive one byte
    /// </summary>
    public abstract class CommunicationCommand : Command
    {
        protected const int delay = 5; // delay: time for the device to respond

        //byte array command that is sent to the device
        protected byte[] sendData;
        //communication port
        protected CommunicationPort communicationPort;

        /// <summary>
        /// Constructor for CommunicationCommand. A description about what happens is also needed
        /// </summary>
        /// <param name="communicationPort"> </param>
        /// <param name="description"> </param>
        public CommunicationCommand(CommunicationPort communicationPort, string description) : base(description) // Constructor for CommunicationCommand class
        {
            this.communicationPort = communicationPort; 
        }

        /// <summary>
        /// Sends command to device.
        /// Prints sending mesage only if debug is true
        /// </summary>
        /// <returns>a byte array of length one</returns>
        public override byte[] execute()
        {
            try
            {
                //send bytes to writer
                communicationPort.write(sendData);
            }
            catch (TimeoutException)
            {
                throw new CommandTimeoutException(sendData[0], sendData, Description); //throws TimeoutException if connection to device cannot be established
            }
            catch (Exception ex)
            {
                throw new CommandException("exception while writing to the communication port: " + ex.Message, sendData[0], sendData, Description);
            }
            if (Debug)
            {
                Console.Write("--> ");
                for (int i = 0; i < sendData.Length; i++)
                {
                    Console.Write(String.Format("{0:X2}", sendData[i]) + " ");
                }
                Console.Write("(" + Encoding.ASCII.GetString(sendData) + ")");
                Console.WriteLine();
            }
            return new byte[1];
        }

        /// <summary>
        /// Receives one byte of data.
        /// Prints the received byte only if debug is true
        /// </summary>
        /// <returns>the received byte</returns>
        protected byte receiveOneByte()
        {
            try
            {
                byte returnByte = communicationPort.readOneByte();
                if (Debug)
                    Console.WriteLine("<-- " + String.Format("{0:X2}", returnByte) + "  (" + Encoding.ASCII.GetString(new byte[] { returnByte }) + ")");
                return returnByte;
            }
            catch (TimeoutException)
            {
                throw new CommandTimeoutException(sendData[0], sendData, Description); // throws TimeoutException if connection to device cannot be established
            }
            catch (Exception ex)
            {
                throw new CommandException("Unexpected error occurred when it was reading the communication port: " + ex.Message, sendData[0], sendData, Description);
            }
        }
        /// <summary>
        /// Byte Array of command that is sent to device
        /// </summary>
        public byte[] SendData
        {
            get
            {
                return sendData;
            }
        }

    }
}
