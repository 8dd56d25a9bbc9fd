/*
 * Shows the security messages and dialogs and closes them from the same thread. Press must be
 * called before the blocking Show or ShowDialog call. It hooks Application.Idle, which fires once
 * the modal form's message loop runs. It then clicks the chosen button of the first visible
 * MessageForm. The delay tests time DelayMessageForm with a Stopwatch, with a generous upper
 * bound.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Seagull.Security;
using Xunit;

namespace Seagull.Tests.Security
{
    /// <summary>The security messages and dialogs (run under xvfb-run -a).</summary>
    public class DialogTests
    {
        // presses a button of the first MessageForm shown, once the message loop is idle
        private static void Press(Func<MessageForm, IButtonControl> button)
        {
            // Set to null first so the lambda can refer to itself when it unhooks.
            EventHandler idle = null;
            idle = (sender, e) => {
                MessageForm form = Application.OpenForms.OfType<MessageForm>().FirstOrDefault(f => f.Visible);
                // Idle can fire before the form is visible. Returning leaves the handler hooked so
                // it tries again on the next idle.
                if (form == null)
                    return;
                // Unhooked before the click so that a later idle cannot press a second button.
                Application.Idle -= idle;
                button(form).PerformClick();
            };
            Application.Idle += idle;
        }

        [Fact]
        public void SecurityMessage_ShowsTheNumberedMessage()
        {
            Assert.Equal("The shared security settings file does not exist. Do you want to create it?",
                SecurityMessage.GetDescription(SecurityMessage.MsgNum.MSG1001));
            string title = null;
            // The title is read inside the handler while the form is open. The accept button here
            // yields Yes.
            Press(form => { title = form.Text; return form.AcceptButton; });
            Assert.Equal(DialogResult.Yes, SecurityMessage.Show(SecurityMessage.MsgNum.MSG1001));
            Assert.Equal("Security Center: Message #1001", title);
        }

        // shows the form and cancels it; gives its result and the texts of its visible buttons in tab order
        private static DialogResult ShowAndCancel(MessageForm form, out string[] texts)
        {
            string[] seen = null;
            Press(f => {
                // The buttons sit in a single TableLayoutPanel. Hidden ones are dropped and the
                // rest ordered by TabIndex, which gives the left-to-right sequence the assertions
                // expect.
                seen = f.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<Button>()
                    .Where(b => b.Visible).OrderBy(b => b.TabIndex).Select(b => b.Text).ToArray();
                return f.CancelButton;
            });
            DialogResult result = form.ShowDialog();
            texts = seen;
            return result;
        }

        [Fact]
        public void MessageForm_KeepsEachButtonsResult_WhenItsTextIsReplaced()
        {
            using (MessageForm form = new MessageForm(MessageBoxIcon.Warning, MessageForm.CustomMessageBoxButtons.AbortRetryIgnore,
                    "Title", "Description", "Stop", null, "Skip"))
            {
                // The null second text leaves the default "&Retry". Cancel gives Ignore, the third
                // button's result, even though its text became "Skip".
                Assert.Equal(DialogResult.Ignore, ShowAndCancel(form, out string[] texts));
                Assert.Equal(new[] { "Stop", "&Retry", "Skip" }, texts);
            }

            // a layout of fewer buttons takes the texts on its visible buttons, from the first
            using (MessageForm form = new MessageForm(MessageBoxIcon.Question, MessageForm.CustomMessageBoxButtons.YesNo,
                    "Title", "Description", "Go", "Stay"))
            {
                // With YesNo the two texts land on the Yes and No buttons, and cancel yields No.
                Assert.Equal(DialogResult.No, ShowAndCancel(form, out string[] texts));
                Assert.Equal(new[] { "Go", "Stay" }, texts);
            }
        }

        [Fact]
        public void DelayMessage_ClosesItselfAfterTheDelay()
        {
            // One second. The finally block sets it back to -1 so other tests do not get a delay
            // message that waits.
            SecurityManager.Instance.DelayMessageTime = 1;
            Stopwatch watch = Stopwatch.StartNew();
            try {
                SecurityManager.Instance.ShowDelayMessage(null);
            }
            finally {
                SecurityManager.Instance.DelayMessageTime = -1;
            }
            // The lower bound shows the message stayed up for the delay; the upper bound only
            // guards against a hang.
            Assert.InRange(watch.Elapsed.TotalSeconds, 1, 15);
        }

        [Fact]
        public void DelayMessage_ClosedBeforeTheDelayEndsWaitsItOut()
        {
            Stopwatch watch = Stopwatch.StartNew();
            using (var form = new DelayMessageForm(2))
            using (var close = new System.Windows.Forms.Timer { Interval = 1500 })
            {
                // The timer starts when the form is shown and asks it to close at 1.5 s. A
                // 2-second form should stay up until at least 2 s.
                close.Tick += (sender, e) => { close.Stop(); form.Close(); };
                form.Shown += (sender, e) => close.Start();
                form.ShowDialog();
            }
            Assert.InRange(watch.Elapsed.TotalSeconds, 2, 15);
        }
    }
}
