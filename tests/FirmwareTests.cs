/*
 * Checks how FirmwareFactory.getFirmwareData turns files into ROM images. A helper writes a small
 * S-record file that the updater tests reuse. The tests check the image it yields, that a broken
 * record or a ROM too small is refused, and the .bin round trip. That round trip serializes a
 * Firmware with serializeInstance and reads back only its data with a ROM size of 0.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using CALVABEX.UpdaterLib.FirmwareHandling;
using Xunit;

namespace CALVABEX.Tests
{
    /// <summary>
    /// Firmware files.
    /// </summary>
    public class FirmwareTests
    {
        /// <summary>
        /// Writes a small S-record file: a header, 16 bytes at 0x0000 (S1), 16 bytes at 0x0100 (S2), the end record.
        /// </summary>
        internal static string writeMotFile()
        {
            // Each call returns a new path, so tests never share or overwrite each other's file;
            // the extension is part of what getFirmwareData is given.
            string path = Path.GetTempFileName() + ".mot";
            File.WriteAllLines(path, new[]
            {
                "S00600004844521B",
                "S1130000000102030405060708090A0B0C0D0E0F74",
                "S2140001000102030405060708090A0B0C0D0E0F1062",
                "S9030000FC"
            });
            return path;
        }

        [Fact]
        public void motorolaFileGivesRomImage()
        {
            // The ROM size of 1024 sets the image length, whatever the records cover.
            byte[] image = FirmwareFactory.getFirmwareData(writeMotFile(), 1024);
            Assert.Equal(1024, image.Length);
            Assert.Equal(Enumerable.Range(0, 16).Select(i => (byte)i), image.Take(16));
            // The S2 record has a three-byte address 000100 and holds the bytes 1 to 16, so they
            // land at offset 0x100.
            Assert.Equal(Enumerable.Range(1, 16).Select(i => (byte)i), image.Skip(0x100).Take(16));
            // Every byte outside the two records (16 to 0xFF and from 0x110 to 1023) is expected
            // to be 0xFF.
            Assert.All(image.Skip(16).Take(0x100 - 16).Concat(image.Skip(0x110)), b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void faultyMotorolaFilesAreRefused()
        {
            string corrupted = writeMotFile();
            // Turns the last data byte of the S1 record from 0x0F into 0x1F but keeps the checksum
            // 74, so the record no longer adds up.
            File.WriteAllText(corrupted, File.ReadAllText(corrupted).Replace("0A0B0C0D0E0F74", "0A0B0C0D0E1F74"));
            Assert.Throws<IOException>(() => FirmwareFactory.getFirmwareData(corrupted, 1024));
            // the S2 record at 0x100 lies beyond a ROM of 0x100 bytes
            Assert.Throws<IOException>(() => FirmwareFactory.getFirmwareData(writeMotFile(), 0x100));
        }

        [Fact]
        public void binaryFileRoundTripOnlyForFirmware()
        {
            Firmware firmware = new Firmware();
            firmware.device = "EmbroideryModuleNG";
            firmware.version = "1.0";
            firmware.data = FirmwareFactory.getFirmwareData(writeMotFile(), 1024);
            string path = Path.GetTempFileName() + ".bin";
            FirmwareFactory.serializeInstance(path, firmware);
            // The ROM size is passed as 0 here, and the bytes read back must equal the serialized
            // Firmware's data.
            Assert.Equal(firmware.data, FirmwareFactory.getFirmwareData(path, 0));

            // A binary-serialized object that is not a Firmware must raise SerializationException
            // rather than yield data.
            using (Stream stream = File.Create(path))
                new BinaryFormatter().Serialize(stream, new Hashtable());
            Assert.Throws<SerializationException>(() => FirmwareFactory.getFirmwareData(path, 0));

            // The .hex path next to the .bin file is never created by this test, and reading it
            // must raise IOException.
            Assert.Throws<IOException>(() => FirmwareFactory.getFirmwareData(Path.ChangeExtension(path, ".hex"), 1024));
        }
    }
}
