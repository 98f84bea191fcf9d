namespace CALVABEX.UsbHandlerLibrary
{
    /// <summary>
    /// Container for device information.
    /// </summary>
    internal class CALVABEXDevice
    {
        /// <summary>
        /// Values are set once in the constructor and only exposed through getters, so an instance
        /// never changes after creation.
        /// </summary>
        private string title;
        private int vid;
        private int pid;

        /// <summary>
        /// Constructor to create a new device container.
        /// </summary>
        /// <param name="title">Name of the device.</param>
        /// <param name="vid">USB vendor ID of the CALVABEX machine.</param>
        /// <param name="pid">USB product ID of the CALVABEX machine.</param>
        public CALVABEXDevice(string title, int vid, int pid)
        {
            // Title is the key used for name lookups; several entries may share one title with
            // different VID/PID pairs.
            this.title = title;
            this.vid = vid;
            this.pid = pid;
        }

        /// <summary>
        /// Device name.
        /// </summary>
        public string Title
        {
            get { return title; }
        }

        /// <summary>
        /// USB vendor ID.
        /// </summary>
        public int Vid
        {
            get { return vid; }
        }

        /// <summary>
        /// USB product ID.
        /// </summary>
        public int Pid
        {
            get { return pid; }
        }
    }
}
