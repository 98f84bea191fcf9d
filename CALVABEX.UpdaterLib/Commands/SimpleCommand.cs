using CALVABEX.UpdaterLib.Exceptions;
using CALVABEX.UpdaterLib.Communication;

namespace CALVABEX.UpdaterLib.Commands
{
    /// <summary>
    /// simple command is a command with only on byte command and less than 3 bytes for response
    /// </summary>
    class SimpleCommand : CommunicationCommand
    {
        private byte expectedResponse;
        private byte errorResponse;
        private int waitInMs;

        /// <summary>
        /// Constructor for SimpleCommand
        /// </summary>
        /// <param name="command">The byte that will be sent to device</param>
        /// <param name="expectedResponse">Expected response of device</param>
        /// <param name="errorResponse">The response of device if is a problem </param>
        /// <param name="communicationPort">the communication port</param>
        /// <param name="description">description about sending the command</param>
        public SimpleCommand(byte command, byte expectedResponse, byte errorResponse, CommunicationPort communicationPort, string description) : base(communicationPort, description)
        {
            // A single byte with no length or checksum.
            this.sendData = new byte[] { command };
            this.expectedResponse = expectedResponse;
            this.errorResponse = errorResponse;
            this.waitInMs = 0;
        }

        /// <summary>
        /// Constructor for SimpleCommand with Wait
        /// </summary>
        /// <param name="command">The byte that will be sent to device</param>
        /// <param name="expectedResponse">Expected response of device</param>
        /// <param name="errorResponse">The response of device if is a problem</param>
        /// <param name="waitInMs">time to wait in ms before reading the response if the device is slow</param>
        /// <param name="communicationPort">the communication port</param>
        /// <param name="description">description what the command will do</param>
        public SimpleCommand(byte command, int waitInMs, byte expectedResponse, byte errorResponse, CommunicationPort communicationPort, string description) : base(communicationPort, description)
        {
            // The wait lets a slow device finish before its response is read.
            this.sendData = new byte[] { command };
            this.expectedResponse = expectedResponse;
            this.errorResponse = errorResponse;
            this.waitInMs = waitInMs;
        }

        /// <summary>
        /// checks if a response has been received
        /// </summary>
        /// <returns>an empty array</returns>
        public override byte[] execute()
        {
            base.execute();
            // Nothing is read from the port in this case, and no wait happens.
            if (expectedResponse == 0xFF) //if expected response is FF, the answer has to be checked in another way
                return new byte[0];
            System.Threading.Thread.Sleep(waitInMs);
            byte returnByte = receiveOneByte();
            // Any byte other than the expected one fails the command. Only the error response
            // leads to a second read.
            if (returnByte != expectedResponse)
            {
                if (returnByte == errorResponse)
                {
                    // The byte after the error response is the device's error code.
                    byte errorReceived = receiveOneByte();
                    throw new CommandErrorReceivedException(sendData[0], sendData, errorReceived, Description);
                }
                else
                {
                    // The executor prints this byte and also looks it up as an error code.
                    throw new CommandUnexpectedResponseException(sendData[0], sendData, returnByte, Description);
                }
            }
            return new byte[0];
        }
    }
}
