using System.Drawing;
using System.Windows.Forms;

namespace AMP1_16_M.Dialogs
{
    /// <summary>
    /// A small window that shows the progress of a file transfer: ToolBar is its title,
    /// DisplayText its message.
    /// </summary>
    public class UpdateAppFTP : Form
    {
        private readonly Label lblDisplayText = new Label();

        public UpdateAppFTP()
        {
            this.ClientSize = new Size(360, 70);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            lblDisplayText.Dock = DockStyle.Fill;
            lblDisplayText.TextAlign = ContentAlignment.MiddleCenter;
            this.Controls.Add(lblDisplayText);
        }

        public string ToolBar
        {
            get { return this.Text; }
            set { this.Text = value; }
        }

        public string DisplayText
        {
            get { return lblDisplayText.Text; }
            set { lblDisplayText.Text = value; }
        }
    }
}
