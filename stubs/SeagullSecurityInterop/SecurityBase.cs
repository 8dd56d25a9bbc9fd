// Stand-in for Seagull.Security.Interop.SecurityBase (Win32 credential prompt, access lists and effective rights).
// The access list is kept in memory and evaluated like Windows does: the rights allowed to the user, to Everyone,
// to Authenticated Users and to the user's local groups, less the rights denied to any of them. The credential
// prompt is a Windows Forms dialog; no logon service (LogonUser) exists here to check a password, so an entered
// password is never taken as valid.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Seagull.Security.Interop
{
    public class SecurityBase : IDisposable
    {
        public enum Credentials
        {
            Valid,
            Invalid,
            Cancelled
        }

        private readonly List<KeyValuePair<string, uint>> _allow = new List<KeyValuePair<string, uint>>();
        private readonly List<KeyValuePair<string, uint>> _deny = new List<KeyValuePair<string, uint>>();

        public void AddAccessAceBySID(string sid, uint mask)
        {
            _allow.Add(new KeyValuePair<string, uint>(sid, mask));
        }

        public void AddDenyAceBySID(string sid, uint mask)
        {
            _deny.Add(new KeyValuePair<string, uint>(sid, mask));
        }

        public uint GetEffectiveRightsForUserName(string name)
        {
            string sid = SIDLookup.FindSID(name);
            if (sid == null)
                throw new Win32Exception(1332);   // ERROR_NONE_MAPPED
            return GetEffectiveRightsForUserSID(sid);
        }

        public uint GetEffectiveRightsForUserSID(string sid)
        {
            var sids = new HashSet<string>(SIDLookup.FindGroupSIDs(sid)) { sid, "S-1-1-0", "S-1-5-11" };
            uint allowed = _allow.Where(ace => sids.Contains(ace.Key)).Aggregate(0u, (mask, ace) => mask | ace.Value);
            uint denied = _deny.Where(ace => sids.Contains(ace.Key)).Aggregate(0u, (mask, ace) => mask | ace.Value);
            return allowed & ~denied;
        }

        /// <summary>The access list as text: one "A;sid;mask" or "D;sid;mask" entry a line.</summary>
        public string GetACL2()
        {
            return string.Join("\n", _allow.Select(ace => "A;" + ace.Key + ";" + ace.Value.ToString("X8"))
                .Concat(_deny.Select(ace => "D;" + ace.Key + ";" + ace.Value.ToString("X8"))));
        }

        /// <summary>Asks for a user name and password.</summary>
        public static Credentials GetCredentials(string title, string message, ref string userName, string errorText, IntPtr parent)
        {
            using (Form form = new Form { Text = title, Width = 420, Height = 220, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen })
            {
                var text = new Label { Text = message, Left = 10, Top = 10, Width = 390, Height = 50 };
                var user = new TextBox { Text = userName, Left = 10, Top = 70, Width = 390 };
                var password = new TextBox { UseSystemPasswordChar = true, Left = 10, Top = 100, Width = 390 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 230, Top = 140 };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 320, Top = 140 };
                form.Controls.AddRange(new Control[] { text, user, password, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                IWin32Window owner = Control.FromHandle(parent);
                if (form.ShowDialog(owner) != DialogResult.OK)
                    return Credentials.Cancelled;
                userName = user.Text;
                MessageBox.Show(owner, errorText, title);
                return Credentials.Invalid;
            }
        }

        public void Dispose()
        {
            _allow.Clear();
            _deny.Clear();
        }
    }
}
