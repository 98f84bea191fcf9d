// Stand-in for the machine: the sewing computer's BSR link and the MCU boot loader of the embroidery
// module and the 5 Series, reached over a serial line (a pseudo-terminal registered in
// HKLM\HARDWARE\DEVICEMAP\SERIALCOMM) or over the USB bus stand-in (loopback TCP and a file VVVV_PPPP
// in the folder USB_STANDIN_BUS). It runs until its standard input closes, then removes its registration.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace SewingComputer
{
    class Program
    {
        static int Main(string[] args)
        {
            int link = args.Length > 0 && args[0] == "boot" ? 4 : 5;
            if (args.Length != link + (args.Length > link && args[link] == "usb" ? 3 : 2) || (args[0] != "boot" && args[0] != "bsr"))
            {
                Console.Error.WriteLine("usage: SewingComputer.exe boot <deviceCode> <blockSize> <romSize> | bsr <version(5)> <bootloader(4)> <hardware(4)> <application(4)>");
                Console.Error.WriteLine("                          then serial <SERIALCOMM value name> | usb <VID hex> <PID hex>");
                return 2;
            }
            Machine machine = args[0] == "boot" ? (Machine)new BootLoader(args[1], int.Parse(args[2]), int.Parse(args[3])) : new BsrLink(args.Skip(1).Take(4).ToArray());
            Action unregister;
            if (args[link] == "serial")
                unregister = serveSerial(machine, args[link + 1]);
            else
                unregister = serveUsb(machine, Convert.ToInt32(args[link + 1], 16).ToString("X4") + "_" + Convert.ToInt32(args[link + 2], 16).ToString("X4"));
            Console.Out.Flush();
            Console.In.ReadToEnd();
            unregister();
            return 0;
        }

        [DllImport("libc")] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int open(string path, int flags);
        [DllImport("libc")] static extern int read(int fd, byte[] buffer, int count);
        [DllImport("libc")] static extern int write(int fd, byte[] buffer, int count);

        /// <summary>
        /// Opens a pseudo-terminal in raw mode, registers its path and serves its master side.
        /// </summary>
        static Action serveSerial(Machine machine, string valueName)
        {
            const int O_RDWR = 2, O_NOCTTY = 0x100;
            int master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new IOException("no pseudo-terminal: " + Marshal.GetLastWin32Error());
            string path = Marshal.PtrToStringAnsi(ptsname(master));
            // holding the slave side open keeps the master readable while the port is closed
            open(path, O_RDWR | O_NOCTTY);
            Process.Start(new ProcessStartInfo("stty", "-F " + path + " raw -echo") { UseShellExecute = false }).WaitForExit();
            byte[] one = new byte[1];
            start(() => machine.serve(() => read(master, one, 1) == 1 ? one[0] : -1, answer => write(master, answer, answer.Length)));
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM");
            key.SetValue(valueName, path);
            key.Flush();
            Console.WriteLine(machine + " on serial " + valueName + " at " + path);
            return () =>
            {
                key.DeleteValue(valueName, false);
                key.Flush();
            };
        }

        /// <summary>
        /// Listens on loopback and attaches its file on the USB bus.
        /// </summary>
        static Action serveUsb(Machine machine, string ids)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            start(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    NetworkStream stream = client.GetStream();
                    start(() => machine.serve(stream.ReadByte, answer => stream.Write(answer, 0, answer.Length)));
                }
            });
            string bus = Environment.GetEnvironmentVariable("USB_STANDIN_BUS") ?? Path.Combine(Path.GetTempPath(), "usb-standin-bus");
            string file = Path.Combine(bus, ids);
            Directory.CreateDirectory(bus);
            File.WriteAllText(file + ".new", "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            File.Move(file + ".new", file);
            Console.WriteLine(machine + " on usb " + ids + " at " + File.ReadAllText(file) + " in " + bus);
            return () => File.Delete(file);
        }

        static void start(ThreadStart work)
        {
            Thread thread = new Thread(work);
            thread.IsBackground = true;
            thread.Start();
        }
    }

    /// <summary>
    /// Answers the bytes a host sends; each answer goes out in one write.
    /// </summary>
    abstract class Machine
    {
        public void serve(Func<int> next, Action<byte[]> write)
        {
            try
            {
                while (true)
                {
                    byte[] answer;
                    int first = next();
                    if (first < 0)
                        return;
                    lock (this)
                        answer = this.answer((byte)first, next);
                    if (answer.Length > 0)
                        write(answer);
                }
            }
            catch (IOException)
            {
                // the host went away
            }
        }

        protected abstract byte[] answer(byte first, Func<int> next);

        protected static byte[] read(Func<int> next, int count)
        {
            byte[] data = new byte[count];
            for (int i = 0; i < count; i++)
            {
                int value = next();
                if (value < 0)
                    throw new EndOfStreamException();
                data[i] = (byte)value;
            }
            return data;
        }
    }

    /// <summary>
    /// MCU boot loader: bit-rate adjustment, device and clock selection, block programming and sum inquiry.
    /// </summary>
    class BootLoader : Machine
    {
        private string deviceCode;
        private int blockSize;
        private byte[] rom;
        private int zerosInARow;

        public BootLoader(string deviceCode, int blockSize, int romSize)
        {
            this.deviceCode = deviceCode;
            this.blockSize = blockSize;
            this.rom = Enumerable.Repeat((byte)0xFF, romSize).ToArray();
        }

        public override string ToString()
        {
            return "boot loader " + this.deviceCode;
        }

        protected override byte[] answer(byte first, Func<int> next)
        {
            this.zerosInARow = first == 0x00 ? this.zerosInARow + 1 : 0;
            switch (first)
            {
                case 0x00:
                    if (this.zerosInARow < 3)
                        return new byte[0];
                    this.zerosInARow = 0;
                    return new byte[] { 0x00 };
                case 0x55:
                    return new byte[] { 0xE6 };
                case 0x10:
                case 0x11:
                case 0x3F:
                    byte length = read(next, 1)[0];
                    byte[] frame = new byte[] { first, length }.Concat(read(next, length + 1)).ToArray();
                    if (frame.Sum(b => b) % 256 != 0)
                        return new byte[] { (byte)(first | 0x80), 0x11 };
                    if (first == 0x10 && Encoding.ASCII.GetString(frame, 2, length) != this.deviceCode)
                        return new byte[] { 0x90, 0x21 };
                    return new byte[] { 0x06 };
                case 0x06:
                case 0x40:
                case 0x43:
                case 0x4C:
                case 0x4D:
                    return new byte[] { 0x06 };
                case 0x50:
                    return program(next);
                case 0x4B:
                    uint sum = (uint)this.rom.Sum(b => (long)b);
                    byte[] reply = { 0x5B, 0x04, (byte)(sum >> 24), (byte)(sum >> 16), (byte)(sum >> 8), (byte)sum, 0 };
                    reply[6] = (byte)(256 - reply.Sum(b => b) % 256);
                    return reply;
                default:
                    return new byte[0];
            }
        }

        private byte[] program(Func<int> next)
        {
            byte[] address = read(next, 4);
            uint start = (uint)(address[0] << 24 | address[1] << 16 | address[2] << 8 | address[3]);
            bool end = start == 0xFFFFFFFF;
            byte[] data = read(next, end ? 0 : this.blockSize);
            byte sum = read(next, 1)[0];
            if ((0x50 + address.Sum(b => b) + data.Sum(b => b) + sum) % 256 != 0)
                return new byte[] { 0xD0, 0x11 };
            if (end)
            {
                using (SHA256 sha = SHA256.Create())
                    Console.WriteLine("programming ended, ROM SHA-256 " + BitConverter.ToString(sha.ComputeHash(this.rom)).Replace("-", ""));
                return new byte[] { 0x06 };
            }
            if (start % this.blockSize != 0 || start + this.blockSize > this.rom.Length)
                return new byte[] { 0xD0, 0x2A };
            Array.Copy(data, 0, this.rom, start, this.blockSize);
            return new byte[] { 0x06 };
        }
    }

    /// <summary>
    /// BSR link of the sewing computer: connect and version queries.
    /// </summary>
    class BsrLink : Machine
    {
        private static readonly byte[] connect = { 0x30, 0x31, 0x32, 0x33, 0x34, 0x35 };
        private static readonly byte[] version = { 0x33, 0x2A, 0x30, 0x30, 0x30 };
        private string[] versions;
        private bool connected;

        public BsrLink(string[] versions)
        {
            this.versions = versions;
        }

        public override string ToString()
        {
            return "sewing computer " + this.versions[0];
        }

        protected override byte[] answer(byte first, Func<int> next)
        {
            switch (first)
            {
                case 0x29:
                    byte[] rest = read(next, 1);
                    rest = rest.Concat(read(next, rest[0] == 0x30 ? 5 : rest[0] == 0x33 ? 4 : 0)).ToArray();
                    if (rest.SequenceEqual(version))
                        return new byte[] { 0x2A }.Concat(Encoding.ASCII.GetBytes(this.versions[0])).ToArray();
                    if (!rest.SequenceEqual(connect))
                        return new byte[0];
                    if (this.connected)
                        return new byte[] { 0x70 };
                    this.connected = true;
                    return new byte[] { 0x06, 0x00 };
                case 0x42:
                    return new byte[] { first }.Concat(Encoding.ASCII.GetBytes(this.versions[1])).ToArray();
                case 0x48:
                    return new byte[] { first }.Concat(Encoding.ASCII.GetBytes(this.versions[2])).ToArray();
                case 0x45:
                    return new byte[] { first }.Concat(Encoding.ASCII.GetBytes(this.versions[3])).ToArray();
                default:
                    return new byte[0];
            }
        }
    }
}
