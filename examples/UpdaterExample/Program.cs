/*
 * Waits until the USB notifier reports a machine, selects the named MCU with the firmware and that
 * port, and runs an update or an information query through CommandExecutor. The Program instance
 * is its own IUpdaterGUI, so progress, messages and results go to the console. finishHandler
 * stores the outcome that becomes the exit code: 0 for success, 1 for failure, and 2 for bad
 * arguments or an unknown MCU.
 */
using System;
using System.ComponentModel;
using System.Threading;
using CALVABEX.UpdaterLib;
using CALVABEX.UpdaterLib.Communication;
using CALVABEX.UpdaterLib.FirmwareHandling;
using CALVABEX.UsbHandlerLibrary;

namespace UpdaterExample
{
    /// <summary>
    /// Console caller of the updater: finds the connected machine and updates it or asks it for its versions.
    /// </summary>
    class Program : IUpdaterGUI
    {
        /// <summary>
        /// Only finishHandler sets this, so it stays false if that handler is never called, and
        /// Main then exits with 1.
        /// </summary>
        private bool successful;

        static int Main(string[] args)
        {
            // A mode and an MCU name are both required, and the mode must be update or
            // information; anything else prints the usage and exits with 2.
            if (args.Length < 2 || (args[0] != "update" && args[0] != "information"))
            {
                Console.Error.WriteLine("usage: UpdaterExample.exe update|information <MCU name> [firmware file] [rom size]");
                Console.Error.WriteLine("MCU names: " + string.Join(", ", CommandFactory.getMCUList()));
                return 2;
            }
            CommunicationPort port = null;
            // A ManualResetEvent stays set, so a handler that fires before WaitOne still lets Main
            // through.
            ManualResetEvent connected = new ManualResetEvent(false);
            UsbDeviceConnectedNotifyer notifyer = UsbDeviceConnectedNotifyer.getInstance();
            notifyer.CALVABEXDeviceConnected += found =>
            {
                port = found;
                connected.Set();
            };
            notifyer.SeveralCALVABEXDevicesConnected += found =>
            {
                Console.WriteLine(found.Length + " devices connected, taking the first");
                port = found[0];
                connected.Set();
            };
            // If no handler has set port by the time forceCheck returns, the hint is printed, and
            // WaitOne then blocks until a later connection raises one of the events.
            notifyer.forceCheck();
            if (port == null)
                Console.WriteLine("no device connected, waiting for one");
            connected.WaitOne();
            Console.WriteLine("device: " + port.DeviceName);

            // Firmware is read only when both a file and a ROM size are given; with exactly three
            // arguments the file is ignored and an empty array is passed, and int.Parse throws on
            // a non-numeric size.
            byte[] firmwareData = args.Length > 3 ? FirmwareFactory.getFirmwareData(args[2], int.Parse(args[3])) : new byte[0];
            if (!CommandFactory.selectMCU(args[1], firmwareData, port))
            {
                Console.Error.WriteLine("unknown MCU " + args[1]);
                return 2;
            }
            Program gui = new Program();
            CommandExecutor executor = new CommandExecutor(gui);
            if (args[0] == "update")
                executor.update(null);
            else
                executor.information(null);
            port.close();
            return gui.successful ? 0 : 1;
        }

        public void setProgressbar(int percent)
        {
            Console.WriteLine("progress " + percent + " %");
        }

        public void writeMessage(string userMessage, string expertMessage)
        {
            // An empty expert message adds nothing; otherwise it is appended in brackets with its
            // line breaks turned into "; ", so the two lines a and b give " [a; b]".
            Console.WriteLine(userMessage + (expertMessage == "" ? "" : " [" + expertMessage.Replace("\n", "; ") + "]"));
        }

        public void finishHandler(bool successful, string message)
        {
            this.successful = successful;
            Console.WriteLine((successful ? "finished: " : "failed: ") + message);
        }

        public void informationReceived(string[] information)
        {
            Console.WriteLine(string.Join(": ", information));
        }

        // the callbacks run on the caller's thread
        public bool InvokeRequired
        {
            get { return false; }
        }

        public object Invoke(Delegate method, object[] args)
        {
            // Runs the callback synchronously on the current thread; the asynchronous pair below
            // is not supported.
            return method.DynamicInvoke(args);
        }

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            throw new NotSupportedException();
        }

        public object EndInvoke(IAsyncResult result)
        {
            throw new NotSupportedException();
        }
    }
}
