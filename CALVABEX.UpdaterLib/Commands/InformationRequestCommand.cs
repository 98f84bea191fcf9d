using CALVABEX.UpdaterLib.Communication;

namespace CALVABEX.UpdaterLib.Commands
{
    /// <summary>
    /// general class for all information request commands
    /// </summary>
    class InformationRequestCommand : MultiByteCommand 
    {
        private int responseLength;

        /// <summary>
        /// multi byte command for a command with a mulitple byte response
        /// </summary>
        /// <param name="command">bytes that will be sent to device</param>
        /// <param name="expectedResponse">byte expected as response from device</param>
        /// <param name="responseLength">length of response</param>
        /// <param name="communicationPort">communication port of communication with device</param>
        /// <param name="description">description is important that device will give response if any exception will thrown</param>
        public InformationRequestCommand(byte[] command, byte expectedResponse, int responseLength, CommunicationPort communicationPort, string description) : base(command, expectedResponse, communicationPort, description)
        {
            this.responseLength = responseLength;
        }

        /// <summary>
        /// receives all bytes from device
        /// </summary>
        /// <returns>the response from the device</returns>
        public override byte[] execute()
        {
            base.execute();

            System.Threading.Thread.Sleep(delay);
            byte[] information = new byte[responseLength];
            for (int i = 0; i < responseLength; i++)
            {
                information[i] = receiveOneByte();
            }
            return information;
        }
    }
}
