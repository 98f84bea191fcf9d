using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using CALVABEX.UpdaterLib;
using CALVABEX.UpdaterLib.Communication;
using Xunit;

namespace CALVABEX.Tests
{
    /// <summary>
    /// Runs the SewingComputer stand-in until it is disposed.
    /// </summary>
    class StandIn : IDisposable
    {
        public static readonly string Folder = Path.GetDirectoryName(typeof(StandIn).Assembly.Location);
        private Process process;

        public StandIn(string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, "SewingComputer.exe") + "\" " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            this.process = Process.Start(start);
            string where = this.process.StandardOutput.ReadLine();
            this.Location = where.Substring(where.LastIndexOf(' ') + 1);
        }

        /// <summary>
        /// Last word of the line where the stand-in tells where it is: the pty of a serial link.
        /// </summary>
        public string Location { get; private set; }

        /// <summary>
        /// Stops the stand-in and returns what it printed after its first line.
        /// </summary>
        public string stop()
        {
            this.process.StandardInput.Close();
            string printed = this.process.StandardOutput.ReadToEnd();
            this.process.WaitForExit();
            return printed;
        }

        public void Dispose()
        {
            if (!this.process.HasExited)
                this.stop();
        }
    }

    /// <summary>
    /// Caller of the updater that records what it reports, on the caller's thread.
    /// </summary>
    class RecordingGui : IUpdaterGUI
    {
        public List<int> Progress = new List<int>();
        public List<string> Messages = new List<string>();
        public List<string> Information = new List<string>();
        public bool? Successful;
        public string FinishMessage;

        /// <summary>
        /// Selects the MCU and runs its update or information commands, then closes the port.
        /// </summary>
        public static RecordingGui run(string mcuName, byte[] firmwareData, CommunicationPort port, bool update)
        {
            Assert.True(CommandFactory.selectMCU(mcuName, firmwareData, port));
            RecordingGui gui = new RecordingGui();
            CommandExecutor executor = new CommandExecutor(gui);
            if (update)
                executor.update(null);
            else
                executor.information(null);
            port.close();
            return gui;
        }

        public void setProgressbar(int percent) { this.Progress.Add(percent); }
        public void writeMessage(string userMessage, string expertMessage) { this.Messages.Add(userMessage + "\n" + expertMessage); }
        public void finishHandler(bool successful, string message) { this.Successful = successful; this.FinishMessage = message; }
        public void informationReceived(string[] information) { this.Information.Add(string.Join(": ", information)); }
        public bool InvokeRequired { get { return false; } }
        public object Invoke(Delegate method, object[] args) { return method.DynamicInvoke(args); }
        public IAsyncResult BeginInvoke(Delegate method, object[] args) { throw new NotSupportedException(); }
        public object EndInvoke(IAsyncResult result) { throw new NotSupportedException(); }
    }
}
