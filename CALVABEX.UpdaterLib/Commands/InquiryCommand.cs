/*
 * Sends one command byte and reads back a framed reply. The frame is a status byte, then a length
 * byte N, then N data bytes, then a checksum byte. A status equal to errorResponse raises
 * CommandErrorReceivedException, carrying the byte that follows it. Any status other than
 * errorResponse or expectedResponse raises CommandUnexpectedResponseException. A valid reply
 * returns only the N data bytes; the status, length and checksum are dropped.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using CALVABEX.UpdaterLib.Exceptions;
using CALVABEX.UpdaterLib.Communication;

namespace CALVABEX.UpdaterLib.Commands
{
    class InquiryCommand : CommunicationCommand
    {
        private byte expectedResponse;
        private byte errorResponse;

        /// <summary>
        /// sendData always holds exactly this one byte, so sendData[0] is the command code used in
        /// every exception below. expectedResponse also counts toward the reply checksum.
        /// </summary>
        public InquiryCommand(byte command, byte expectedResponse, byte errorResponse, CommunicationPort communicationPort, string description)
            : base(communicationPort, description)
        {
            this.sendData = new byte[] { command };
            this.expectedResponse = expectedResponse;
            this.errorResponse = errorResponse;
        }

        public override byte[] execute()
        {
            base.execute();
            // The fixed 600 ms pause comes after base.execute and before the first byte is read.
            Thread.Sleep(600);
            byte[] data;
            byte firstResponseByte = this.receiveOneByte();

            // In an error frame the status byte is followed by exactly one error-code byte, which
            // is read and passed on as the exception's error code.
            if (firstResponseByte == this.errorResponse)
            {
                byte response = this.receiveOneByte();
                throw new CommandErrorReceivedException(this.sendData[0], this.sendData, response, this.Description);
            }

            else if (firstResponseByte == this.expectedResponse)
            {
                // The length byte ranges from 0 to 255. A length of 0 gives an empty array, and
                // reading moves straight on to the checksum byte.
                int numberOfBytes = this.receiveOneByte();
                data = new byte[numberOfBytes];
                for (int i = 0; i < numberOfBytes; i++)
                    data[i] = this.receiveOneByte();
                
                byte checksum = this.receiveOneByte(); 
                // A received checksum of 0 skips verification, and the data is returned unchecked.
                if (checksum != 0)
                {
                    List<byte> checkdata = new List<byte>();
                    checkdata.Add(this.expectedResponse);
                    checkdata.Add((byte)numberOfBytes);
                    checkdata.AddRange(data);
                    // The sum covers the status byte, the length byte and the data, in that order,
                    // matching the order they arrive on the wire.
                    byte calculatedChecksum = this.getChecksum(checkdata.ToArray());
                    if (checksum == calculatedChecksum)
                        return data;
                    else
                    {
                        // The data bytes are shown as hex pairs, followed by both checksums, so
                        // the mismatch can be read straight from the exception message.
                        string answer = "";
                        for (int i = 0; i < data.Length; i++)
                            answer += String.Format("{0:X2}", data[i]) + " ";
                        answer += "Checksum: "+String.Format("{0:X2}", checksum)+" ";
                        answer += "Calculated Checksum: " + String.Format("{0:X2}", calculatedChecksum)+" ";
                        throw new CommandException("Checksum of InquiryCommand response is incorrect. answer was "+answer, this.sendData[0], this.sendData, this.Description);
                    }
                }
                return data;
            }
            else
                throw new CommandUnexpectedResponseException(this.sendData[0], this.sendData, firstResponseByte, this.Description);
        }

        private byte getChecksum(byte[] data)
        {
            int sum = 0;
            for (int i = 0; i < data.Length; i++)
                sum += data[i];
            // The result is the two's complement of the low byte of the sum. For 0x5B, 0x02, 0x10,
            // 0x20 the sum is 141, and 256 - 141 gives 0x73. A low byte of 0 gives 256, which the
            // cast turns into 0.
            byte checksum = (byte)(256 - (sum % 256));
            
            if (Command.Debug)
                Console.WriteLine("Checksum of " + BitConverter.ToString(data) + " is " + BitConverter.ToString(new byte[] { checksum }) + " ??");
            
            return checksum;
        }
    }
}
