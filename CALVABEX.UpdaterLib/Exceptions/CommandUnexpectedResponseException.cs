namespace CALVABEX.UpdaterLib.Exceptions
{
    /// <summary>
    /// exception which will be thrown when an unexpected response has been received
    /// </summary>
    class CommandUnexpectedResponseException : CommandException
    {
        /// <summary>
        /// The byte that was read in place of the expected response. The executor prints it and
        /// also translates it as an error code.
        /// </summary>
        byte receivedByte;
        public CommandUnexpectedResponseException(byte command, byte[] sendData, byte receivedByte, string commandDescription)
            : base("unexpected response received", command, sendData, commandDescription)
        {
            this.receivedByte = receivedByte;
        }

        public byte ReceivedByte
        {
            get
            {
                return receivedByte;
            }
        }
    }
}
