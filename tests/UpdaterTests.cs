using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using CALVABEX.UpdaterLib;
using CALVABEX.UpdaterLib.Communication;
using CALVABEX.UpdaterLib.FirmwareHandling;
using Xunit;

namespace CALVABEX.Tests
{
    /// <summary>
    /// Updates and information against the SewingComputer stand-in.
    /// </summary>
    public class UpdaterTests
    {
        /// <summary>
        /// Uppercase hex with no dashes: 64 characters for the 32-byte hash.
        /// </summary>
        private static string sha256(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "");
        }

        private static void assertProgrammed(RecordingGui gui, StandIn machine, byte[] image)
        {
            Assert.True(gui.Successful, gui.FinishMessage);
            // One progress report is expected per command in the update list.
            Assert.Equal(CommandFactory.getUpdateCommands().Length, gui.Progress.Count);
            Assert.Contains("ROM SHA-256 " + sha256(image), machine.stop());
        }

        [Fact]
        public void embroideryModuleUpdateOverSerial()
        {
            byte[] image = FirmwareFactory.getFirmwareData(FirmwareTests.writeMotFile(), 1024);
            // The ROM size in the arguments, 1024, equals the image length, so the reported hash
            // must match the image itself.
            using (StandIn machine = new StandIn(@"boot 1i51 128 1024 serial '\Device\VCP0'"))
                assertProgrammed(RecordingGui.run("EmbroideryModuleNG", image, CommunicationPort.getSerialComPort(machine.Location, "Aurora"), true), machine, image);
        }

        [Fact]
        public void lunaBasicUpdateOverUsb()
        {
            byte[] image = FirmwareFactory.getFirmwareData(FirmwareTests.writeMotFile(), 4096);
            using (StandIn machine = new StandIn("boot 4C01 1024 4096 usb 045B 0025"))
                assertProgrammed(RecordingGui.run("LunaBasic", image, CommunicationPort.getUsbPort(0x045B, 0x0025, "5Series"), true), machine, image);
            // a firmware that ends inside its last block: the rest of that block is programmed with zeros
            byte[] shorter = image.Take(1500).ToArray();
            using (StandIn machine = new StandIn("boot 4C01 1024 2048 usb 045B 0025"))
                assertProgrammed(RecordingGui.run("LunaBasic", shorter, CommunicationPort.getUsbPort(0x045B, 0x0025, "5Series"), true), machine, shorter.Concat(new byte[548]).ToArray());
        }

        [Fact]
        public void usbAnswerIsReadAcrossPackets()
        {
            // a device on the USB bus stand-in, answered from here, that is not in UsbDevices.xml
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The file name is the vendor and product ids in hex, and its content is the endpoint
            // that getUsbPort(0x045B, 0x0026) reaches.
            string file = Path.Combine(Environment.GetEnvironmentVariable("USB_STANDIN_BUS"), "045B_0026");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, listener.LocalEndpoint.ToString());
            CommunicationPort port = CommunicationPort.getUsbPort(0x045B, 0x0026, "5Series");
            try
            {
                port.open();
                // The connection is accepted only after open, since open is what connects to the
                // listener.
                using (Socket device = listener.AcceptSocket())
                {
                    port.write(new byte[] { 0x4B });
                    // The two answers are sent separately and read one byte at a time, so reads
                    // must continue across packets.
                    device.Send(new byte[] { 0x5B, 0x04 });
                    Assert.Equal(new byte[] { 0x5B, 0x04 }, new[] { port.readOneByte(), port.readOneByte() });
                    device.Send(new byte[] { 0x12, 0x34 });
                    Assert.Equal(new byte[] { 0x12, 0x34 }, new[] { port.readOneByte(), port.readOneByte() });
                }
            }
            finally
            {
                // Cleanup runs even when an assertion fails, so the listener and the bus file
                // don't outlive the test.
                port.close();
                File.Delete(file);
                listener.Stop();
            }
        }

        [Fact]
        public void bsrUpdateConnectsOnce()
        {
            using (StandIn machine = new StandIn(@"bsr 05.10 1.02 3.04 5.06 serial '\Device\USBSER000'"))
            {
                RecordingGui gui = RecordingGui.run("Bsr", new byte[0], CommunicationPort.getSerialComPort(machine.Location, "5SeriesBSR"), true);
                Assert.True(gui.Successful, gui.FinishMessage);
                gui = RecordingGui.run("Bsr", new byte[0], CommunicationPort.getSerialComPort(machine.Location, "5SeriesBSR"), true);
                Assert.False(gui.Successful);
                Assert.Contains("Sewing computer is already in bsr mode", gui.Messages.Last());
            }
        }

        [Fact]
        public void bsrInformationIsLabelled()
        {
            using (StandIn machine = new StandIn(@"bsr 05.10 1.02 3.04 5.06 serial '\Device\USBSER000'"))
            {
                RecordingGui gui = RecordingGui.run("Bsr", new byte[0], CommunicationPort.getSerialComPort(machine.Location, "5SeriesBSR"), false);
                Assert.True(gui.Successful, gui.FinishMessage);
                // The four values come back in the order given on the command line, and only the
                // first gets the "Unknown request" label.
                Assert.Equal(new[] { "Unknown request: 05.10", "Bootloader revision: 1.02", "Hardware revision: 3.04", "Application revision: 5.06" }, gui.Information);
            }
        }

        [Fact]
        public void failedUpdatesEndWithTheirMessages()
        {
            byte[] image = FirmwareFactory.getFirmwareData(FirmwareTests.writeMotFile(), 1024);
            using (StandIn lunaLoader = new StandIn(@"boot 4C01 128 1024 serial '\Device\VCP0'"))
            {
                RecordingGui gui = RecordingGui.run("EmbroideryModuleNG", image, CommunicationPort.getSerialComPort(lunaLoader.Location, "Aurora"), true);
                Assert.False(gui.Successful);
                Assert.Contains("Error message: Device Code Mismatch Error", gui.FinishMessage);
            }
            using (StandIn largerRom = new StandIn(@"boot 1i51 128 2048 serial '\Device\VCP0'"))
            {
                RecordingGui gui = RecordingGui.run("EmbroideryModuleNG", image, CommunicationPort.getSerialComPort(largerRom.Location, "Aurora"), true);
                Assert.Equal("an error occurred while checking sums of mcu and data file", gui.FinishMessage);
                Assert.Contains("checksum error by checking sum of mcu and sum of file", gui.Messages.Last());
            }
            // a new pseudo-terminal with nothing on its other side
            RecordingGui silent = RecordingGui.run("EmbroideryModuleNG", image, CommunicationPort.getSerialComPort("/dev/ptmx", "Aurora"), true);
            // With no answer, the update ends during baud-rate adjustment with a timeout.
            Assert.Equal("device does not answer", silent.FinishMessage);
            Assert.StartsWith("A timeout occurred while ajusting baudrate with return value. Is the device connected?", silent.Messages.Last());
        }
    }
}
