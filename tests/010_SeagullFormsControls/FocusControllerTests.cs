/*
 * Checks that DataEntryTextBox controls with a focus controller attached move the focus in four
 * cases: on reaching MaxLength, on Enter when enter-as-tab is on, on Down when arrow-key moves are
 * on, and after a fast burst of characters. Each key is sent through Press, which follows the
 * message-loop order, so that the form's accept button can claim Enter.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Seagull.Forms.Controls;
using Xunit;

namespace Seagull.Tests.FormsControls
{
    public class FocusControllerTests
    {
        /// <summary>What the message loop does with a key press: the control and the form's accept button see it first, then KeyDown.</summary>
        private static void Press(Control control, Keys key)
        {
            // Reading Handle creates the window handle if it doesn't exist yet. The key code
            // travels as wParam, and lParam stays zero.
            Message message = Message.Create(control.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)key, IntPtr.Zero);
            if (control.PreProcessControlMessage(ref message) != PreProcessControlState.MessageProcessed)
            {
                // WndProc is protected, so reflection is the only way to call it from here. It
                // runs only for messages the preprocess step didn't consume.
                typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { message });
            }
        }

        [Fact]
        public void MovesTheFocusAsTheSettingsAsk()
        {
            using (Form form = new Form())
            {
                // As DataEntryControlFactory.ApplyFocusBehavior joins them: the settings, then AttachFocusController;
                // the keys go through the message loop, where the form's accept button takes Enter first.
                DataEntryTextBox first = new DataEntryTextBox { ValidationSettings = new ValidationSettings { MaxLength = 3 }, ChangeFocusAtMaxLength = true, ChangeFocusByArrowKeys = true, ChangeFocusAfterScan = true };
                DataEntryTextBox second = new DataEntryTextBox { Top = 30 };
                DataEntryTextBox third = new DataEntryTextBox { Top = 60 };
                Button accept = new Button { Top = 90 };
                bool accepted = false;
                accept.Click += delegate { accepted = true; };
                form.Controls.AddRange(new Control[] { first, second, third, accept });
                form.AcceptButton = accept;
                first.AttachFocusController();
                second.AttachFocusController();
                FocusController.EnableTreatEnterKeyAsTab(second, true);
                form.Show();
                form.Activate();

                first.Focus();
                first.Text = "ab";
                // "ab" is two characters, below MaxLength 3, so the focus stays.
                Assert.Same(first, form.ActiveControl);
                first.Text = "abc";
                // The third character reaches MaxLength 3, and the focus moves on in tab order to
                // second.
                Assert.Same(second, form.ActiveControl);

                Press(second, Keys.Enter);
                // Enter-as-tab moves the focus before the accept button can take the key, so Click
                // never fires.
                Assert.Same(third, form.ActiveControl);
                Assert.False(accepted);
                second.Focus();
                // second has no ChangeFocusByArrowKeys, so Down leaves the focus where it is.
                Press(second, Keys.Down);
                Assert.Same(second, form.ActiveControl);

                first.Focus();
                Press(first, Keys.Down);
                Assert.Same(second, form.ActiveControl);

                first.Focus();
                // A single character followed by a 300 ms pause must not count as a scan.
                DropDownTextBoxTests.Raise(first, "OnKeyPress", new KeyPressEventArgs('1'));
                GridAndControlsTests.Pump(300);
                Assert.Same(first, form.ActiveControl);
                // The characters are raised back to back with no pumping between them, as a
                // scanner would send them.
                foreach (char c in "4006381333931")
                {
                    DropDownTextBoxTests.Raise(first, "OnKeyPress", new KeyPressEventArgs(c));
                }
                // The move happens only while messages are pumped, so the wait ends as soon as the
                // focus leaves first.
                GridAndControlsTests.Pump(1000, () => form.ActiveControl != first);
                Assert.Same(second, form.ActiveControl);
            }
        }
    }
}
