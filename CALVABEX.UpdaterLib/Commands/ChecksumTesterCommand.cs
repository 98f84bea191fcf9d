using CALVABEX.UpdaterLib.Communication;
using CALVABEX.UpdaterLib.Exceptions;

namespace CALVABEX.UpdaterLib.Commands
{
    /// <summary>
    /// Checksum command for embroiderymodule after updating. device calculates the checksum of the firmware in the module and host computes the checksum of the file
    /// which had been send to device. if both values are not equal an exception is thrown, otherwise the device update is done
    /// </summary>
    class ChecksumTesterCommand : Command
    {

        /// <summary>
        /// The checksum computed on the host from the file, compared with the device's value.
        /// </summary>
        private int checksum;
        private InquiryCommand inquiryCommand;
        public ChecksumTesterCommand(InquiryCommand inquiryOfMCU, int checksumTest, string description)
            : base(description)
        {
            checksum = checksumTest;
            inquiryCommand = inquiryOfMCU;
        }

        public override byte[] execute()
        {
            int mcucheck;
            byte[] mcu;
            mcu = inquiryCommand.execute();
            // Combines the first four response bytes, most significant first. For example, 00 01
            // 02 03 gives 66051. The response needs at least four bytes.
            mcucheck = (mcu[0] << 24) + (mcu[1] << 16) + (mcu[2] << 8) + mcu[3];
            if (mcucheck != checksum)
            {
                string messagecrc = "checksum error by checking sum of mcu and sum of file. file: " + checksum.ToString() + " mcu: " + mcucheck;
                // The executor's CommandException handler prints this message together with
                // command 0xFF and send data FF.
                throw new CommandException(messagecrc, 0xFF, new byte[] { 0xFF }, Description);
            }
            // The empty result means no information callback is made.
            return new byte[0];
        }
    
    }

}
