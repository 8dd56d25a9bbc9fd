/*
 * Tests the character filtering, case conversion, padding, truncation and length validation of
 * DataEntryDropDownTextBox. The Box subclass exposes protected members: Open presses space to open
 * the popup and returns its single MemoEdit, and Validate runs OnValidating. Enter hosts the box
 * on a shown form, types into the memo key by key and can simulate a Ctrl+V paste. It then closes
 * the popup so the memo text becomes BoundValue.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Seagull.Forms.Controls;
using Xunit;

namespace Seagull.Tests.FormsControls
{
    public class DropDownTextBoxTests
    {
        private sealed class Box : DataEntryDropDownTextBox
        {
            public MemoEdit Open()
            {
                // A space key press opens the popup, and Single fails unless it holds exactly one
                // MemoEdit.
                OnKeyPress(new KeyPressEventArgs(' '));
                return PopupWindow.Controls.OfType<MemoEdit>().Single();
            }

            public bool Validate()
            {
                CancelEventArgs e = new CancelEventArgs();
                OnValidating(e);
                return !e.Cancel;
            }
        }

        internal static void Raise(Control control, string method, object args)
        {
            // The method is taken from Control, but Invoke dispatches virtually, so a subclass
            // override runs.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new[] { args });
        }

        /// <summary>Types the text into the memo as the keyboard would: a key the control handles is not inserted.</summary>
        private static void Type(MemoEdit memo, string text)
        {
            foreach (char c in text)
            {
                KeyPressEventArgs e = new KeyPressEventArgs(c);
                Raise(memo, "OnKeyPress", e);
                // The possibly changed e.KeyChar is inserted, not c. A case mask such as "<LL"
                // therefore turns "AbC" into "abc".
                if (!e.Handled) memo.SelectedText = e.KeyChar.ToString();
            }
        }

        private static string Enter(ValidationSettings settings, string typed, string pasted = null)
        {
            using (Form form = new Form())
            using (Box box = new Box())
            {
                form.Controls.Add(box);
                form.Show();
                box.ValidationSettings = settings;
                MemoEdit memo = box.Open();
                Assert.True(box.IsPopupOpen);
                Type(memo, typed);
                if (pasted != null)
                {
                    // The Ctrl+V key-down comes before the text is inserted. The pasted text is
                    // then filtered, so "12" plus "a-b 3/4" gives "12ab34".
                    Raise(memo, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.V));
                    memo.SelectedText = pasted;
                }
                // A normal close commits the memo text to BoundValue.
                box.ClosePopup(PopupCloseMode.Normal);
                return box.BoundValue;
            }
        }

        private static ValidationSettings Filter(string maskType, string custom = null, string inputMask = null)
        {
            return new ValidationSettings { CharacterFilterMaskType = maskType, CharacterFilterCustomCharacters = custom, CharacterFilterInputMask = inputMask, CharacterFilterPlaceHolder = "_" };
        }

        [Theory]
        [InlineData("NumericOnly", null, null, "a1-2.3", "123")]
        [InlineData("CurrencyOnly", null, null, "$1,2x.50", "$1,2.50")]
        [InlineData("AlphaOnly", null, null, "ab1 C", "abC")]
        [InlineData("AlphanumericOnly", null, null, "a-1_B", "a1B")]
        [InlineData("HexadecimalOnly", null, null, "0xFG9a", "0F9a")]
        [InlineData("ISO646Invariant", null, null, "a~b é{c", "abc")]
        [InlineData("Custom", "AB[]", null, "aAb[B]c", "A[B]")]
        [InlineData("InputMask", null, ">LL-00", "ab-1%", "AB-1")]
        [InlineData("InputMask", null, "<LL", "AbC", "abc")]
        [InlineData("Unknown", null, null, "a1-%", "a1-%")]
        public void FiltersTypedCharactersAndConvertsCase(string maskType, string custom, string inputMask, string typed, string expected)
        {
            Assert.Equal(expected, Enter(Filter(maskType, custom, inputMask), typed));
        }

        [Fact]
        public void FiltersPastedTextPadsTruncatesAndWarns()
        {
            Assert.Equal("12ab34", Enter(Filter("AlphanumericOnly"), "12", "a-b 3/4"));
            // A paste made only of rejected characters leaves the text unchanged.
            Assert.Equal("12", Enter(Filter("NumericOnly"), "12", "--"));
            ValidationSettings upper = Filter("AlphaOnly");
            upper.ConvertToUpperCase = true;
            // Upper-casing applies to typed and pasted text alike: "xy" plus "a1b" gives "XYAB".
            Assert.Equal("XYAB", Enter(upper, "xy", "a1b"));

            ValidationSettings pad = new ValidationSettings { MinLength = 5, ShowMinimumWarning = false };
            // MinLength 5 pads "12" on the left with '0' by default. Right alignment with 'x' pads
            // after the text.
            Assert.Equal("00012", Enter(pad, "12"));
            pad.PadAlignment = PadAlignment.Right;
            pad.PadCharacter = "x";
            Assert.Equal("12xxx", Enter(pad, "12"));
            // MaxLength truncates the pasted "abcdef" to 3 characters.
            Assert.Equal("abc", Enter(new ValidationSettings { MaxLength = 3 }, "", "abcdef"));

            using (Box box = new Box())
            {
                box.ValidationSettings = new ValidationSettings { MinLength = 4, MaxLength = 6 };
                box.BoundValue = "ab";
                // Setting BoundValue directly does not pad, so "ab" stays short of MinLength 4 and
                // fails validation.
                Assert.False(box.Validate());
                Assert.Equal("4 characters are required.", box.ErrorText);
                box.BoundValue = "abcdefgh";
                // Setting a value longer than MaxLength truncates it at once, to 6 characters
                // here.
                Assert.Equal("abcdef", box.BoundValue);
                Assert.True(box.Validate());
                box.ValidationSettings.MinLength = 1;
                box.BoundValue = "";
                // An empty value breaks MinLength 1 and gets its own "required" message.
                Assert.False(box.Validate());
                Assert.Equal("A value is required.", box.ErrorText);
            }
        }
    }
}
