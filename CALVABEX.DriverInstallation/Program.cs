/*
 * Walks the user through putting the sewing computer into boot mode, then looks up its USB device
 * identifier and installs the bundled boot-mode driver for it, reporting the result in a message
 * box. The instructions come first because the lookup runs as soon as the box is dismissed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using CALVABEX.UsbHandlerLibrary;

namespace CALVABEX.DriverInstallation
{
    class Program
    {
        static void Main(string[] args)
        {
            // display initial message box
            MessageBox.Show("1. Connect the 5 Series sewing computer over USB" + "\n" +
                "2. Keep the Needle stop position and the Start sewing buttons pressed while switching the sewing computer on" + "\n" +
                "3. Press \"OK\"", "5 Series driver bootmode", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

            // The driver path is built from the executable's own folder, not the working
            // directory, so the drivers folder must sit beside the program.
            string assemblyFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string deviceIdentifier = UsbInfoHandler.getInstance().getDeviceIdentifyString("5Series");

            // If the identifier is empty, the program ends without any further message.
            if (!deviceIdentifier.Equals(""))
            {
                // compute full driver path
                string driverPath = Path.Combine(Path.Combine(assemblyFolderPath, "drivers\\5Series_Boot_Mode\\"), "CALVABEX_5_Series.inf");

                bool rebootRequired;
                // A zero window handle passes no parent window to the driver update call.
                if (Driver.Utils.UpdateDriverForPlugAndPlayDevices(new IntPtr(0), deviceIdentifier, driverPath, 1, out rebootRequired))
                {
                    MessageBox.Show("5 Series driver installation was successful", "5 Series driver", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }
                else
                {
                    MessageBox.Show("5 Series driver installation failed.\nIs the sewing computer connected and turned on in boot mode?", "5 Series driver", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }
            }
        }
    }
}
