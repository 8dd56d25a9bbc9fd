/*
 * Drives the Insert Symbol dialog through its real controls, found by name, and through protected
 * and private members reached by reflection. Characters are inserted from the character map, the
 * typed hex code, the recent-character strip and the control-character list. Font options, a
 * modeless mode that runs on its own thread and settings persisted under a per-user registry key
 * are also covered. The constructor clears that key, so no test starts from state saved by
 * another.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Seagull.Text.Symbols;
using Xunit;

namespace Seagull.Tests.TextSymbols
{
	/// <summary>
	/// The Insert Symbol dialog under Xvfb (fonts and Unicode files from .ci/services/unicode.sh).
	/// </summary>
	public class SymbolFormTests
	{
		private const string RegistryPath = @"Software\Seagull Scientific\Common\Insert Symbol";

		/// <summary>
		/// xUnit builds a new instance for each test, so the key is deleted before every test.
		/// Passing false means a missing key is not an error.
		/// </summary>
		public SymbolFormTests()
		{
			Registry.CurrentUser.DeleteSubKeyTree(RegistryPath, false);
		}

		private static T Find<T>(Control form, string name) where T : Control
		{
			// All descendants are searched. A name that is not found throws on the [0] index.
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>Raises a control's protected On... method, as the mouse would.</summary>
		private static void Raise(Control control, string method, EventArgs e)
		{
			// The method is looked up by e's exact runtime type, so the event args must match the
			// parameter type of the On... method.
			control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null,
				new Type[] { e.GetType() }, null).Invoke(control, new object[] { e });
		}

		private static object GetField(object instance, string name)
		{
			// The lookup covers only fields declared on SymbolForm itself.
			return typeof(SymbolForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(instance);
		}

		[Fact]
		public void ShowDialog_InsertsCharacterPickedInMap()
		{
			using (SymbolForm form = new SymbolForm())
			{
				form.CloseOnInsert = true;
				form.InitialFontName = "DejaVu Sans";
				RecentCharacter raised = null;
				form.CharacterInsertedEventHandler += (from, character) => raised = character;
				// Shown fires inside the modal loop. With CloseOnInsert set, clicking Insert ends
				// ShowDialog with OK; without it, ShowDialog would not return.
				form.Shown += delegate
				{
					Find<CharacterMapControl>(form, "characterMap").SelectedCharacterValue = 0x41;
					Find<Button>(form, "insertButton").PerformClick();
				};

				Assert.Equal(DialogResult.OK, form.ShowDialog());
				Assert.Equal(0x41, form.LastInsertedCharacter.Character);
				Assert.Equal("DejaVu Sans", form.LastInsertedCharacter.Font.Name);
				// The object passed to the event is the same one stored as LastInsertedCharacter.
				Assert.Same(form.LastInsertedCharacter, raised);
			}
		}

		[Fact]
		public void TypedHexCode_SelectsCharacterAndShowsNameAndBlock()
		{
			using (SymbolForm form = new SymbolForm())
			{
				form.InitialFontName = "DejaVu Sans";
				form.Show();
				Application.DoEvents();
				TextBox code = Find<TextBox>(form, "characterCodeTextBox");
				code.Focus();
				Application.DoEvents();

				code.Text = string.Empty;
				// "x00e9" becomes "00E9": the 'x' is dropped and the hex digits are upper-cased.
				// The value then selects U+00E9 in the map and updates the name label and the
				// subset combo.
				code.AppendText("x00e9");

				Assert.Equal("00E9", code.Text);
				Assert.Equal(0xE9, Find<CharacterMapControl>(form, "characterMap").SelectedCharacterValue);
				Assert.Equal("LATIN SMALL LETTER E WITH ACUTE", Find<Label>(form, "charNameLabel").Text);
				Assert.Equal("Latin-1 Supplement", Find<ComboBox>(form, "subSetComboBox").Text);
				Find<Button>(form, "insertButton").PerformClick();
				Assert.Equal(0xE9, form.LastInsertedCharacter.Character);
				// An inserted character goes to the front of the recent strip.
				Assert.Equal(0xE9, Find<RecentCharacterControl>(form, "recentCharacterMap").MRU[0].Character);
			}
		}

		[Fact]
		public void RecentStrip_InsertsByDoubleClickAndBySelection()
		{
			using (SymbolForm form = new SymbolForm())
			{
				form.InitialFontName = "DejaVu Sans";
				form.Show();
				Application.DoEvents();
				RecentCharacterControl recent = Find<RecentCharacterControl>(form, "recentCharacterMap");
				int count = recent.MRU.Count;
				int second = recent.MRU[1].Character;

				// X = CellSize + 2 lands in the second cell. Double-clicking inserts that
				// character and moves it to the front, and the unchanged count shows it is moved,
				// not duplicated.
				Raise(recent, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, recent.CellSize + 2, 2, 0));
				Assert.Equal(second, form.LastInsertedCharacter.Character);
				Assert.Equal(second, recent.MRU[0].Character);
				Assert.Equal(count, recent.MRU.Count);

				// the strip has the focus: Insert takes its selection, not the map's
				Raise(recent, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2 * recent.CellSize + 2, 2, 0));
				// MRU is read after the press because the previous insert reordered the strip. The
				// selection shows its code as four upper-case hex digits.
				int third = recent.MRU[2].Character;
				Assert.Equal(third.ToString("X4"), Find<TextBox>(form, "characterCodeTextBox").Text);
				Find<Button>(form, "insertButton").PerformClick();
				Assert.Equal(third, form.LastInsertedCharacter.Character);
			}
		}

		[Fact]
		public void ControlCharacters_FollowAllowedSetting()
		{
			using (SymbolForm form = new SymbolForm())
			{
				form.AllowedControlCharacters = SymbolForm.AllowedControlCharactersEnum.AllExceptNull;
				form.VisibleTabOnShow = SymbolForm.TabNames.Control;
				form.Show();
				Application.DoEvents();
				ListView list = Find<ListView>(form, "controlCharacterListView");

				// Tab index 1 is the Control tab chosen by VisibleTabOnShow.
				Assert.Equal(1, form.CurrentTab);
				Assert.Equal(31, list.Items.Count);
				list.Items[8].Selected = true;
				Raise(list, "OnDoubleClick", EventArgs.Empty);
				// Without null the list holds codes 1 to 31, so item index 8 is code 9.
				Assert.Equal(9, form.LastInsertedCharacter.Character);

				form.Hide();
				// The new setting takes effect on the next Show. With None the control tab is
				// removed, leaving one page.
				form.AllowedControlCharacters = SymbolForm.AllowedControlCharactersEnum.None;
				form.Show();
				Assert.Equal(1, Find<TabControl>(form, "tabControl1").TabPages.Count);
			}
		}

		[Fact]
		public void Options_FixFontSizeAndPrinterFont()
		{
			using (SymbolForm form = new SymbolForm())
			{
				form.InitialFontName = "DejaVu Sans Mono";
				form.ReadOnlyFont = true;
				form.InitialFontSize = SymbolForm.FontSize.Large;
				form.PrinterFontName = "Printer Mono 12cpi";
				form.Show();
				Application.DoEvents();
				ComboBox fonts = Find<ComboBox>(form, "fontComboBox");
				CharacterMapControl map = Find<CharacterMapControl>(form, "characterMap");

				// ReadOnlyFont disables the combo. PrinterFontName is what the combo shows, while
				// the map still draws with InitialFontName.
				Assert.False(fonts.Enabled);
				Assert.Equal("Printer Mono 12cpi", fonts.SelectedItem.ToString());
				Assert.Equal("DejaVu Sans Mono", map.DisplayFont.Name);
				// Large gives 96-pixel cells here; Auto and Medium both give 64 in the tests
				// below.
				Assert.Equal(96, map.CellSize);
			}
		}

		[Fact]
		public void SymbolFontsOnly_ListsSymbolFontsWithSymbolsSubset()
		{
			using (SymbolForm form = new SymbolForm())
			{
				form.SymbolFontsOnly = true;
				form.InitialFontSize = SymbolForm.FontSize.Auto;
				form.Show();
				Application.DoEvents();
				ComboBox fonts = Find<ComboBox>(form, "fontComboBox");
				CharacterMapControl map = Find<CharacterMapControl>(form, "characterMap");

				Assert.Contains(fonts.Items.Cast<FontFamily>(), family => family.Name == "Wingdings");
				// Every listed family passes IsSymbolFont. The map starts on the first code of the
				// display font's first range.
				Assert.All(fonts.Items.Cast<FontFamily>(), family => Assert.True(UnicodeUtility.IsSymbolFont(new Font(family, 12f))));
				Assert.Equal("Symbols", Find<ComboBox>(form, "subSetComboBox").Text);
				Assert.Equal(UnicodeUtility.GetUnicodeRangesForFont(map.DisplayFont)[0].Low, map.SelectedCharacterValue);
				Assert.Equal(64, map.CellSize);
			}
		}

		[Fact]
		public void Modeless_RaisesEventsOnOwnerThreadAndInvokeCloseEndsItsThread()
		{
			using (Form owner = new Form())
			using (SymbolForm form = new SymbolForm())
			{
				owner.Show();
				form.InitialFontName = "DejaVu Sans";
				RecentCharacter inserted = null;
				int eventThread = 0;
				bool visibilityChanged = false;
				form.CharacterInsertedEventHandler += (from, character) =>
				{
					inserted = character;
					eventThread = Thread.CurrentThread.ManagedThreadId;
				};
				form.ModelessVisibilityChanged += delegate { visibilityChanged = true; };

				// Show with an owner handle opens a separate SymbolForm on its own thread, kept in
				// _modelessForm. Invoke runs the click on that thread.
				form.Show(owner.Handle);
				SymbolForm modeless = (SymbolForm)GetField(form, "_modelessForm");
				modeless.Invoke(new MethodInvoker(delegate
				{
					Find<CharacterMapControl>(modeless, "characterMap").SelectedCharacterValue = 0x3A9;
					Find<Button>(modeless, "insertButton").PerformClick();
				}));
				// The loop waits up to 100 × 20 ms = 2 s, pumping messages so the event marshalled
				// to this thread can run.
				for (int i = 0; i < 100 && inserted == null; i++)
				{
					Application.DoEvents();
					Thread.Sleep(20);
				}

				Assert.True(form.Visible);
				Assert.True(visibilityChanged);
				Assert.Equal(0x3A9, inserted.Character);
				// The handler runs on the test thread, not on the modeless form's thread.
				Assert.Equal(Thread.CurrentThread.ManagedThreadId, eventThread);
				form.InvokeClose();
				// InvokeClose ends the modeless thread, which Join allows five seconds to finish.
				Assert.True(((Thread)GetField(form, "_modelessThread")).Join(5000));
				Assert.True(modeless.IsDisposed);
			}
		}

		[Fact]
		public void State_PersistsInRegistry()
		{
			using (SymbolForm form = new SymbolForm())
			{
				form.InitialFontName = "DejaVu Sans";
				form.InitialFontSize = SymbolForm.FontSize.Medium;
				form.Show();
				// The size is set after Show so that it is the value saved when the form closes.
				form.Size = new Size(600, 500);
				Find<CharacterMapControl>(form, "characterMap").SelectedCharacterValue = 0x3A9;
				Find<Button>(form, "insertButton").PerformClick();
				form.Close();
			}

			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath))
			{
				// 0x3A9 is 937 in decimal. Each MRU entry is stored as code;font, followed by '|'.
				Assert.StartsWith("937;DejaVu Sans|", (string)key.GetValue("MRU"));
				Assert.Equal(600, key.GetValue("Width"));
			}
			using (SymbolForm form = new SymbolForm())
			{
				// The saved font size is loaded in the constructor, while the window size is
				// restored on Show.
				Assert.Equal(SymbolForm.FontSize.Medium, form.InitialFontSize);
				form.Show();
				Assert.Equal(new Size(600, 500), form.Size);
				Assert.Equal(0x3A9, Find<RecentCharacterControl>(form, "recentCharacterMap").MRU[0].Character);
				Assert.Equal(64, Find<CharacterMapControl>(form, "characterMap").CellSize);
			}
		}

		[Fact]
		public void UnicodeUtility_ReadsFontCharacterMapsAndUnicodeData()
		{
			using (Font dejaVu = new Font("DejaVu Sans", 12f))
			using (Font wingdings = new Font("Wingdings", 12f))
			{
				var ranges = UnicodeUtility.GetUnicodeRangesForFont(dejaVu);
				// split where a block begins: Latin-1 Supplement ends at FF
				Assert.Contains(ranges, r => r.Low == 0x20 && r.High == 0x7E);
				// DejaVu Sans covers these ranges with no gap at 0xA0, yet they come back as two
				// ranges, split at the block boundary.
				Assert.Contains(ranges, r => r.Low == 0xA0 && r.High == 0xFF);
				Assert.False(UnicodeUtility.IsSymbolFont(dejaVu));
				Assert.True(UnicodeUtility.IsSymbolFont(wingdings));
				// A symbol font's characters start in the Private Use Area (U+E000 to U+F8FF).
				Assert.Equal(0xF020, UnicodeUtility.GetUnicodeRangesForFont(wingdings)[0].Low);
			}
			UnicodeUtility.FontRange unassigned;
			unassigned.Low = unassigned.High = 0x2FE0;
			// 0x2FE0 lies in no block, so the block name is empty.
			Assert.Equal(string.Empty, UnicodeUtility.MapUnicodeRangeToBlockName(unassigned));
			Assert.Equal("LINE FEED (LF)", UnicodeUtility.GetUnicodeCharacterName(10));
			// Control characters get their alias in parentheses, while CJK ideographs get one
			// generic name instead of a per-character name.
			Assert.Equal("CJK Ideograph", UnicodeUtility.GetUnicodeCharacterName(0x4E2D));
		}
	}
}
