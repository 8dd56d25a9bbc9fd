using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Seagull.Forms.Controls;
using Xunit;

namespace Seagull.Tests.FormsControls
{
    public class FocusControllerTests
    {
        private static void Raise(Control control, string method, object args)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new[] { args });
        }

        [Fact]
        public void MovesTheFocusAsTheSettingsAsk()
        {
            using (Form form = new Form())
            {
                // As DataEntryControlFactory.ApplyFocusBehavior joins them: the settings, then AttachFocusController.
                DataEntryTextBox first = new DataEntryTextBox { ValidationSettings = new ValidationSettings { MaxLength = 3 }, ChangeFocusAtMaxLength = true, ChangeFocusByArrowKeys = true, ChangeFocusAfterScan = true };
                DataEntryTextBox second = new DataEntryTextBox { Top = 30 };
                DataEntryTextBox third = new DataEntryTextBox { Top = 60 };
                form.Controls.AddRange(new Control[] { first, second, third });
                first.AttachFocusController();
                second.AttachFocusController();
                FocusController.EnableTreatEnterKeyAsTab(second, true);
                form.Show();
                form.Activate();

                first.Focus();
                first.Text = "ab";
                Assert.Same(first, form.ActiveControl);
                first.Text = "abc";
                Assert.Same(second, form.ActiveControl);

                KeyEventArgs enter = new KeyEventArgs(Keys.Enter);
                Raise(second, "OnKeyDown", enter);
                Assert.Same(third, form.ActiveControl);
                Assert.True(enter.SuppressKeyPress);
                Raise(second, "OnKeyDown", new KeyEventArgs(Keys.Down));
                Assert.Same(third, form.ActiveControl);

                first.Focus();
                Raise(first, "OnKeyDown", new KeyEventArgs(Keys.Down));
                Assert.Same(second, form.ActiveControl);

                first.Focus();
                Raise(first, "OnKeyPress", new KeyPressEventArgs('1'));
                GridAndControlsTests.Pump(300);
                Assert.Same(first, form.ActiveControl);
                foreach (char c in "4006381333931")
                {
                    Raise(first, "OnKeyPress", new KeyPressEventArgs(c));
                }
                GridAndControlsTests.Pump(1000, () => form.ActiveControl != first);
                Assert.Same(second, form.ActiveControl);
            }
        }
    }
}
