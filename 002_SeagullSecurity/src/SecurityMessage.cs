/*
 * Turns a MsgNum into a dialog: each number maps to a definition holding buttons, icon and a
 * resource key, the key's localized text is filled with the caller's arguments, and a MessageForm
 * shows the result. The id lookup uses a dictionary built lazily from the static Messages table on
 * first use. The Show overloads differ only in how the parent is picked: an explicit form, the
 * first open form, or none, in which case a message loop is started for the dialog. Failures are
 * swallowed, so GetDescription yields null and Show yields DialogResult.None.
 */
using System;
using System.Data;
using System.Collections.Generic; 
using System.Windows.Forms;
using System.Management;
using System.Resources; 
using System.Runtime.CompilerServices;
using System.Text;



namespace Seagull.Security
{
    public static class SecurityMessage
    {
        #region Constants and Enums

        #region MessageDefinition class
        /// <summary>
        /// One row of the message table, giving everything the dialog needs for a single MsgNum.
        /// </summary>
        class SeagullMessageDefinition
        {
            public MsgNum m_id;
            public MessageForm.CustomMessageBoxButtons m_buttons;
            public MessageBoxIcon m_icon;
            /// <summary>
            /// A key looked up in Properties.Resources, not the text shown; several ids may share
            /// one key, as MSG1002 and MSG1012 do.
            /// </summary>
            public string m_description;
            /// <summary>
            /// Filled from params, so it is an empty array when no texts are given, as in every
            /// table entry below; it is passed straight to MessageForm.
            /// </summary>
            public string[] m_buttonTexts;
            public SeagullMessageDefinition(MsgNum id, MessageForm.CustomMessageBoxButtons buttons, MessageBoxIcon icon,
                string description, params string[] buttonTexts)
            {
                m_id = id;
                m_buttons = buttons;
                m_icon = icon;
                m_description = description;
                m_buttonTexts = buttonTexts;
            }
        }
        #endregion MessageDefinition class

        /// <summary>
        /// Values start at 1000 and rise by one per member; DialogTitle shows the numeric value, so
        /// MSG1008 appears as "#1008".
        /// </summary>
        public enum MsgNum
        {
            MSG1000 = 1000,
            MSG1001,
            MSG1002,
            MSG1003,
            MSG1004,
            MSG1005,
            MSG1006,
            MSG1007,
            MSG1008,
            MSG1009,
            MSG1010,
            MSG1011,
            MSG1012,
            MSG1013,
            MSG1014,
            MSG1015,
        }
        #endregion Constants and Enums
        #region Fields
        /// <summary>
        /// Every MsgNum needs exactly one entry here; a missing one makes lookups return null, and
        /// a repeated id makes BuildIndex throw on Add. Entry order does not matter because lookup
        /// goes through the dictionary.
        /// </summary>
        private static SeagullMessageDefinition[] Messages = new SeagullMessageDefinition[] {
            new SeagullMessageDefinition(MsgNum.MSG1000, MessageForm.CustomMessageBoxButtons.OK, 
            MessageBoxIcon.Information, "SharedFileCreate"),
            new SeagullMessageDefinition(MsgNum.MSG1001, MessageForm.CustomMessageBoxButtons.YesNo, 
            MessageBoxIcon.Question, "SharedFilePrompt"),
            new SeagullMessageDefinition(MsgNum.MSG1002, MessageForm.CustomMessageBoxButtons.OK, 
            MessageBoxIcon.Error, "SharedFileLoadFailed"),
            new SeagullMessageDefinition(MsgNum.MSG1003, MessageForm.CustomMessageBoxButtons.OK, 
            MessageBoxIcon.Error, "SharedFileInvalidName"),
            new SeagullMessageDefinition(MsgNum.MSG1004, MessageForm.CustomMessageBoxButtons.OK, 
            MessageBoxIcon.Error, "ErrorSaveFailed"),
            new SeagullMessageDefinition(MsgNum.MSG1005, MessageForm.CustomMessageBoxButtons.OK, 
            MessageBoxIcon.Warning, "WarningLoadFailedLocal"),
            new SeagullMessageDefinition(MsgNum.MSG1006, MessageForm.CustomMessageBoxButtons.OK, 
            MessageBoxIcon.Warning, "WarningLoadFailed"),
            new SeagullMessageDefinition(MsgNum.MSG1007, MessageForm.CustomMessageBoxButtons.OK, 
            MessageBoxIcon.Error, "SharedFileCreateFail"),
            new SeagullMessageDefinition(MsgNum.MSG1008, MessageForm.CustomMessageBoxButtons.OK, 
            MessageBoxIcon.Error, "DatabaseCantConnect"),
            new SeagullMessageDefinition(MsgNum.MSG1009, MessageForm.CustomMessageBoxButtons.OK, 
            MessageBoxIcon.Information, "DatabaseSettingsCreate"),
            new SeagullMessageDefinition(MsgNum.MSG1010, MessageForm.CustomMessageBoxButtons.OK, 
            MessageBoxIcon.Error, "DatabaseSettingsLoadFailed"),
            new SeagullMessageDefinition(MsgNum.MSG1011, MessageForm.CustomMessageBoxButtons.YesNo, 
            MessageBoxIcon.Question, "DatabaseSettingsPrompt"),
            new SeagullMessageDefinition(MsgNum.MSG1012, MessageForm.CustomMessageBoxButtons.OK, 
            MessageBoxIcon.Error, "SharedFileLoadFailed"),
            new SeagullMessageDefinition(MsgNum.MSG1013, MessageForm.CustomMessageBoxButtons.OK, 
            MessageBoxIcon.Error, "DatabaseSettingsNotConfigured"),
            new SeagullMessageDefinition(MsgNum.MSG1014, MessageForm.CustomMessageBoxButtons.OK, 
            MessageBoxIcon.Error, "ErrorEncryption"),
            new SeagullMessageDefinition(MsgNum.MSG1015, MessageForm.CustomMessageBoxButtons.OK, 
            MessageBoxIcon.Warning, "PermissionDenied"),
        };
        /// <summary>
        /// Stays null until the first FindDefinition call builds it from Messages.
        /// </summary>
        private static Dictionary<uint, SeagullMessageDefinition> m_messages = null; 
        #endregion Fields
        #region Private Methods
        private static void BuildIndex(SeagullMessageDefinition[] messages)
        {
            m_messages = new Dictionary<uint, SeagullMessageDefinition>();
            foreach (SeagullMessageDefinition smd in messages)
            {
                // Keyed by the enum's numeric value, so FindDefinition must cast the same way when
                // looking up.
                m_messages.Add((uint)smd.m_id, smd);
            }
        }

