/*
 * Command failure raised when a device sends its error marker. The message is always "error
 * received", and ErrorCode holds the device's error byte for lookup by a factory's
 * getMCUErrorString.
 */
namespace CALVABEX.UpdaterLib.Exceptions
{
    class CommandErrorReceivedException : CommandException
    {
        private byte errorCode;
        public CommandErrorReceivedException(byte command, byte[] sendData, byte errorCode, string commandDescription)
            : base("error received", command, sendData, commandDescription)
        {
            this.errorCode = errorCode;
        }

        public byte ErrorCode
        {
            get { return errorCode; }
        }
    }
}
