using System;
using System.Drawing;
using System.Windows.Forms;
namespace NETCFFolderDialog
{
    /// <summary>
    /// Asks for the name of a new folder. One instance is shown again each time, so the name box is
    /// cleared whenever it is shown.
    /// </summary>
    class FolderDialog : Form
    {
        internal TextBox name = new TextBox();
        internal Button ok = new Button();
        internal Button cancel = new Button();

        public FolderDialog()
        {
            Text = "New folder";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(240, 64);
            name.SetBounds(8, 8, 224, 20);
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(76, 36, 75, 23);
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(157, 36, 75, 23);
            Controls.AddRange(new Control[] { name, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            VisibleChanged += delegate { if (Visible) name.Text = string.Empty; };
        }

        public string FolderName
        {
            get
            {
                return name.Text;
            }
        }
    }
}
