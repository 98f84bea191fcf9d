/*
 * Command factory that builds the full firmware update sequence for this module over the serial
 * port. The sequence opens at 19200 baud, sends baud-adjustment bytes, enters boot mode and
 * selects device, clock mode and a new bit rate. The host port then switches to 57600 baud, the
 * new rate is tested and programming mode is entered. The firmware follows in 128-byte blocks,
 * then an end-of-program marker, a checksum comparison against the device and the closing of the
 * port. Error bytes are turned into text through a 17-entry table, and the information list is not
 * available.
 */
using CALVABEX.UpdaterLib.Commands;
using CALVABEX.UpdaterLib.Exceptions;
using CALVABEX.UpdaterLib.Communication;
using System;
using System.Collections.Generic;
using System.Text;

namespace CALVABEX.UpdaterLib.MCU
{
    class EmbroyderyModuleNG : CommandFactory
    {
        private Dictionary<byte, string> errorCodes;
        private byte[] firmwareData;
        private CommunicationPort communicationPort;

        public EmbroyderyModuleNG(byte[] firmwareData, CommunicationPort communicationPort)
        {
            this.communicationPort = communicationPort;
            this.errorCodes = new Dictionary<byte, string>();
            this.firmwareData = firmwareData;
            this.fillErrorList();
        }

        public override Command[] getMCUUpdateCommands()
        {
            List<Command> commands = new List<Command>();
            commands.Add(new CommunicatorCommand(19200, true, 800, this.communicationPort, "opening serialport")); //19200
            commands.Add(new SimpleCommand(0x00, 0xff, 0xff, this.communicationPort, "ajusting baudrate"));
            commands.Add(new SimpleCommand(0x00, 0xff, 0xff, this.communicationPort, "ajusting baudrate"));
            commands.Add(new SimpleCommand(0x00, 0x00, 0xff, this.communicationPort, "ajusting baudrate with return value"));
            commands.Add(new SimpleCommand(0x55, 0xe6, 0xff, this.communicationPort, "enabling bootmode"));
            commands.Add(new DynamicCommand(0x10, new byte[] { 0x31, 0x69, 0x35, 0x31 }, 0x06, 0x90, this.communicationPort, "selecting device"));
            commands.Add(new DynamicCommand(0x11, new byte[1], 0x06, 0x91, this.communicationPort, "selecting clockmode"));
            // The host side has to follow the device's new bit rate. The next command closes the
            // port, sets 57600 baud and reopens it. Its timeout argument is 0, so ReadTimeout is
            // not changed. The rate test with 0x06 has to come after this switch.
            commands.Add(new DynamicCommand(0x3f, new byte[] { 0x02, 0x40, 0x04, 0x52, 0x02, 0x01, 0x01 }, 0x06, 0xbf, this.communicationPort, "selecting new bitrate"));
            commands.Add(new CommunicatorCommand(57600, true, this.communicationPort, "setting baudrate of serialport ")); //57600
            commands.Add(new SimpleCommand(0x06, 0x06, 0xff, this.communicationPort, "testing new bitrate"));
            commands.Add(new SimpleCommand(0x40, 2000, 0x06, 0xc0, this.communicationPort, "entering programming mode"));
            commands.Add(new SimpleCommand(0x43, 0x06, 0xc3, this.communicationPort, "enering user mat programming"));

            byte[] firmware = this.firmwareData;

            // The address i is the byte offset of the block. For example, 300 bytes give blocks at
            // 0, 128 and 256, and the last block holds 44 bytes followed by 84 zero bytes. An
            // empty firmware gives no blocks.
            for (int i = 0; i < firmware.Length-1; i += 128)
            {
                byte[] block = new byte[128];
                for (int j = i; j < i + 128 && j < firmware.Length; j++)
                    block[j - i] = firmware[j];
                commands.Add(new ProgrammerCommand(0x50, i, block, 0x06, 0xd0, this.communicationPort, "programming mcu"));
            }

            // A plain int sum of the firmware bytes only, with no wrapping. For example, {0x01,
            // 0xFF} gives 256. The zero padding in the last block adds nothing.
            int checksumOfFirmware = 0;

            for (int i = 0; i < firmware.Length; i++)
                checksumOfFirmware += firmware[i];

            // Address -1 with an empty block follows all data blocks and ends the programming
            // section.
            commands.Add(new ProgrammerCommand(0x50, -1, new byte[] { }, 0x06, 0xd0, this.communicationPort, "stopping program section"));

            // The device's checksum request is not added to the list directly. It is handed to
            // ChecksumTesterCommand together with the sum computed above.
            InquiryCommand checksumOfMCU = new InquiryCommand(0x4b, 0x5b, 0xff, this.communicationPort, "getting checksum of mcu program");
            commands.Add(new ChecksumTesterCommand(checksumOfMCU, checksumOfFirmware, "checking sums of mcu and data file"));
            // open false, so this last step only closes the port.
            commands.Add(new CommunicatorCommand(false, this.communicationPort, "closing serialport"));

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

        public override string[] translateMCUInformation(byte[] request, byte[] information)
        {
            string[] stringInformation = new string[2];
            // The label is always "Unknown request", whatever the request was, and only the reply
            // text varies.
            stringInformation[0] = "Unknown request";
            stringInformation[1] = Encoding.ASCII.GetString(information);
            return stringInformation;
        }
    }
}
