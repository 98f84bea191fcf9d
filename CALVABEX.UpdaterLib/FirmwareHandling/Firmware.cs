/*
 * Serializable value pairing a device name and version string with raw firmware bytes.
 */
using System;

namespace CALVABEX.UpdaterLib.FirmwareHandling
{   
    [Serializable]
    public struct Firmware
    {
        public string device;
        public string version;
        public byte[] data;
    }
}
