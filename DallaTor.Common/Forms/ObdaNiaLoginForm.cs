using System.Windows.Forms;

namespace DallaTor.Common.Forms
{
    /// <summary>
    /// Asks for the cloud account's user name and password
    /// </summary>
    public class ObdaNiaLoginForm : Form
    {
        private readonly TextBox usernameBox = new TextBox { Name = "usernameBox", Left = 100, Top = 12, Width = 200 };
        private readonly TextBox passwordBox = new TextBox { Name = "passwordBox", Left = 100, Top = 42, Width = 200, UseSystemPasswordChar = true };

        public string Username => usernameBox.Text;

        public string Password
        {
            get { return passwordBox.Text; }
            set { passwordBox.Text = value; }
        }

        public ObdaNiaLoginForm()
        {
            Text = "ObdaNia Login";
            ClientSize = new System.Drawing.Size(320, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            var ok = new Button { Name = "okButton", Text = "OK", Left = 144, Top = 74, DialogResult = DialogResult.OK };
            var cancel = new Button { Name = "cancelButton", Text = "Cancel", Left = 225, Top = 74, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "User name", Left = 12, Top = 15, Width = 85 }, usernameBox,
                new Label { Text = "Password", Left = 12, Top = 45, Width = 85 }, passwordBox, ok, cancel
            });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