        private static SeagullMessageDefinition FindDefinition(MsgNum id)
        {
            // Built on first use, so adding rows to Messages after the first lookup has no effect.
            if(m_messages == null) BuildIndex(Messages);
            SeagullMessageDefinition msg = null;
            // An unknown id leaves msg null, which both callers turn into an exception.
            m_messages.TryGetValue((uint)id, out msg);
            return msg;  
        } 
        #endregion Private Methods 
        #region Public Methods


        /// <summary>
        /// Substitutes args into the resource text, e.g. args {"C:\\x"} replace {0}. An unknown id,
        /// a missing resource string or too few args for the placeholders all end in the empty
        /// catch and return null.
        /// </summary>
        public static string GetDescription(MsgNum id, params string[] args)
        {
            try
            {
                SeagullMessageDefinition definition = FindDefinition(id);
                if (definition == null)
                {
                    throw new Exception("Error: could not find desired seagull message id");
                }
                return string.Format(Properties.Resources.ResourceManager.GetString(definition.m_description, Properties.Resources.Culture), args);
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Passes an empty argument array, so the resource text must contain no placeholders or the
        /// format fails and None is returned.
        /// </summary>
        public static DialogResult Show(MsgNum id)
        {
            return Show(id, new string[] { });
        }

        public static DialogResult Show(MsgNum id, params string[] args)
        {
            // With no open forms, null is passed and the three-argument overload runs its own
            // message loop instead of using ShowDialog.
            if(Application.OpenForms.Count == 0)
            {
                return SecurityMessage.Show(null, id, args);
            }
            return SecurityMessage.Show(Application.OpenForms[0], id, args);
        }

        public static DialogResult Show(Form parent, MsgNum id, params string[] args)
        {
            SeagullMessageDefinition definition = null;
            MessageForm msgForm = null;
            try
            {
                definition = FindDefinition(id);
                if (definition == null)
                {
                    throw new Exception("Error: could not find desired seagull message id");
                }

                // The body text goes through string.Format just as in GetDescription, so the same
                // placeholder rules apply.
                msgForm = new MessageForm(definition.m_icon, definition.m_buttons,
                    DialogTitle(definition), String.Format(Properties.Resources.ResourceManager.GetString(definition.m_description, Properties.Resources.Culture), args), definition.m_buttonTexts);
                // With no form open, Application.Run drives the dialog and returns once it closes;
                // DialogResult is then read from the closed form. It is centered on screen and
                // listed in the taskbar because it has no owner.
                if (Application.OpenForms.Count == 0)
                {   // run the message loop on this thread                  
                    msgForm.StartPosition = FormStartPosition.CenterScreen;
                    msgForm.ShowInTaskbar = true;
                    Application.Run(msgForm);
                    return msgForm.DialogResult;
                }
                // CenterParent centers the dialog on its owner; when parent is null, ShowDialog
                // picks the owner itself.
                msgForm.StartPosition = FormStartPosition.CenterParent;
                if (parent != null)
                {
                    return msgForm.ShowDialog(parent);
                }
                else
                {
                    return msgForm.ShowDialog();
                }
            }
            catch (Exception)
            {
                // Any failure, whether an unknown id, a bad format or an error while showing, is
                // reported only as None.
                return DialogResult.None;
            }
        }
        /// <summary>
        /// Builds the caption from two resource strings and the numeric id, e.g.
        /// "&lt;SecurityCenterName&gt;: &lt;Message&gt; #1011" for MSG1011.
        /// </summary>
        static string DialogTitle(SeagullMessageDefinition definition)
        {
            return Properties.Resources.SecurityCenterName + ": "
                   + Properties.Resources.Message + " #" + ((int)(definition.m_id)).ToString() ;
        }

        #endregion Public Methods

    } // end class SecurityMessage

} // end namespace Seagull.Security
