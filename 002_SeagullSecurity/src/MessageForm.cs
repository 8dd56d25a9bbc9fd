/*
 * Shows a fixed-size modal message dialog with an icon, a read-only wrapped message, up to three
 * result buttons and a tool button that copies the dialog's text. The constructor first sets the
 * title and message. InitializeButtons then picks a label/result set, and AddRange fills the
 * rightmost slots of the three-button array and records each label in a dictionary.
 * InitializeIcons picks the picture, and SetFormHeightAndSizeText fits the form to the measured
 * message. A click looks up the button's stored label to set DialogResult and then closes the
 * form. The slot array and the label dictionary are the state shared by click handling, label
 * overrides and copying.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Seagull.Framework.Controls;
using Seagull.Security.Properties;

namespace Seagull.Security
{
    //==========================================================================================
    /// <summary>
    /// MessageBox custom class.
    /// </summary>
    // --------------------------------------------------------------------------------
    //**********************************************************************************
    public class MessageForm : FrameworkForm
    {
        private IContainer       components;                        // components
        private PictureBox       m_pictureBox;                      // m_pictureBox
        private GroupBox         m_groupBox;                        // m_groupBox
        private Button           m_centerButton;                    // m_centerButton
        private Button           m_leftButton;                      // m_leftButton
        private TableLayoutPanel m_tableLayoutPanel;                // m_tableLayoutPanel
        /// <summary>
        /// Rightmost slot; once AddRange runs it is always the form's CancelButton, whatever set is
        /// shown.
        /// </summary>
        private Button           m_rightButtons;                    // m_rightButtons
        private ToolStrip        m_toolStrip;                       // m_toolStrip
        private ToolStripButton  m_toolStripCopyTextButton;         // m_toolStripCopyTextButton
        private TextBox          m_messageText;                     // m_messageText

        //
        // ALL custom MessageBox have three button
        // button are created first ruturn by button array 
        // 
        private CustomMessageBoxButtons         m_messageBoxButtons;        // m_messageBoxButtons
        /// <summary>
        /// Slot order is left, center, right; every button set is placed from the right end, so a
        /// two-button set uses center and right.
        /// </summary>
        private Button[]                        m_buttons;                  // m_buttons
        /// <summary>
        /// Maps each shown button's original label, which is also its Tag, to the DialogResult it
        /// returns.
        /// </summary>
        private Dictionary<string,DialogResult> m_resultButtons;            // m_resultButtons

        /// <summary>
        /// Static resources.
        /// </summary>
        public static Bitmap ERROR_ICON = Resources.error_hires;
        public static Bitmap INFORMATION_ICON = Resources.Information_hires;
        public static Bitmap QUESTION_ICON = Resources.Question_hires;
        public static Bitmap WARNING_ICON = Resources.Warning_hires;
        /// <summary>
        /// Each pair holds the resource label shown on the button and the result it yields; the
        /// label also serves as the lookup key in m_resultButtons.
        /// </summary>
        public static KeyValuePair<string, DialogResult> ABORT_BUTTON = new KeyValuePair<string, DialogResult>(Resources.Abort_Hotkeyed, DialogResult.Abort);
        public static KeyValuePair<string, DialogResult> OK_BUTTON = new KeyValuePair<string, DialogResult>(Resources.OK, DialogResult.OK);
        public static KeyValuePair<string, DialogResult> CANCEL_BUTTON = new KeyValuePair<string, DialogResult>(Resources.Cancel, DialogResult.Cancel);
        public static KeyValuePair<string, DialogResult> RETRY_BUTTON = new KeyValuePair<string, DialogResult>(Resources.Retry_Hotkeyed, DialogResult.Retry);
        public static KeyValuePair<string, DialogResult> IGNORE_BUTTON = new KeyValuePair<string, DialogResult>(Resources.Ignore_Hotkeyed, DialogResult.Ignore);
        public static KeyValuePair<string, DialogResult> YES_BUTTON = new KeyValuePair<string, DialogResult>(Resources.Yes_Hotkeyed, DialogResult.Yes);
        public static KeyValuePair<string, DialogResult> NO_BUTTON = new KeyValuePair<string, DialogResult>(Resources.No_Hotkeyed, DialogResult.No);

        /// <summary>
        /// MessageBoxButton type
        /// </summary>
        public enum CustomMessageBoxButtons
        {
            /// <summary>
            /// Each member stands for one to three buttons, which InitializeButtons adds left to
            /// right in the order named.
            /// </summary>
            OK,
            OKCancel,
            AbortRetryIgnore,
            YesNoCancel,
            YesNo,
            RetryCancel
        }

        //------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        //========================================================================
        /// <summary>
        /// Designer generated code
        /// </summary>
        // ------------------------------------------------------------------------
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MessageForm));
            this.m_groupBox = new System.Windows.Forms.GroupBox();
            this.m_centerButton = new System.Windows.Forms.Button();
            this.m_pictureBox = new System.Windows.Forms.PictureBox();
            this.m_leftButton = new System.Windows.Forms.Button();
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_rightButtons = new System.Windows.Forms.Button();
            this.m_toolStrip = new System.Windows.Forms.ToolStrip();
            this.m_toolStripCopyTextButton = new System.Windows.Forms.ToolStripButton();
            this.m_messageText = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
            this.m_tableLayoutPanel.SuspendLayout();
            this.m_toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_groupBox
            // 
            resources.ApplyResources(this.m_groupBox, "m_groupBox");
            this.m_groupBox.Name = "m_groupBox";
            this.m_groupBox.TabStop = false;
            // 
            // m_centerButton
            // 
            resources.ApplyResources(this.m_centerButton, "m_centerButton");
            this.m_centerButton.Name = "m_centerButton";
            this.m_centerButton.UseVisualStyleBackColor = true;
            // 
            // m_pictureBox
            // 
            resources.ApplyResources(this.m_pictureBox, "m_pictureBox");
            this.m_pictureBox.Name = "m_pictureBox";
            this.m_pictureBox.TabStop = false;
            // 
            // m_leftButton
            // 
            resources.ApplyResources(this.m_leftButton, "m_leftButton");
            this.m_leftButton.Name = "m_leftButton";
            this.m_leftButton.UseVisualStyleBackColor = true;
            // 
            // m_tableLayoutPanel
            // 
            resources.ApplyResources(this.m_tableLayoutPanel, "m_tableLayoutPanel");
            this.m_tableLayoutPanel.Controls.Add(this.m_rightButtons, 4, 1);
            this.m_tableLayoutPanel.Controls.Add(this.m_centerButton, 3, 1);
            this.m_tableLayoutPanel.Controls.Add(this.m_leftButton, 2, 1);
            this.m_tableLayoutPanel.Controls.Add(this.m_toolStrip, 1, 1);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            // 
            // m_rightButtons
            // 
            resources.ApplyResources(this.m_rightButtons, "m_rightButtons");
            this.m_rightButtons.Name = "m_rightButtons";
            this.m_rightButtons.UseVisualStyleBackColor = true;
            // 
            // m_toolStrip
            // 
            this.m_toolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.m_toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripCopyTextButton});
            resources.ApplyResources(this.m_toolStrip, "m_toolStrip");
            this.m_toolStrip.Name = "m_toolStrip";
            this.m_toolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            // 
            // m_toolStripCopyTextButton
            // 
            this.m_toolStripCopyTextButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.m_toolStripCopyTextButton, "m_toolStripCopyTextButton");
            this.m_toolStripCopyTextButton.Name = "m_toolStripCopyTextButton";
            this.m_toolStripCopyTextButton.Click += new System.EventHandler(this.m_toolStripCopyTextButton_Click);
            // 
            // m_messageText
            // 
            this.m_messageText.BackColor = System.Drawing.SystemColors.Control;
            this.m_messageText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.m_messageText, "m_messageText");
            this.m_messageText.Name = "m_messageText";
            this.m_messageText.ReadOnly = true;
            this.m_messageText.TabStop = false;
            // 
            // MessageForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_messageText);
            this.Controls.Add(this.m_groupBox);
            this.Controls.Add(this.m_pictureBox);
            this.Controls.Add(this.m_tableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageForm";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
            this.m_tableLayoutPanel.ResumeLayout(false);
            this.m_tableLayoutPanel.PerformLayout();
            this.m_toolStrip.ResumeLayout(false);
            this.m_toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        //========================================================================
        /// <summary>
        /// Constructs a message box form with the specified icon, buttons, title,
        /// description, and button texts.
        /// </summary>
        /// <param name="icon">The MessageBoxIcon to display.</param>
        /// <param name="buttons">The MessageBoxButton to display.</param>
        /// <param name="title">The form title.</param>
        /// <param name="description">The message box description.</param>
        /// <param name="buttonTexts">The custom button texts.</param>
        // ------------------------------------------------------------------------
        public MessageForm(MessageBoxIcon icon, CustomMessageBoxButtons buttons,
            string title, string description, params string[] buttonTexts)
        {
            // Must run first, because every later step uses the controls it creates.
            InitializeComponent();

            m_toolStripCopyTextButton.Image = Resources.CopyButton;
            m_toolStrip.Renderer = new ToolStripRendererNoBorder(); // customize ToolStrip

            Text = title;
            // The message must be in place before SetFormHeightAndSizeText measures it at the end
            // of the constructor.
            m_messageText.Text = description;

            // create the pair list
            m_resultButtons = new Dictionary<string, DialogResult>();

            // place holder for first activated second third button !
            m_buttons = new Button[] {m_leftButton, m_centerButton, m_rightButtons};

            // add button picture icon and size text box !
            InitializeButtons(buttons, buttonTexts);
            InitializeIcons(icon);
            // Runs last so it measures the final text; it reads the picture box height even when
            // icon None has hidden the picture box.
            SetFormHeightAndSizeText();
        }

        //------------------------------------------------------------------------
        void ResultButton_Click(object sender, EventArgs e)
        {
            var btn = sender as Button;
            // Starts at None, so a sender that is not a mapped button still closes the dialog,
            // with no result.
            DialogResult = DialogResult.None;
            if ((btn != null) && (m_resultButtons.ContainsKey(btn.Tag as string)))
            {
                // Tag keeps the original resource label, so a button renamed through buttonTexts
                // still maps to its result.
                DialogResult = m_resultButtons[btn.Tag as string];
            }

            Close();
        }

        //------------------------------------------------------------------------
        private void m_toolStripCopyTextButton_Click(object sender, EventArgs e)
        {
            CopyMessageToClipboard();
        }


        //------------------------------------------------------------------------
        private void SetFormHeightAndSizeText()
        {
            // Measuring at the text box width wraps the text as it will be shown; the Graphics is
            // disposed at the end of the method.
            var g = m_messageText.CreateGraphics();
            var textSize = g.MeasureString(m_messageText.Text, m_messageText.Font, m_messageText.Width);
            int textHeight = Convert.ToInt32(Math.Ceiling(textSize.Height));

            // Short text is centered beside the icon. For example, with a 48 px picture and 20 px
            // of text, the box moves down (48 - 20) / 2 = 14 px and shrinks to 20 px.
            if (textHeight < m_pictureBox.Height)
            {
                Point newLocation = m_messageText.Location;
                newLocation.Y += (Convert.ToInt32(m_pictureBox.Height) -
                                    Convert.ToInt32(textSize.Height)) / 2;

                m_messageText.Location = newLocation;

                int decreaseHeight = m_messageText.Height - textHeight;
                m_messageText.Height -= decreaseHeight;
            }
            else
            {
                // Tall text grows both the form and the box. For example, with a 40 px box and 100
                // px of text, both grow by 100 - 40 + 4 = 64 px, the 4 being extra margin; the
                // form width never changes.
                int increaseHeight = textHeight - m_messageText.Height + 4;
                Height += increaseHeight;
                m_messageText.Height += increaseHeight;
            }

            //----------
            g.Dispose();
        }

        //========================================================================
        /// <summary>
        /// Initializes the known buttons.
        /// </summary>
        /// <param name="buttons">The known buttons.</param>
        /// <param name="buttonTexts">The texts to display on the buttons</param>
        // ------------------------------------------------------------------------
        private void InitializeButtons(CustomMessageBoxButtons buttons, 
                                       params string[] buttonTexts)
        {
            m_messageBoxButtons = buttons;

            switch (buttons)
            {
                case CustomMessageBoxButtons.AbortRetryIgnore:
                    AddRange(ABORT_BUTTON, RETRY_BUTTON, IGNORE_BUTTON);
                    break;
                case CustomMessageBoxButtons.OK:
                    AddRange(OK_BUTTON);
                    break;
                case CustomMessageBoxButtons.OKCancel:
                    AddRange(OK_BUTTON, CANCEL_BUTTON);
                    break;
                case CustomMessageBoxButtons.RetryCancel:
                    AddRange(RETRY_BUTTON, CANCEL_BUTTON);
                    break;
                case CustomMessageBoxButtons.YesNo:
                    AddRange(YES_BUTTON, NO_BUTTON);
                    break;
                case CustomMessageBoxButtons.YesNoCancel:
                    AddRange(YES_BUTTON, NO_BUTTON, CANCEL_BUTTON);
                    break;
            }

            // verify if the programme call direct change of texts
            if ((buttonTexts == null) || (buttonTexts.Length == 0)) return;

            // update texts 
            int first = m_buttons.Length - m_resultButtons.Count;
            // first is the slot of the leftmost shown button. For YesNo it is 3 - 2 = 1, so
            // buttonTexts[0] renames center and [1] renames right, and a third text fails first +
            // 2 < 3 and is ignored. Null or empty entries keep the default label, and only Text
            // changes, never Tag.
            if (!String.IsNullOrEmpty(buttonTexts[0]))
            {
                m_buttons[first].Text = buttonTexts[0];
            }

            //----------
            if (buttonTexts.Length < 2) return;
            //----------

            if ((first + 1 < m_buttons.Length) && !String.IsNullOrEmpty(buttonTexts[1]))
            {
                m_buttons[first + 1].Text = buttonTexts[1];
            }

            //----------
            if (buttonTexts.Length < 3) return;
            //----------

            if ((first + 2 < m_buttons.Length) && !String.IsNullOrEmpty(buttonTexts[2]))
            {
                m_buttons[first + 2].Text = buttonTexts[2];
            }
        }

        //------------------------------------------------------------------------
        private void AddRange(params KeyValuePair<string, DialogResult>[] buttonInfo)
        {
            // verify range button information
            int index = 0;
            while (index < buttonInfo.Length)
            {
                // Right-aligns the set: with two entries, index 0 goes to slot 3 - 2 + 0 = 1
                // (center) and index 1 goes to slot 2 (right).
                var button = m_buttons[m_buttons.Length - buttonInfo.Length + index]; 

                // customize button
                button.Text = buttonInfo[index].Key;                                    // text
                // Tag keeps this label even if Text is overridden later, which lets
                // ResultButton_Click find the result.
                button.Tag = buttonInfo[index].Key;                                     // save to retreive result !
                // Tab order runs 0 to n-1 from left to right across the shown buttons.
                button.TabIndex = index;                                                // tabulation order
                button.Visible = true;                                                  // button visible

                // add action
                button.Click += ResultButton_Click;                                     // add click button for different dialog result !
                // Dictionary.Add throws on a repeated label, so AddRange may run only once per
                // form, and each set needs distinct labels.
                m_resultButtons.Add(buttonInfo[index].Key, buttonInfo[index].Value);
                 

                //----------
                index++;
                //----------
            } // while


            // assigns the default buttons
            AcceptButton = m_buttons[m_buttons.Length - buttonInfo.Length];  // first visible button !
            // Enter clicks the leftmost shown button and Escape the right slot; with OK alone,
            // both keys act on the same button.
            CancelButton = m_buttons[m_buttons.Length - 1];                     // cancel normal right button !
        }

        //========================================================================
        /// <summary>
        /// Initializes the displayed icon for the messagebox.
        /// </summary>
        /// <param name="icon">The icon to display.</param>
        // ------------------------------------------------------------------------
        private void InitializeIcons(MessageBoxIcon icon)
        {
            switch (icon)
            {
                // Hand shares its value with Error and Stop, Asterisk with Information, and
                // Exclamation with Warning, so those aliases pick the same images.
                case MessageBoxIcon.Hand:
                    m_pictureBox.Image = ERROR_ICON;
                    break;

                case MessageBoxIcon.Asterisk:
                    m_pictureBox.Image = INFORMATION_ICON;
                    break;

                case MessageBoxIcon.Question:
                    m_pictureBox.Image = QUESTION_ICON;
                    break;

                case MessageBoxIcon.Exclamation:
                    m_pictureBox.Image = WARNING_ICON;
                    break;
                case MessageBoxIcon.None:
                    // Only hides the picture box; the layout and the text sizing still allow for
                    // its space.
                    m_pictureBox.Visible = false;
                    break;
                // Any other value leaves the picture box as the designer set it.
                default:
                    break;
            }
        }


        //------------------------------------------------------------------------
        private void CopyMessageToClipboard()
        {
            var sb = new StringBuilder();
            // The copied text is the title, the message, then the visible button labels joined by
            // " / ", for example "Title\r\nMessage\r\nYes / No".
            sb.Append(Text + "\r\n");
            sb.Append(m_messageText.Text + "\r\n");

            bool addSeparator = false;
            for (int i = 0; i < m_buttons.Length; i++)
            {
                if (m_buttons[i].Visible)
                {
                    // Puts a separator before every label after the first visible one.
                    if (addSeparator)
                        sb.Append(" / ");

                    addSeparator = true;
                    sb.Append(m_buttons[i].Text);
                } // if
            } // for

            // Clipboard.SetText can throw, for example when another process holds the clipboard;
            // the exception is discarded, so a failed copy does nothing.
            try
            {
                Clipboard.SetText(sb.ToString());
            }
            catch (Exception)
            {
            }
        }
    }
}
