/*
 * Runs a device's command list, built by CommandFactory for an update or an information request,
 * one command at a time, and reports progress, decoded replies, errors and the final result to the
 * IUpdaterGUI given to the constructor. update and information both call extract, which walks the
 * array in order and sets the progress bar before each command. Any non-empty reply is passed to
 * CommandFactory.translateInformation together with the bytes that were sent. The first exception
 * ends the run: it becomes a user message and an expert message with the sent bytes in hex,
 * followed by finishHandler(false, ...). CommandFactory.selectMCU must be called first, because
 * the factory's static instance is set only there.
 */
using System;
using CALVABEX.UpdaterLib.FirmwareHandling;
using CALVABEX.UpdaterLib.Exceptions;
using CALVABEX.UpdaterLib.Communication;

namespace CALVABEX.UpdaterLib
{
    /// <summary>
    /// After getting instance from CommandFactory and picking out all commands from
    /// Array of commands, the commands are sent to device.
    /// </summary>
    public class CommandExecutor
    {
        /// <summary>
        /// The GUI whose Invoke method receives every progress, message and result callback from
        /// this class.
        /// </summary>
        IUpdaterGUI updaterGui;
        /// <summary>
        /// These delegates are built once in the constructor over the GUI's methods and reused for
        /// every Invoke call.
        /// </summary>
        private WriteMessageDelegate writeDelegate;
        private SetProgressBarDelegate setDelegate;
        private FinishHandlerDelegate finishHandlerDelegate;
        private InformationReceivedDelegate informationDelegate;

        /// <summary>
        /// updaterGui must not be null, because its methods are bound to the delegates here.
        /// </summary>
        public CommandExecutor(IUpdaterGUI updaterGui)
        {
            this.updaterGui = updaterGui;
            this.setDelegate = new SetProgressBarDelegate(updaterGui.setProgressbar);
            this.writeDelegate = new WriteMessageDelegate(updaterGui.writeMessage);
            this.finishHandlerDelegate = new FinishHandlerDelegate(updaterGui.finishHandler);
            this.informationDelegate = new InformationReceivedDelegate(updaterGui.informationReceived);
        }

        /// <summary>
        /// The object parameter is never read; the void(object) signature matches the WaitCallback
        /// delegate shape.
        /// </summary>
        public void update(object state)
        {
            writeMessage("generate commands for update", "");
            extract(CommandFactory.getUpdateCommands());
        }

        public void information(object state)
        {
            writeMessage("generate commands for information", "");
            extract(CommandFactory.getInformationCommands());
        }

