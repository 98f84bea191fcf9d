using System;

namespace CALVABEX.UpdaterLib.Exceptions
{
    /// <summary>
    /// exception which will be thrown when a command fails
    /// </summary>
    class CommandException : Exception
    {
        byte command;
        byte[] sendData;
        string commandDescription;
        /// <summary>
        /// The message becomes Exception.Message, which the executor prints for this type.
        /// </summary>
        public CommandException(string message, byte command, byte[] sendData, string commandDescription) : base(message) 
        {
            this.command = command;
            // The array is stored, not copied. It must not be null, because the executor prints it
            // with BitConverter.ToString.
            this.sendData = sendData;
            this.commandDescription = commandDescription;
        }
        /// <summary>
        /// command byte that was sent to device
        /// </summary>
        public byte Command
        {
            get
            {
                return command;
            }
        }
        /// <summary>
        /// data that was sent to device
        /// </summary>
        public byte[] SendData
        {
            get
            {
                return sendData;
            }
        }

        /// <summary>
        /// description of the failed command
        /// </summary>
        public string CommandDescription
        {
            get
            {
                return commandDescription;
            }
        }
    }
}
