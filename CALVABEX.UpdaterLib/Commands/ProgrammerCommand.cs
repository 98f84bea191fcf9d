/*
 * Frames a command byte with a four-byte address, the data and a checksum, and sends it through
 * the base CommunicationCommand. Unless the expected response is 0xFF, it waits an optional delay
 * and checks one reply byte. An error marker followed by an error code, or any other unexpected
 * byte, is turned into a typed exception that CommandExecutor reports.
 */
using System;
using System.Collections.Generic;
using CALVABEX.UpdaterLib.Communication;
using CALVABEX.UpdaterLib.Exceptions;

namespace CALVABEX.UpdaterLib.Commands
{
    /// <summary>
    /// for updating firmware of etz version and some specific embroidery modulNG commands
    /// </summary>
    class ProgrammerCommand : CommunicationCommand
    {
        private byte expectedResponse;
        private byte errorResponse;
        private int waitMs;

        public ProgrammerCommand(byte command, int address, byte[] data, byte expectedResponse, byte errorResponse, CommunicationPort communicationPort, string description)
            : base(communicationPort, description)
        {
            // The packet layout is command, four address bytes, data, then checksum; address
            // 0x00012345 becomes 00 01 23 45.
            List<byte> packet = new List<byte>();
            packet.Add(command);
            //address is sent as four bytes, most significant first
            packet.Add((byte)(address >> 24));
            packet.Add((byte)(address >> 16));
            packet.Add((byte)(address >> 8 ));
            packet.Add((byte)(address));
            packet.AddRange(data);
            packet.Add(getChecksum(packet.ToArray()));
            
            sendData = packet.ToArray();
            this.expectedResponse = expectedResponse;
            this.errorResponse = errorResponse;
            // With no wait set, the reply is read straight after the write.
            waitMs = 0;
        }

        /// <summary>
        /// This builds the same packet as the first constructor; waitMs delays reading the reply
        /// for a device that answers slowly.
        /// </summary>
        public ProgrammerCommand(byte command, int address, byte[] data, int waitMs, byte expectedResponse, byte errorResponse, CommunicationPort communicationPort, string description)
            : base(communicationPort, description)
        {
            List<byte> packet = new List<byte>();

            packet.Add(command);
            packet.Add((byte)(address >> 24));
            packet.Add((byte)(address >> 16));
            packet.Add((byte)(address >> 8));
            packet.Add((byte)(address));
            packet.AddRange(data);
            packet.Add(getChecksum(packet.ToArray()));
            sendData = packet.ToArray();

            this.expectedResponse = expectedResponse;
            this.errorResponse = errorResponse;
            this.waitMs = waitMs;
        }

        public override byte[] execute()
        {
            base.execute();
            // An expected response of 0xFF means no reply is read at all; the command succeeds as
            // soon as the write succeeds.
            if (expectedResponse == 0xFF)
                return new byte[0];
            System.Threading.Thread.Sleep(waitMs);
            byte returnByte = receiveOneByte();
            if (returnByte != expectedResponse)
                if (returnByte == errorResponse)
                {
                    // The byte after the error marker is the device's error code, which
                    // CommandExecutor later formats in hex and translates.
                    byte errorReceived = receiveOneByte();
                    throw new CommandErrorReceivedException(sendData[0], sendData, errorReceived, Description);
                }
                else
                {
                    throw new CommandUnexpectedResponseException(sendData[0], sendData, returnByte, Description);
                }
            return new byte[0];
        }

        /// <summary>
        /// computes the checksum byte so that the sum of all bytes including the checksum is a multiple of 256
        /// </summary>
        private byte getChecksum(byte[] data)
        {
            int sum = 0;
            for (int i = 0; i < data.Length; i++)
            {
                sum = sum + data[i];
            }
            // For bytes summing to 300, fact is 2 and the checksum is 212, so the total is 512.
            // When the sum is already a multiple, such as 512, the result is 256 and the byte cast
            // turns it into 0.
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
