namespace Seagull.Forms.Controls
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Moves the focus to the next (or previous) control of the form as a data entry control's settings ask:
    /// on Enter, on the arrow keys, when the text reaches its maximum length, and after a scan (a burst of
    /// key strokes faster than typing, ended by a pause).
    /// </summary>
    public class FocusController
    {
        private const int ScanKeyInterval = 50;
        private const int ScanMinimumLength = 4;

        private readonly Control _control;
        private readonly IFocusControl _settings;
        private readonly Timer _scanEndTimer = new Timer { Interval = 100 };
        private DateTime _lastKeyTime = DateTime.MinValue;
        private int _burstLength;

        /// <summary>
        /// Attaches to the control, which reads its settings from the <see cref="IFocusControl"/> given.
        /// </summary>
        public FocusController(Control control, IFocusControl settings)
        {
            _control = control;
            _settings = settings;
            _control.KeyDown += Control_KeyDown;
            _control.KeyPress += Control_KeyPress;
            _control.TextChanged += Control_TextChanged;
            _scanEndTimer.Tick += ScanEndTimer_Tick;
        }

        /// <summary>
        /// Makes Enter (Shift+Enter backwards) move the focus from the control instead of entering a line break.
        /// </summary>
        public static void EnableTreatEnterKeyAsTab(Control control, bool enable)
        {
            control.PreviewKeyDown -= EnterKeyAsInputKey;
            control.KeyDown -= EnterKeyAsTab;
            if (enable)
            {
                control.PreviewKeyDown += EnterKeyAsInputKey;
                control.KeyDown += EnterKeyAsTab;
            }
        }

        /// <summary>Keeps Enter from the form's accept button, so that it reaches the control's KeyDown.</summary>
        private static void EnterKeyAsInputKey(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && !e.Control && !e.Alt)
            {
                e.IsInputKey = true;
            }
        }

        private static void EnterKeyAsTab(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && !e.Control && !e.Alt)
            {
                MoveFocus((Control)sender, !e.Shift);
                e.Handled = e.SuppressKeyPress = true;
            }
        }

        private static void MoveFocus(Control control, bool forward)
        {
            Control container = (Control)control.FindForm() ?? control.Parent;
            if (container != null)
            {
                container.SelectNextControl(control, forward, true, true, true);
            }
        }

        private void Control_KeyDown(object sender, KeyEventArgs e)
        {
            if (_settings.ChangeFocusByArrowKeys && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) && e.Modifiers == Keys.None)
            {
                MoveFocus(_control, e.KeyCode == Keys.Down);
                e.Handled = true;
            }
        }

        private void Control_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!_settings.ChangeFocusAfterScan)
            {
                return;
            }
            DateTime now = DateTime.Now;
            _burstLength = (now - _lastKeyTime).TotalMilliseconds <= ScanKeyInterval ? _burstLength + 1 : 1;
            _lastKeyTime = now;
            _scanEndTimer.Stop();
            _scanEndTimer.Start();
        }

        private void ScanEndTimer_Tick(object sender, EventArgs e)
        {
            _scanEndTimer.Stop();
            if (_burstLength >= ScanMinimumLength && _control.Focused)
            {
                MoveFocus(_control, true);
            }
            _burstLength = 0;
        }

        private void Control_TextChanged(object sender, EventArgs e)
        {
            TextBoxBase textBox = _control as TextBoxBase;
            if (_settings.ChangeFocusAtMaxLength && textBox != null && textBox.Focused && textBox.MaxLength > 0
                && textBox.MaxLength < 32767 && textBox.TextLength >= textBox.MaxLength)
            {
                MoveFocus(_control, true);
            }
        }
    }
}
