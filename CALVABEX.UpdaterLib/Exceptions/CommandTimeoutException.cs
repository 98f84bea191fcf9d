namespace CALVABEX.UpdaterLib.Exceptions
{
    /// <summary>
    /// if device do not respond this exeption would be thrown
    /// </summary>
    class CommandTimeoutException : CommandException
    {
        /// <summary>
        /// The fixed message is never shown, because the executor catches this type first and
        /// writes its own timeout text.
        /// </summary>
        public CommandTimeoutException(byte command, byte[] sendData, string commandDescription)
            : base("command timeout occurred", command, sendData, commandDescription)
        {
        }

    }
}
