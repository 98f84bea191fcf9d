/*
 * Exception that carries its message together with the CommunicationPort involved, so a handler
 * can read which port failed through Port.
 */
using System;

namespace CALVABEX.UpdaterLib.Communication
{
    class CommunicationException : Exception
    {
        private CommunicationPort port;

        public CommunicationException(string message, CommunicationPort port)
            : base(message)
        {
            this.port = port;
        }

        public CommunicationPort Port
        {
            get { return this.port; }
        }
    }
}
