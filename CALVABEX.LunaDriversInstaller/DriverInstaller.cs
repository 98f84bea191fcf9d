using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CALVABEX.LunaDriversInstaller
{
    /// <summary>
    /// RunInstaller(true) lets installer tools find this class and run it during setup.
    /// </summary>
    [RunInstaller(true)]
    public class DriverInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;

        public DriverInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the base install first, then tries to set up two driver packages in turn,
        /// collecting every problem into one message that is shown at the end.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // The driver INF paths are built from the folder that holds the executing assembly, so
            // the drivers subfolder has to sit beside it.
            String path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            String inf_path, inf_folder;
            String distination = "";
            bool success;
            Boolean result;
            // Each failure is appended here; if it stays empty, no message box is shown.
            string errorMsg = "";
            uint err = 0;

            inf_path = path + @"\drivers\5Series_Boot_Mode\CALVABEX_5_Series.inf";
            inf_folder = path + @"\drivers\5Series_Boot_Mode\";

            if (!System.IO.File.Exists(inf_path))
            {
                errorMsg = errorMsg + "luna boot driver is not at: \n" + inf_path;
            }
            // A missing INF is recorded, but the copy is still attempted, so one missing file can
            // produce two messages.
            success = CALVABEX.Driver.Utils.SetupCopyOEMInf(inf_path, inf_folder, 1, 0, ref distination, 0, ref err, ref distination);
            // The Win32 error code is read straight after the call, before any other call can
            // overwrite it.
            Int32 lastError = Marshal.GetLastWin32Error();
            if (!success)
            {
                errorMsg = errorMsg + "\nluna bootmode driver installation failed: " + lastError;
            }

            inf_path = path + @"\drivers\5Series_CDC\CDC_CALVABEX_B5xx.inf";
            inf_folder = path + @"\drivers\5Series_CDC\";

            if (!System.IO.File.Exists(inf_path))
            {
                errorMsg = errorMsg + "\nluna userdriver is not at: \n" + inf_path;
            }
            result = CALVABEX.Driver.Utils.SetupCopyOEMInf(inf_path, inf_folder, 1, 0, ref distination, 0, ref err, ref distination);

            Int32 lastError1 = Marshal.GetLastWin32Error();
            if (!result)
            {
                errorMsg = errorMsg + "\nluna cdc driver installation failed: " + lastError1;
            }
            if (errorMsg != "")
            {
                MessageBox.Show(errorMsg, "Luna drivers", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            // When the OS major version is 5, an extra DriverTipXp dialog opens modally, and
            // Install does not return until the user closes it.
            if (Environment.OSVersion.Version.Major == 5)//this is winxp
            {
                DriverTipXp driverTipXp = new DriverTipXp();
                driverTipXp.ShowDialog();
            }
             
        }

        /// <summary>
        /// Disposes the container created in InitializeComponent, but only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }//public class DriverInstaller : Installer 
}
