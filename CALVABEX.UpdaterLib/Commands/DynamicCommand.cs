/*
 * Builds a variable-length packet of command byte, data length, data and checksum byte, sends it,
 * and checks the device's one-byte reply. When the reply is the error marker, it reads one more
 * byte as the error code.
 */
using System;
using System.Collections.Generic;
using CALVABEX.UpdaterLib.Communication;
using CALVABEX.UpdaterLib.Exceptions;

namespace CALVABEX.UpdaterLib.Commands
{
    /// <summary>
    /// command for sending a dynamic length packet
    /// </summary>
    class DynamicCommand : CommunicationCommand
    {
        private byte expectedResponse;
        private byte errorResponse;

        public DynamicCommand(byte command, byte[] data, byte expectedResponse, byte errorResponse, CommunicationPort communicationPort, string description) : base(communicationPort, description)
        {
            List<byte> packet = new List<byte>();

            packet.Add(command);
            // The length field is one byte, so it holds the data length modulo 256.
            packet.Add((byte)data.Length);  // dynamic length
            packet.AddRange(data);
            // The checksum covers the command, length and data bytes, and makes the byte sum of
            // the whole packet a multiple of 256.
            packet.Add(getChecksum(packet.ToArray()));

            sendData = packet.ToArray();

            this.expectedResponse = expectedResponse;
            this.errorResponse = errorResponse;
        }

        public override byte[] execute()
        {
            // base.execute writes sendData; its return value is ignored, and the reply is read
            // byte by byte below.
            base.execute();
            byte returnByte = receiveOneByte();
            if (returnByte != expectedResponse)
                if (returnByte == errorResponse)
                {
                    // The byte that follows the error marker is the device's error code.
                    byte errorReceived = receiveOneByte();
                    throw new CommandErrorReceivedException(sendData[0], sendData, errorReceived, Description);
                }
                else
                {
                    throw new CommandUnexpectedResponseException(sendData[0], sendData, returnByte, Description);
                }
            // An empty result tells CommandExecutor there is no information to translate.
            return new byte[0];
        }

        private byte getChecksum(byte[] data)
        {
            int sum = 0;
            for (int i = 0; i < data.Length; i++)
            {
                sum = sum + data[i];
            }
            // For bytes summing to 300, fact is 2 and the checksum is 512 - 300 = 212.
            int fact = (sum / 256) + 1;

            byte checksum = (byte)(fact * 256 - sum);
            if (Command.Debug)
            {
                Console.WriteLine("Checksum of " + BitConverter.ToString(data) + " is " + BitConverter.ToString(new byte[] { checksum }) + " ??");
            }
            return checksum;
        }

    }
}
