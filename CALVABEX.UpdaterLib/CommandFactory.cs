using System;
using System.Linq;
using CALVABEX.UpdaterLib.Commands;
using CALVABEX.UpdaterLib.FirmwareHandling;
using CALVABEX.UpdaterLib.Communication;
using CALVABEX.UpdaterLib.MCU;

namespace CALVABEX.UpdaterLib
{
    /// <summary>
    /// factory class to produce the needed commands
    /// use CommandFactory.selectMCU() to choose the device before getting commands
    /// </summary>
    public abstract class CommandFactory
    {
        /// <summary>
        /// Holds the device picked by selectMCU. It stays null until a name matches. Every static
        /// getter below forwards to it and throws a NullReferenceException while it is null.
        /// </summary>
        private static CommandFactory instance; // one instance of command list

        /// <summary>
        /// Array of commands created for updating
        /// </summary>
        /// <returns></returns>
        public abstract Command[] getMCUUpdateCommands();

        /// <summary>
        /// Array of commands created for asking question to device and get information back
        /// </summary>
        /// <returns></returns>
        public abstract Command[] getMCUInformationCommands();

        /// <summary>
        /// Error message of the device
        /// </summary>
        /// <param name="errorcode">errorcode of the device</param>
        /// <returns>error message to user</returns>
        public abstract string getMCUErrorString(byte errorcode);

        /// <summary>
        /// Response from the device
        /// </summary>
        /// <param name="request">request byte that was sent to device</param>
        /// <param name="information">Response from the device </param>
        /// <returns></returns>
        public abstract string[] translateMCUInformation(byte[] request, byte[] information);

        /// <summary>
        /// getter for array of commands for updateProcess
        /// </summary>
        public static Command[] getUpdateCommands()
        {
            return instance.getMCUUpdateCommands();
        }

        /// <summary>
        /// getter for array of commands for getinformation (Firmware version, id, etc.)
        /// </summary>
        public static Command[] getInformationCommands()
        {
            return instance.getMCUInformationCommands();
        }

        /// <summary>
        /// getter for error message
        /// </summary>
        public static string getErrorString(byte errorcode)
        {
            return instance.getMCUErrorString(errorcode);
        }
        
        //gives back a list of available mcu's
        public static String[] getMCUList()
        {
            // These names must match the case labels in selectMCU exactly, because the string
            // switch is case-sensitive.
            return new String[]{ "EmbroideryModuleNG", "LunaBasic", "Bsr" };
        }

        /// <summary>
        /// translates the raw response into readable strings
        /// </summary>
        /// <param name="request">send request</param>
        /// <param name="information">non ready response</param>
        /// <returns>ready response to show on gui</returns>
        public static string[] translateInformation(byte[] request, byte[] information)
        {
            // The meaning of the response depends on the request, so both are passed to the
            // selected device.
            return instance.translateMCUInformation(request, information);
        }

        /// <summary>
        /// firstly you have to select your device that you want to do sth with
        /// </summary>
        /// <param name="mcuName">name of device</param>
        /// <param name="firmwareData">file of firmware</param>
        /// <param name="communicationPort">communication port of device</param>
        /// <returns></returns>
        public static bool selectMCU(string mcuName, byte[] firmwareData, CommunicationPort communicationPort)
        {
            // An unknown name, including null, falls to default and returns false. In that case
            // the previously selected device stays in place. A match replaces it with a new one
            // built from the given firmware and port.
            switch (mcuName)
            {
                case "EmbroideryModuleNG":
                    instance = new EmbroyderyModuleNG(firmwareData, communicationPort);
                    return true;
                case "LunaBasic":
                    instance = new LunaBasic(firmwareData, communicationPort);
                    return true;
                case "Bsr":
                    instance = new Bsr(firmwareData, communicationPort);
                    return true;
                default:
                    return false;
            }
        }
    }
}
