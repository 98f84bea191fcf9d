/*
 * Callback surface the updater reports to: progress percent, messages, completion and received
 * device information. Because it extends ISynchronizeInvoke, calls can be marshalled onto the
 * implementer's own thread.
 */
using System.ComponentModel;

namespace CALVABEX.UpdaterLib
{
    public interface IUpdaterGUI : ISynchronizeInvoke
    {
        void setProgressbar(int percent);
        void writeMessage(string userMessage, string expertMessage);
        void finishHandler(bool successful, string message);
        void informationReceived(string[] information);
    }
}
