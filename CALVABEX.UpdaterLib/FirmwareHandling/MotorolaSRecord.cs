/*
 * Parses a Motorola S-record text file into a ROM image of sizeOfRom bytes that starts out filled
 * with 0xFF. Each record's checksum is verified before its bytes are placed at the address the
 * record gives. S0 text is collected into info, and S7, S8 and S9 set the start address. After
 * parsing, Sum adds up every byte of the image. The constructor runs the whole parse, so Data and
 * Sum are complete once an instance exists.
 */
using System;
using System.IO;

namespace CALVABEX.UpdaterLib.FirmwareHandling
{
    class MotorolaSRecord
    {
        private byte[] data;
        private string info;
        private int startingExecutionAddress;
        private int sum;
        private string path;
        private int sizeOfRom;

        public MotorolaSRecord(string pathToFile,int sizeOfRom)
        {
            this.path = pathToFile;
            this.sizeOfRom = sizeOfRom;
            // Every byte starts at 0xFF, so addresses that no record writes stay 0xFF in Data and
            // count as 255 each in Sum.
            this.data = new byte[this.sizeOfRom];
            for (int i = 0; i < this.sizeOfRom; i++)
            {
                this.data[i] = 0xff;
            }
            if (!File.Exists(pathToFile))
            {
                throw new IOException("file " + pathToFile + " does not exist");
            }
            // A file that cannot be parsed to its end is refused rather than handed on partly filled.
            if (!ExtractToByteArray())
            {
                throw new IOException("file " + pathToFile + " is not a valid S-record file");
            }
        }

        /// <summary>
        /// Reads the file one line at a time. Hex digits start at character 2: two for the count,
        /// then the address, then the data, and the last two digits are the checksum. The method
        /// returns false at the first bad checksum or unknown record type. Records written earlier
        /// stay in data, but the constructor then throws.
        /// </summary>
        private bool ExtractToByteArray()
        {
            try
            {
                string line = "";
                using (StreamReader sr = new StreamReader(this.path))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        string s_type = line.Substring(0, 2);
                        // The count gives the number of bytes after it, meaning address plus data
                        // plus checksum. For example, "S113..." has a count of 19, which leaves 19
                        // - 2 - 1 = 16 data bytes after a 2-byte address.
                        int record_length = Convert.ToInt32(line.Substring(2, 2), 16);
                        int address;
                        int checksum = Convert.ToInt32(line.Substring(line.Length - 2,2),16);
                        // The checksum is the ones' complement of the low byte of the sum of the
                        // count, address and data bytes.
                        int recordSum = 0;
                        for (int i = 2; i < line.Length - 2; i += 2)
                            recordSum += Convert.ToInt32(line.Substring(i, 2), 16);
                        if ((~recordSum & 0xff) != checksum)
                            return false;


                        switch (s_type)
                        {
                            case "S0":
                                {
                                    // S0 uses the same 2-byte address layout as S1, and each data
                                    // byte is appended to info as one character.
                                    for (int i = 0; i < record_length - 2 - 1; i++)
                                    {
                                        this.info += (char)(Convert.ToInt32(line.Substring(8 + i * 2, 2), 16));
                                        
                                    }
                                    break;
                                }
                            case "S1":
                                {
                                    // S1 uses a 4-digit (16-bit) address, and its data starts at
                                    // character 8.
                                    address = Convert.ToInt32(line.Substring(4, 4), 16);
                                    for (int i = 0; i < record_length - 2 - 1; i++)
                                    {
                                        this.data[address + i] = (byte)Convert.ToInt32(line.Substring(8 + i * 2, 2), 16);
                                    }
                                    break;
                                }
                            case "S2":
                                {
                                    // S2 uses a 6-digit (24-bit) address, so its data starts at
                                    // character 10 and there is one data byte fewer than in S1 for
                                    // the same count.
                                    address = Convert.ToInt32(line.Substring(4, 6), 16);
                                    for (int i = 0; i < record_length - 3 - 1; i++)
                                    {
                                        this.data[address + i] = (byte)Convert.ToInt32(line.Substring(10 + i * 2, 2), 16);
                                    }
                                    break;
                                }
                            case "S3":
                                {
                                    // S3 uses an 8-digit (32-bit) address, and its data starts at
                                    // character 12. Convert.ToInt32 throws on values above
                                    // 0x7FFFFFFF, and that exception is caught below.
                                    address = Convert.ToInt32(line.Substring(4, 8), 16);
                                    for (int i = 0; i < record_length - 4 - 1; i++)
                                    {
                                        this.data[address + i] = (byte)Convert.ToInt32(line.Substring(12 + i * 2, 2), 16);
                                    }
                                    break;
                                }
                            // The S5 and S6 record counts are ignored.
                            case "S5":
                            case "S6":
                                {
                                    break;
                                }
                            case "S7":
                                {
                                    // S7, S8 and S9 read a 32-, 24- and 16-bit execution start
                                    // address. A later one of these records overwrites an earlier
                                    // one.
                                    this.startingExecutionAddress = Convert.ToInt32(line.Substring(4, 8), 16);
                                    break;
                                }
                            case "S8":
                                {
                                    this.startingExecutionAddress = Convert.ToInt32(line.Substring(4, 6), 16);
                                    break;
                                }
                            case "S9":
                                {
                                    this.startingExecutionAddress = Convert.ToInt32(line.Substring(4, 4), 16);
                                    break;
                                }
                            default:
                                {
                                    return false;
                                }
                        }
                    }
                }

                // The sum is a plain int with no wrapping, and it includes the 0xFF padding. With
                // sizeOfRom 4 and a single byte 0x01 written, the sum is 1 + 3 * 255 = 766.
                for (int i = 0; i < sizeOfRom; i++)
                    this.sum += this.data[i];
            }
            catch( Exception e)
            {
                // Any exception is printed and reported as false, for example bad hex, a short
                // line, or an address beyond sizeOfRom; the constructor then refuses the file.
                System.Console.WriteLine(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the image array itself, so changes a caller makes are visible in this object.
        /// </summary>
        public byte[] Data
        {
            get { return data; }
        }

        public int Sum
        {
            get { return sum; }
        }

    }
}
