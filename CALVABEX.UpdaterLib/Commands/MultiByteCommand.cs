using CALVABEX.UpdaterLib.Exceptions;
using CALVABEX.UpdaterLib.Communication;

namespace CALVABEX.UpdaterLib.Commands
{
    /// <summary>
    /// multi byte command for more than one byte command or for a conformation command or for a response with multiple bytes
    /// </summary>
    class MultiByteCommand : CommunicationCommand
    {
        private byte expectedResponse;

        public MultiByteCommand(byte[] command, byte expectedResponse, CommunicationPort communicationPort, string description) : base(communicationPort, description)
        {
            this.sendData = command;
            this.expectedResponse = expectedResponse;
        }

        public override byte[] execute()
        {
            base.execute();

            byte returnByte;
            returnByte = receiveOneByte();

            if (returnByte != expectedResponse && expectedResponse != 0xFF)
            {
                throw new CommandUnexpectedResponseException(sendData[0], sendData, returnByte, Description);
            }
            // Sleep is needed for programmer commands
            System.Threading.Thread.Sleep(delay);

            //NAK or ACK is followed by another byte, so wait for it
            if (returnByte == 0x15 || returnByte == 0x06)
            {
                returnByte = receiveOneByte();
               
            }
            return new byte[0];
        }

    }
}