        private void extract(Command[] commands)
        {
            writeMessage("Start update process", "" + commands.Length + " commands");
            // With 4 commands this is 25.0, so the bar shows 0, 25, 50 and 75 before each command;
            // with 3 it is 33.33 and the int cast gives 0, 33 and 66. An empty array makes this
            // infinity, but the loop then never runs and the run is reported as successful with 0
            // commands.
            double percentPerCommand = 100.0 / commands.Length;
            for (int i = 0; i < commands.Length; i++)
            {
                setProgressBar((int)(i * percentPerCommand));
                try
                {
                    byte[] information = commands[i].execute();
                    // Commands that only confirm return an empty array and report nothing; only
                    // replies that carry data are translated and shown.
                    if (information.Length > 0)
                    {
                        // Commands other than CommunicationCommand have no SendData, so the
                        // request passed to translation is then a single zero byte.
                        byte[] request = new byte[1];
                        if (commands[i] is CommunicationCommand)
                            request = (commands[i] as CommunicationCommand).SendData;
                        informationReceived(request, information);
                    }
                }
                catch (CommandTimeoutException ex)
                {
                    // Timeout and unexpected-response exceptions derive from CommandException, so
                    // their catches must stay above the CommandException catch, which would
                    // otherwise take them. Each catch reports once and returns, so the first
                    // failing command ends the run and no later commands are sent.
                    string userMessage = "";
                    userMessage += "A timeout occurred while " + ex.CommandDescription;
                    userMessage += ". Is the device connected?";

                    string expertMessage = "";
                    // {0:X2} prints the command byte as two hex digits, so 0x5 becomes 05;
                    // BitConverter.ToString gives dash-separated pairs such as 05-1A-FF.
                    expertMessage += "Sendcommand: " + String.Format("{0:X2}", ex.Command) + "\n";
                    expertMessage += "Send data: " + BitConverter.ToString(ex.SendData);

                    writeMessage(userMessage, expertMessage);
                    finishHandler(false, "device does not answer");
                    return;
                }
                catch (CommandErrorReceivedException ex)
                {
                    string userMessage = "";
                    userMessage += "the device sent back an error while " + ex.CommandDescription;
                    string expertMessage = "";
                    expertMessage += "Sendcommand: " + String.Format("{0:X2}", ex.Command) + "\n";
                    expertMessage += "Send data: " + BitConverter.ToString(ex.SendData) + "\n";
                    // The error code read after the device's error marker is shown in hex and
                    // translated by the selected device factory.
                    expertMessage += "Error code: " + String.Format("{0:X2}", ex.ErrorCode) + "\n";
                    expertMessage += "Error message: " + CommandFactory.getErrorString(ex.ErrorCode);

                    writeMessage(userMessage, expertMessage);
                    finishHandler(false, "device sent back an error\n" + expertMessage);
                    return;
                }
                catch (CommandUnexpectedResponseException ex)
                {
                    string userMessage = "";
                    userMessage += "the device sent back an unexpeced response while " + ex.CommandDescription;
                    userMessage += ". have you chosen the correct device?";

                    string expertMessage = "";
                    expertMessage += "Sendcommand: " + String.Format("{0:X2}", ex.Command) + "\n";
                    expertMessage += "Send data: " + BitConverter.ToString(ex.SendData) + "\n";
                    expertMessage += "received byte: " + String.Format("{0:X2}", ex.ReceivedByte) + "\n";
                    // The unexpected byte is also passed through getErrorString and shown as a
                    // possible error.
                    expertMessage += "possible error: " + CommandFactory.getErrorString(ex.ReceivedByte);
                    writeMessage(userMessage, expertMessage);
                    finishHandler(false, "device sent back unexpected answer");
                    return;
                }
                catch (CommandException ex)
                {
                    string userMessage = "";
                    userMessage += "an error occurred while " + ex.CommandDescription;

                    string expertMessage = "";
                    expertMessage += ex.Message + "\n";
                    expertMessage += "Sendcommand: " + String.Format("{0:X2}", ex.Command) + "\n";
                    expertMessage += "Send data: " + BitConverter.ToString(ex.SendData);
                    writeMessage(userMessage, expertMessage);
                    finishHandler(false, userMessage);
                    return;
                }
                catch (Exception ex)
                {
                    string userMessage = "";
                    // Exceptions outside the CommandException family carry no command description,
                    // so the failing command's own Description is used.
                    userMessage += ("Error occurred while the updater was " + commands[i].Description + "\n");

                    string expertMessage = "";
                    expertMessage += ex.GetType().ToString() + "\n";
                    expertMessage += ex.Message;
                    writeMessage(userMessage, expertMessage);
                    finishHandler(false, userMessage);
                    return;
                }
            }

            // This is reached only when every command has run without an exception.
            writeMessage("Update process successful", commands.Length.ToString() + " commands");
            finishHandler(true, "update finished sucessfully");
        }

        private void writeMessage(string userMessage, string expertMessage)
        {
            // Every GUI callback goes to updaterGui.Invoke as a delegate with its arguments in an
            // object array, rather than being called directly.
            updaterGui.Invoke(writeDelegate, new object[] { userMessage, expertMessage });
        }

        private void setProgressBar(int percent)
        {
            updaterGui.Invoke(setDelegate, new object[] { percent });
        }

        private void finishHandler(bool successful, string message)
        {
            updaterGui.Invoke(finishHandlerDelegate, new object[] { successful, message });
        }

        private void informationReceived(byte[] request, byte[] information)
        {
            // Translation happens before Invoke, so the GUI receives only the readable strings
            // produced by the selected device factory.
            string[] translatedInformation = CommandFactory.translateInformation(request, information);
            updaterGui.Invoke(informationDelegate, new object[] { translatedInformation });
        }

        //delegates
        private delegate void WriteMessageDelegate(string userMessage, string expertMessage);
        /// <summary>
        /// These signatures match the IUpdaterGUI methods bound in the constructor.
        /// </summary>
        private delegate void SetProgressBarDelegate(int percent);
        private delegate void FinishHandlerDelegate(bool successful, string message);
        private delegate void InformationReceivedDelegate(string[] information);
    }
}
