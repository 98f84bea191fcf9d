/*
 * Command factory that builds the firmware update sequence for this device over a port that it
 * opens with its existing settings. The sequence enters boot mode and selects device, clock mode
 * and bit rate, then tests the rate and enters programming mode. It checks that the user boot mat
 * and user mat are blank, sends the firmware in 1024-byte blocks, sends an end marker, compares
 * checksums with the device and closes the port. Error bytes are turned into text through a
 * 17-entry table, and the information list is not available.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CALVABEX.UpdaterLib.FirmwareHandling;
using CALVABEX.UpdaterLib.Exceptions;
using CALVABEX.UpdaterLib.Commands;
using CALVABEX.UpdaterLib.Communication;



namespace CALVABEX.UpdaterLib.MCU
{
    class LunaBasic : CommandFactory
    {
        private Dictionary<byte, string> errorCodes;
        private byte[] firmwareData;
        private CommunicationPort communicationPort;

        public LunaBasic(byte[] firmwareData, CommunicationPort communicationPort)
        {
            this.communicationPort = communicationPort;
            this.errorCodes = new Dictionary<byte, string>();
            this.firmwareData = firmwareData;
            this.fillErrorList();
        }

        public override Command[] getMCUUpdateCommands()
        {
            // Debug is static on Command, so this turns debug output off for all commands until
            // something sets it again.
            Command.Debug = false;
            List<Command> commands = new List<Command>();
            // Neither baud rate nor timeout is given, so the port is only closed and reopened as
            // it is. This step also works for ports that are not SerialComPort.
            commands.Add(new CommunicatorCommand(true,this.communicationPort,"opening usb port"));

            commands.Add(new SimpleCommand(0x55, 0xe6, 0xff, this.communicationPort, "entering boot mode"));
            commands.Add(new DynamicCommand(0x10, new byte[] { 0x34, 0x43, 0x30, 0x31 }, 0x06, 0x90, this.communicationPort, "selecting device"));
            commands.Add(new DynamicCommand(0x11, new byte[1], 0x06, 0x91, this.communicationPort, "selecting clockmode"));
            // No CommunicatorCommand follows the bit-rate selection here, so the host port keeps
            // its settings when the 0x06 test is sent.
            commands.Add(new DynamicCommand(0x3f, new byte[] { 0x00, 0x00, 0x04, 0xb0, 0x02, 0x04, 0x02 }, 0x06, 0xbf, this.communicationPort, "selecting new bitrate"));
            commands.Add(new SimpleCommand(0x06, 0x06, 0xff, this.communicationPort, "testing new bitrate"));
            commands.Add(new SimpleCommand(0x40, 8000, 0x06, 0xc0, this.communicationPort, "entering programming mode"));
            // Both blank checks run before user mat programming starts with 0x43.
            commands.Add(new SimpleCommand(0x4c, 0x06, 0xcc, this.communicationPort, "checking user boot mat blank"));
            commands.Add(new SimpleCommand(0x4d, 0x06, 0xcd, this.communicationPort, "checking user mat blank"));
            commands.Add(new SimpleCommand(0x43, 0x06, 0xc3, this.communicationPort, "enering user mat programming"));

            // Blocks are 1024 bytes and the block address equals its offset, so 2048 bytes give
            // blocks at 0 and 1024. A last block that the firmware does not fill is padded with zeros.
            for (int i = 0; i < this.firmwareData.Length - 1; i += 1024)
            {
                byte[] block = new byte[1024];
                for (int j = i; j < i + 1024 && j < this.firmwareData.Length; j++)
                    block[j - i] = this.firmwareData[j];
                commands.Add(new ProgrammerCommand(0x50, i, block, 0x06, 0xd0, this.communicationPort, "programming mcu"));
            }

            // A plain int sum of the firmware bytes only. For example, 2048 bytes of 0xFF give
            // 522240. The zero padding in the last block adds nothing.
            int checksumOfFirmware = 0;

            for (int i = 0; i < this.firmwareData.Length; i++)
                checksumOfFirmware += this.firmwareData[i];

            // Address -1 with an empty block follows all data blocks and ends the programming
            // section.
            commands.Add(new ProgrammerCommand(0x50, -1, new byte[] { }, 0x06, 0xd0, this.communicationPort, "stopping program section"));
            // The device's checksum request is not added to the list directly. It is handed to
            // ChecksumTesterCommand together with the sum computed above.
            InquiryCommand checksumOfMCU = new InquiryCommand(0x4b, 0x5b, 0xff, this.communicationPort, "getting checksum of mcu program");
            commands.Add(new ChecksumTesterCommand(checksumOfMCU, checksumOfFirmware, "checking sums of mcu and data file"));
            // open false, so this last step only closes the port.
            commands.Add(new CommunicatorCommand(false, this.communicationPort, "closing usb port"));
            return commands.ToArray();
        }

        public override Command[] getMCUInformationCommands()
        {
            // This factory has no information sequence, and calling this always throws.
            throw new NotImplementedException();
        }

        public override string getMCUErrorString(byte errorcode)
        {
            string errorstring;
            if (this.errorCodes.TryGetValue(errorcode, out errorstring))
                return errorstring;
            // Unknown codes are printed in decimal, so 0x30 gives "48 unknown error".
            return errorcode.ToString() + " unknown error";
        }

        public override string[] translateMCUInformation(byte[] request, byte[] information)
        {
            string[] stringInformation = new string[2];
            // The label is always "Unknown request", whatever the request was, and only the reply
            // text varies.
            stringInformation[0] = "Unknown request";
            stringInformation[1] = Encoding.ASCII.GetString(information);
            return stringInformation;
        }

        private void fillErrorList()
        {
            // Dictionary.Add throws on a repeated key, so listing a code twice makes the
            // constructor fail.
            this.errorCodes.Add(0x11, "Sum Check Error");
            this.errorCodes.Add(0x12, "Program Size Error");
            this.errorCodes.Add(0x21, "Device Code Mismatch Error");
            this.errorCodes.Add(0x22, "Clock Mode Mismath Error");
            this.errorCodes.Add(0x24, "Bit Rate Selection Error");
            this.errorCodes.Add(0x25, "Input Frequency Error");
            this.errorCodes.Add(0x26, "Multiplication Ratio Error");
            this.errorCodes.Add(0x27, "Operating Frequency Error");
            this.errorCodes.Add(0x29, "Block Number Error");
            this.errorCodes.Add(0x2a, "Address Error");
            this.errorCodes.Add(0x2b, "Data Length Error");
            this.errorCodes.Add(0x51, "Erasure Error");
            this.errorCodes.Add(0x52, "Erasure Incomplete Error");
            this.errorCodes.Add(0x53, "Programming Error");
            this.errorCodes.Add(0x54, "Selection Processing Error");
            this.errorCodes.Add(0x80, "Command Error");
            this.errorCodes.Add(0xff, "Bit-Rate-Adjustment Confirmation Error");
        }
    }
}
