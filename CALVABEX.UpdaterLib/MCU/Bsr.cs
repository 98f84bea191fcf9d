/*
 * Command factory for the BSR mode. Both command lists start the same way: open the serial port at
 * 19200 baud with an 800 ms read timeout, then send the mode-select byte 0x4A. The update list
 * then only connects. The information list reads the sewing computer version, connects, and then
 * asks for the bootloader, hardware and application versions. Error bytes are turned into text
 * through a one-entry table, and replies are labelled by the first byte of their request.
 */
using System.Collections.Generic;
using System.Text;
using CALVABEX.UpdaterLib.FirmwareHandling;
using CALVABEX.UpdaterLib.Exceptions;
using CALVABEX.UpdaterLib.Commands;
using CALVABEX.UpdaterLib.Communication;

namespace CALVABEX.UpdaterLib.MCU
{
    class Bsr : CommandFactory
    {
        private Dictionary<byte, string> errorCodes;
        private byte[] firmwareData;
        private CommunicationPort communicationPort;
        
        public Bsr(byte[] firmwareData, CommunicationPort communicationPort)
        {
            this.communicationPort = communicationPort;
            this.errorCodes = new Dictionary<byte, string>();
            this.firmwareData = firmwareData;
            this.fillErrorList();
        }

        private void fillErrorList()
        {
            // This replaces the dictionary the constructor just created, so only the 0x70 entry is
            // present afterwards.
            this.errorCodes = new Dictionary<byte, string>();
            this.errorCodes.Add(0x70,
                                "Sewing computer is already in bsr mode. " +
                                "please restart the sewing computer and start the process again");
        }

        public override Command[] getMCUUpdateCommands()
        {
            // Debug is static on Command, so this switches debug output on for every command,
            // including those from other factories, until something sets it again.
            Command.Debug = true;
            List<Command> commands = new List<Command>();
            commands.Add(new CommunicatorCommand(19200, true, 800, this.communicationPort, "opening serialport"));
            commands.Add(new SimpleCommand(0x4a, 0xff, 0x00, this.communicationPort, "select mode"));
            // The same seven-byte sequence is sent with MultiByteCommand in the information list.
            commands.Add(new InformationRequestCommand(new byte[] { 0x29, 0x30, 0x31, 0x32, 0x33, 0x34, 0x35 }, 0x06, 0x00,
                                                       this.communicationPort, "connect to BSR"));

            return commands.ToArray();
        }

        public override Command[] getMCUInformationCommands()
        {
            Command.Debug = true;
            List<Command> commands = new List<Command>();
            commands.Add(new CommunicatorCommand(19200, true, 800, this.communicationPort, "opening serialport"));
            commands.Add(new SimpleCommand(0x4a, 0xff, 0x00, this.communicationPort, "select mode"));
            commands.Add(new InformationRequestCommand(new byte[] { 0x29, 0x33, 0x2a, 0x30, 0x30, 0x30 }, 0x2a, 0x05,
                                                       this.communicationPort, "get sewing computer version"));
            // The version request is sent before this connect sequence, and the three single-byte
            // queries come after it.
            commands.Add(new MultiByteCommand(new byte[] { 0x29, 0x30, 0x31, 0x32, 0x33, 0x34, 0x35 }, 0xff,
                                              this.communicationPort,"connect to bsr"));
            // The request bytes 0x42, 0x48 and 0x45 are the characters 'B', 'H' and 'E' that
            // translateMCUInformation matches on to label the reply.
            commands.Add(new InformationRequestCommand(new byte[] { 0x42 }, 0x42, 0x04,
                                                       this.communicationPort, "get bootloader version"));
            commands.Add(new InformationRequestCommand(new byte[] { 0x48 }, 0x48, 0x04,
                                                       this.communicationPort, "get hardware version"));
            commands.Add(new InformationRequestCommand(new byte[] { 0x45 }, 0x45, 0x04,
                                                       this.communicationPort, "get application version"));

            return commands.ToArray();
        }

        public override string getMCUErrorString(byte errorcode)
        {
            string errorstring;
            if (this.errorCodes.TryGetValue(errorcode, out errorstring))
                return errorstring;
            // Unknown codes are printed in decimal, so 0x11 gives "17 unknown error".
            return errorcode.ToString() + " unknown error";
        }

        public override string[] translateMCUInformation(byte[] request, byte[] information)
        {
            string[] stringInformation = new string[2];
            // Only the first request byte is checked. For example, {0x48} gives "Hardware
            // revision", while the version request starting with 0x29 gives "Unknown request".
            switch ((char)request[0])
            {
                case 'H':
                    stringInformation[0] = "Hardware revision";
                    break;
                case 'B':
                    stringInformation[0] = "Bootloader revision";
                    break;
                case 'E':
                    stringInformation[0] = "Application revision";
                    break;
                default:
                    stringInformation[0] = "Unknown request";
                    break;
            }
            // The reply bytes are decoded as ASCII, and bytes above 0x7F become '?'.
            stringInformation[1] = Encoding.ASCII.GetString(information);
            return stringInformation;
        }
    }
}
