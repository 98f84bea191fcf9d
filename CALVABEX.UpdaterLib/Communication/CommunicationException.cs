using System;

namespace CALVABEX.UpdaterLib.Communication
{
    /// <summary>
    /// Carries the port that failed so the caller can name it in its report.
    /// </summary>
    class CommunicationException : Exception
    {
        private CommunicationPort mode;

        public CommunicationException(string message, CommunicationPort mode)
            : base(message)
        {
            this.mode = mode;
        }

        public CommunicationPort Mode
        {
            get { return this.mode; }
        }
    }
}
