/*
 * Builds a modal tip window in code: one label holding the wizard steps and one OK button, placed
 * at fixed pixel positions in a dialog that cannot be resized.
 */
using System.Windows.Forms;

namespace CALVABEX.LunaDriversInstaller
{
    /// <summary>
    /// Tells the user on Windows XP how to let the Found New Hardware wizard install the copied driver.
    /// </summary>
    public class DriverTipXp : Form
    {
        public DriverTipXp()
        {
            Label tip = new Label();
            tip.Text = "The CALVABEX drivers have been copied to this computer.\n\n" +
                "When the Found New Hardware wizard opens after the sewing computer is connected:\n" +
                "1. Answer \"No, not this time\" to the question about Windows Update.\n" +
                "2. Choose \"Install the software automatically\".\n" +
                "3. Click \"Finish\" when the wizard is done.";
            tip.SetBounds(12, 12, 400, 110);
            Button ok = new Button();
            ok.Text = "OK";
            // With this set, a click closes a dialog opened by ShowDialog, which then returns OK.
            ok.DialogResult = DialogResult.OK;
            // The right edge 337 + 75 = 412 matches the label's 12 + 400, and the top 130 lies
            // below the label's bottom at 122.
            ok.SetBounds(337, 130, 75, 25);
            this.Text = "5 Series driver";
            this.ClientSize = new System.Drawing.Size(424, 167);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.AcceptButton = ok;
            this.Controls.Add(tip);
            this.Controls.Add(ok);
        }
    }
}
