using System;
using System.Drawing;
using System.Windows.Forms;
using Seagull.Framework.Utility;

namespace Seagull.Data.CommonDialogs.Utility
{
    /// <summary>
    /// The common dialogs the data layer shows.
    /// </summary>
    public static class CommonDialogsHelper
    {
        /// <summary>
        /// Asks for the user name and password of a database.
        /// </summary>
        /// <param name="owner">The window that owns the dialog (may be zero).</param>
        /// <param name="database">The database name shown.</param>
        /// <param name="server">The server name shown.</param>
        /// <param name="passwordOnly">True to ask only for the password.</param>
        /// <returns>The encrypted credentials (user name and password joined by U+0001), or null when cancelled.</returns>
        public static string ShowLoginCredentialsDialog(IntPtr owner, string database, string server, bool passwordOnly)
        {
            using (Form form = new Form())
            {
                form.Name = "LoginCredentialsDialog";
                form.Text = "Database Login";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
                form.ClientSize = new Size(320, 150);

                Label target = new Label { Text = string.Format("{0} {1}", server, database).Trim(), Location = new Point(10, 10), AutoSize = true };
                Label userLabel = new Label { Text = "User name:", Location = new Point(10, 43), AutoSize = true, Visible = !passwordOnly };
                TextBox userName = new TextBox { Name = "userName", Location = new Point(100, 40), Width = 210, Visible = !passwordOnly };
                Label passwordLabel = new Label { Text = "Password:", Location = new Point(10, 73), AutoSize = true };
                TextBox password = new TextBox { Name = "password", Location = new Point(100, 70), Width = 210, UseSystemPasswordChar = true };
                Button ok = new Button { Name = "ok", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(150, 110) };
                Button cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 110) };
                form.Controls.AddRange(new Control[] { target, userLabel, userName, passwordLabel, password, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                IWin32Window ownerWindow = owner == IntPtr.Zero ? null : new WindowWrapper(owner);
                if (form.ShowDialog(ownerWindow) != DialogResult.OK)
                {
                    return null;
                }

                return Base64Encryptor.Encrypt(userName.Text + "\u0001" + password.Text);
            }
        }
    }
}
