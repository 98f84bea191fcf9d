using System;
using System.Linq;

namespace CALVABEX.UpdaterLib
{
    /// <summary>
    /// Base command. All commands to Updater come from this class
    /// </summary>
    public abstract class Command
    {
        /// <summary>
        /// Set once by the constructor and never changed. The executor falls back to it in its
        /// message when a command throws an exception that is not a CommandException.
        /// </summary>
        private string commandDescription;

        /// <summary>
        /// Exceutes this instance of command
        /// </summary>
        /// <returns>the information received by the device</returns>
        public abstract byte[] execute();

        /// <summary>
        /// Constructor for command. This base Constructor needs a description about what will happen
        /// </summary>
        /// <param name="commandDescription">description about the command</param>
        public Command(string commandDescription)
        {
            this.commandDescription = commandDescription;
        }

        /// <summary>
        /// description of the command important if command throws exception
        /// </summary>
        public string Description
        {
            get
            {
                return commandDescription;
            }
        }

        /// <summary>
        /// if debug is set to true, the send and received messages will be printed on the console
        /// </summary>
        public static bool Debug
        {
            get
            {
                return debug;
            }
            // The flag is static, so setting it affects every command instance at once. In the
            // commands here it only switches on the console output of the computed checksums.
            set
            {
                debug = value;
            }
        }
        private static bool debug = false;//  Boolean variable used for debugging purposes. If it is enabled, all bytes that are sent to the device and all bytes that are received from the device will be printed in console.
    }
}
