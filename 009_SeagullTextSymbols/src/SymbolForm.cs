using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Text;
using System.Drawing;
using Microsoft.Win32;
using Seagull.Framework.Controls;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Seagull.Framework.Utility;
using System.Globalization;

namespace Seagull.Text.Symbols
{
	public class SymbolForm : FrameworkForm
	{
		#region Delegates

		public delegate void InsertCharacterHandler(object from, RecentCharacter character);
		
		/// <summary>
		/// Raised when a user clicks the insert button or double clicks on the symbol map. This event is raised
		/// on the form's thread.
		/// </summary>
		public event InsertCharacterHandler CharacterInsertedEventHandler;

		#endregion

		#region Minor types

		public enum AllowedControlCharactersEnum
		{
			None,
			All,
			AllExceptNull
		}

		public enum FontSize
		{
			Auto,
			Small,
			Medium,
			Large
		}

		public enum TabNames
		{
			CharacterMap,
			Control
		}

		private delegate void DelegateVoid();

		private class PrinterFont
		{
			private string _printerFontName;
			private Font _printerAliasFont;

			public PrinterFont(string printerFontName, Font screenFont)
			{
				_printerFontName = printerFontName;
				_printerAliasFont = screenFont;
			}

			public string PrinterFontName
			{
				get { return _printerFontName; }
			}

			public Font PrinterAliasFont
			{
				get { return _printerAliasFont; }
			}

			public override string ToString()
			{
				return _printerFontName;
			}
		}

		private class SubSetItem
		{
			private string _name;
			private int _firstItemIndex;

			public SubSetItem(string name, int firstItemIndex)
			{ _name = name; _firstItemIndex = firstItemIndex; }

			public override string ToString()
			{ return _name; }

			public int FirstItemIndex
			{ get { return _firstItemIndex; } }
		}

		private class FontSizeItem
		{
			private FontSize _size;

			public FontSizeItem(FontSize size)
			{
				_size = size;
			}

			public FontSize Size
			{
				get { return _size; }
			}

			public override string ToString()
			{
				string itemName = Properties.Resources.fontSizeAuto;

				switch (_size)
				{
					case FontSize.Small:
						itemName = Properties.Resources.fontSizeSmall;
						break;
					case FontSize.Medium:
						itemName = Properties.Resources.fontSizeMedium;
						break;
					case FontSize.Large:
						itemName = Properties.Resources.fontSizeLarge;
						break;
				}

				return itemName;
			}
		}

		private class ThreadProcArgs
		{
			private SymbolForm _form;
			private IWin32Window _parent;

			public ThreadProcArgs(SymbolForm symbolForm, IWin32Window parent)
			{
				_form = symbolForm;
				_parent = parent;
			}

			public SymbolForm SymbolForm
			{
				get { return _form; }
			}

			public IWin32Window Parent
			{
				get { return _parent; }
			}
		}

		#endregion

		#region Private fields

		private static SymbolForm _instance = null;
		private static Regex _invalidHex = new Regex("[^0-9a-fA-F]+");

		private AllowedControlCharactersEnum _allowedControlCharacters = AllowedControlCharactersEnum.All;

		private bool _readOnlyFont;
		private bool _symbolFontsOnly;

		/// <summary>
		/// Determines if the form should close after a character is inserted.
		/// </summary>
		private bool _closeOnInsert;

		/// <summary>
		/// Character that was inserted last.
		/// </summary>
		private RecentCharacter _lastInsertedCharacter;

		private Font _initialFont;
		private byte _initialCharSet;

		/// <summary>
		/// The symbol form can display one of two tabs. This field determines which one will be shown
		/// when the form is shown.
		/// </summary>
		private TabNames _visibleTab;

		private string _printerFont;

		/// <summary>
		/// Determines if selecting an item in the subset combobox is prevented from selecting
		/// a character in the character map.
		/// </summary>
		private bool blockCharacterSelect;
		
		/// <summary>
		/// Determines if the character code textbox's changed event should be prevented from lookup up
		/// the character in the symbol map.
		/// </summary>
		private bool preventCharacterCodeTextBoxChangeEvent;

		private FontSize _fontSize = FontSize.Small;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="SymbolForm"/> class.
		/// </summary>
		public SymbolForm()
		{
			// Needed for windows forms designer support
			InitializeComponent();
			this.controlCharacterListView.EnableDoubleBuffering();

			// Instance always refers to the most recently constructed form, including a modeless
			// form built on the dialog thread.
			_instance = this;

			sizeComboBox.Items.Add(new FontSizeItem(FontSize.Auto));
			sizeComboBox.Items.Add(new FontSizeItem(FontSize.Small));
			sizeComboBox.Items.Add(new FontSizeItem(FontSize.Medium));
			sizeComboBox.Items.Add(new FontSizeItem(FontSize.Large));

			// The saved size replaces the Small field default. Auto is used when nothing is saved.
			_fontSize = GetSavedFontSize(FontSize.Auto);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the instance of the symbol form.
		/// </summary>
		internal static SymbolForm Instance
		{
			get { return _instance; }
		}

		public bool ReadOnlyFont
		{
			get { return _readOnlyFont; }
			set { _readOnlyFont = value; }
		}

		public bool SymbolFontsOnly
		{
			get { return _symbolFontsOnly; }
			set { _symbolFontsOnly = value; }
		}

		/// <summary>
		/// Determines if the form should close after a character is inserted.
		/// </summary>
		public bool CloseOnInsert
		{
			set { _closeOnInsert = value; }
		}

		/// <summary>
		/// Gets the character that was inserted last.
		/// </summary>
		public RecentCharacter LastInsertedCharacter
		{
			get { return _lastInsertedCharacter; }
		}

		public Font InitialFont
		{
			get { return _initialFont; }
			set { _initialFont = value; }
		}

		public string InitialFontName
		{
			get
			{
				if (_initialFont != null)
				{
					return _initialFont.Name;
				}
				return null;
			}
			set
			{
				try
				{
					// An unknown family name makes FontFamily throw, and InitialFont then becomes
					// null.
					FontFamily initialFamily = new FontFamily(value);
					_initialFont = new Font(initialFamily, 12.0f, FontStyle.Regular,
					                        GraphicsUnit.Point, _initialCharSet);
				}
				catch
				{
					_initialFont = null;
				}
			}
		}

		/// <summary>
		/// When the user shows the symbol form, this property is the character set that will be select
		/// when the drop down menu is populated.
		/// </summary>
		public byte InitialCharSet
		{
			set { _initialCharSet = value; }
		}

		public AllowedControlCharactersEnum AllowedControlCharacters
		{
			get { return _allowedControlCharacters; }
			set { _allowedControlCharacters = value; }
		}

		/// <summary>
		/// Gets or sets which tab to show when the form is displayed.
		/// </summary>
		public TabNames VisibleTabOnShow
		{
			get { return _visibleTab; }
			set { _visibleTab = value; }
		}
		
		/// <summary>
		/// Gets the tab that is currently being displayed as an integer.
		/// </summary>
		public int CurrentTab
		{
			get { return tabControl1.SelectedIndex; }
		}

		/// <summary>
		/// Gets or sets the font size.
		/// </summary>
		public FontSize InitialFontSize
		{
			get { return _fontSize; }
			set { _fontSize = value; }
		}

		public string PrinterFontName
		{
			get { return _printerFont; }
			set { _printerFont = value; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is visible.
		/// </summary>
		/// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
		public new bool Visible
		{
			get
			{
				if (_modelessForm != null)
				{
					return ModelessVisible;
				}
				else
				{
					return base.Visible;
				}
			}
		}

		#endregion

		#region Form 1

		private void Form1_Load(object sender, EventArgs e)
		{
			OpenLocation();
			if (!OpenMRU())
			{
				recentCharacterMap.CreateDefaultMRU();
			}

			recentCharacterMap.ReadOnly = _readOnlyFont;
			recentCharacterMap.SymbolsOnly = _symbolFontsOnly;

			//Populate font combo box
			InstalledFontCollection installed_fonts = new InstalledFontCollection();
			FontStyle style;
			foreach (FontFamily font_family in installed_fonts.Families)
			{
				// To test a family, a font is built in its first available style, trying Regular,
				// then Italic, then Bold. Families with none of these styles are skipped.
				if (this._symbolFontsOnly)
				{
					if (font_family.IsStyleAvailable(FontStyle.Regular))
					{
						style = FontStyle.Regular;
					}
					else if (font_family.IsStyleAvailable(FontStyle.Italic))
					{
						style = FontStyle.Italic;
					}
					else if (font_family.IsStyleAvailable(FontStyle.Bold))
					{
						style = FontStyle.Bold;
					}
					else
					{
						continue;
					}

					if (!UnicodeUtility.IsSymbolFont(new Font(font_family, 12.0F, style)))
					{
						// If this is not a symbol font, then disregard it.
						continue;
					}
				}

				fontComboBox.Items.Add(font_family);
			}

			// Select initial font
			if (_initialFont != null && fontComboBox.Items.Contains(_initialFont.FontFamily))
			{
				fontComboBox.SelectedItem = _initialFont.FontFamily;
			}
			else
			{
				// With no usable initial font, the first family is chosen. When only symbol fonts
				// are listed, the first family whose name starts with "Seagull" is preferred,
				// ignoring case.
				fontComboBox.SelectedIndex = 0;
                if (this._symbolFontsOnly)
                {
                    foreach (object item in fontComboBox.Items)
                    {
                        FontFamily family = item as FontFamily;
                        if (family.Name.StartsWith("Seagull", StringComparison.CurrentCultureIgnoreCase))
                        {
                            fontComboBox.SelectedItem = item;
                            break;
                        }
                    }
                }
			}

			if (_closeOnInsert)
			{
				closeButton.Text = Properties.Resources.cancelButtonText;
			}

			// Fake a resize to the control character list view
			ResizeControlCharacterListView();
		}

		/// <summary>
		/// Set the control characters that are allowed/disallowed by the form.
		/// </summary>
		/// <param name="allowedControlCharacters">
		/// The value that determines which control characters to allow.
		/// </param>
		private void SetAllowedControlCharacters(AllowedControlCharactersEnum allowedControlCharacters)
		{
			this.recentCharacterMap.AllowedControlCharacters = allowedControlCharacters;
			
			switch (allowedControlCharacters)
			{
				case AllowedControlCharactersEnum.All:
					// The control character page is added back if a previous None setting removed
					// it. True includes the null character, and false is passed for AllExceptNull.
					if (!tabControl1.TabPages.Contains(controlCharPage))
					{
						tabControl1.TabPages.Add(controlCharPage);
					}
					this.controlCharacterListView.PopulateControl(true);
					break;
				case AllowedControlCharactersEnum.AllExceptNull:
					if (!tabControl1.TabPages.Contains(controlCharPage))
					{
						tabControl1.TabPages.Add(controlCharPage);
					}
					this.controlCharacterListView.PopulateControl(false);
					break;
				case AllowedControlCharactersEnum.None:
					tabControl1.TabPages.Remove(controlCharPage);
					break;
			}
		}

		/// <summary>
		/// Sets the tab control to the desired tab to show.
		/// </summary>
		/// <param name="tabToShow">
		/// An enum of the tab to show.
		/// </param>
		private void SetShownTab(TabNames tabToShow)
		{
			switch (tabToShow)
			{
				case TabNames.CharacterMap:
					// The control character page is expected at index 1.
					tabControl1.SelectedIndex = 0;
					break;
				case TabNames.Control:
					tabControl1.SelectedIndex = 1;
					break;
			}
		}

		// Set new font used by symbol map
		private void fontComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// A printer font entry is displayed using the screen font it is paired with.
			PrinterFont printerFont = fontComboBox.SelectedItem as PrinterFont;

			FontFamily family;
			if (printerFont != null)
			{
				family = printerFont.PrinterAliasFont.FontFamily;
			}
			else
			{
				family = fontComboBox.SelectedItem as FontFamily;
			}

			if (family != null)
			{
				try
				{
					Font font = null;
					if (family.IsStyleAvailable(FontStyle.Regular))
					{
						font = new Font(family, 16f);
					}
					else if (family.IsStyleAvailable(FontStyle.Italic))
					{
						font = new Font(family, 16f, FontStyle.Italic);
					}
					else if (family.IsStyleAvailable(FontStyle.Bold))
					{
						font = new Font(family, 16f, FontStyle.Bold);
					}

					// If the family has none of the three styles, the map keeps its previous font.
					// Any error while switching is also swallowed.
					if (font != null)
					{
						characterMap.HasFocus = true;
						this.recentCharacterMap.HasFocus = false;
						characterMap.DisplayFont = font;

						//update subsets
						this.subSetComboBox.Items.Clear();

						List<UnicodeUtility.FontRange> font_ranges =
							UnicodeUtility.GetUnicodeRangesForFont(characterMap.DisplayFont);

						if (UnicodeUtility.IsSymbolFont(font))
						{
							// A symbol font gets a single subset that starts at its first range.
							// With Auto size, the cells are 64 for symbol fonts and 32 for others.
							this.subSetComboBox.Items.Add(
								new SubSetItem(Properties.Resources.symbolsString, font_ranges[0].Low));

							if (sizeComboBox.SelectedItem != null && ((FontSizeItem)sizeComboBox.SelectedItem).Size == FontSize.Auto)
							{
								characterMap.CellSize = 64;
								recentCharacterMap.CellSize = 64;
							}
						}
						else
						{
							AddSubSetsForFontRanges(font_ranges);
							
							if (sizeComboBox.SelectedItem != null && ((FontSizeItem)sizeComboBox.SelectedItem).Size == FontSize.Auto)
							{
								characterMap.CellSize = 32;
								recentCharacterMap.CellSize = 32;
							}
						}

						// Update the view...fixes bit of display that can be missed otherwise.
						characterMap_SelectionChanged(this, new EventArgs());
						this.UpdateView();
					}
				}
				catch (Exception)
				{
                }
			}
		}

		/// <summary>
		/// Adds a sub set entry to the combobox for every unique block of characters passed in.
		/// </summary>
		/// <param name="ranges"></param>
		private void AddSubSetsForFontRanges(List<UnicodeUtility.FontRange> ranges)
		{
			List<string> field = new List<string>();
			string name;
			foreach (UnicodeUtility.FontRange range in ranges)
			{
				name = UnicodeUtility.MapUnicodeRangeToBlockName(range);
				// Several ranges can map to the same block. Only the first range adds the block,
				// so the subset jumps to that range's start. Ranges with no block name are left
				// out.
				if (!name.Equals(string.Empty) && !field.Contains(name))
				{
					this.subSetComboBox.Items.Add(new SubSetItem(name, range.Low));
					field.Add(name);
				}
			}
		}

		/// <summary>
		/// Resizes the control character list view.
		/// </summary>
		private void ResizeControlCharacterListView()
		{
			// The columns take 20%, 30%, 25% and 20% of the list width, which is 95% in total. For
			// a width of 400, that gives 80, 120, 100 and 80.
			this.controlCharacterListView.Columns[0].Width = (int)(this.controlCharacterListView.Size.Width * 0.2);
			this.controlCharacterListView.Columns[1].Width = (int)(this.controlCharacterListView.Size.Width * 0.3);
			this.controlCharacterListView.Columns[2].Width = (int)(this.controlCharacterListView.Size.Width * 0.25);
			this.controlCharacterListView.Columns[3].Width = (int)(this.controlCharacterListView.Size.Width * 0.2);
		}

		/// <summary>
		/// Invalidates all of the character maps.
		/// </summary>
		internal void UpdateView()
		{
			characterMap.Refresh();
			recentCharacterMap.Refresh();
		}

		private void subSetComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			SubSetItem item = subSetComboBox.SelectedItem as SubSetItem;

			if (item != null && !this.blockCharacterSelect)
			{
				characterMap.HasFocus = true;
				this.recentCharacterMap.HasFocus = false;
				characterMap.SelectedCharacterValue = item.FirstItemIndex;
				
				UpdateView();
			}
		}

		/// <summary>
		/// Sets the sub set combobox based on the name passed in.
		/// </summary>
		/// <param name="name">
		/// The name of the sub set to select in the combobox.
		/// </param>
		private void SetSubSetByName(string name)
		{
			foreach (SubSetItem item in this.subSetComboBox.Items)
			{
				if (item.ToString().Equals(name, StringComparison.CurrentCultureIgnoreCase))
				{
					// This stops the subset change from moving the map selection to the first
					// character of the block.
					this.blockCharacterSelect = true;
					this.subSetComboBox.SelectedItem = item;
					this.blockCharacterSelect = false;
					break;
				}
			}
		}

		private void characterMap_Load(object sender, EventArgs e)
		{

		}

		private void characterMap_SelectionChanged(object sender, EventArgs e)
		{
			// When the recent map has focus, it owns the code and name display.
			if (!characterMap.HasFocus)
			{
				return;
			}

			// update controls to display character code and name
			if (characterMap.SelectedCharacterValue != -1)
			{
				// The code is shown as at least four uppercase hex digits; for example, 65 is
				// shown as "0041".
				characterCodeTextBox.Text = characterMap.SelectedCharacterValue.ToString("X4");
				charNameLabel.Text = UnicodeUtility.GetUnicodeCharacterName(characterMap.SelectedCharacterValue);

				if (UnicodeUtility.IsSymbolFont(characterMap.DisplayFont))
				{
					this.SetSubSetByName(Properties.Resources.symbolsString);
				}
				else
				{
					UnicodeUtility.FontRange range;
					range.Low = (ushort)characterMap.SelectedCharacterValue;
					range.High = range.Low;
					SetSubSetByName(UnicodeUtility.MapUnicodeRangeToBlockName(range));
				}
			}
			else
			{
				//no character selected
				characterCodeTextBox.Text = string.Empty;
				charNameLabel.Text = string.Empty;
                subSetComboBox.Text = string.Empty;
			}
		}

		/// <summary>
		/// Hides the form and saves its state; closes it if it closes on insert.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void closeButton_Click(object sender, EventArgs e)
		{
			//Without explicitly saving state, on form dismissal,
			//the current state will not be saved because means of modal form's closure
			//does not necessarily mean that the form will properly status
			//when dismissed other than by calls to Hide (probably because of
			//calls to SaveLocation are made after dismission).
			HideAndSave();

			if (_closeOnInsert)
			{
				this.Close();
			}
		}

		/// <summary>
		/// Hides the form and saves the state of the form.
		/// </summary>
		private void HideAndSave()
		{
			// The state is saved after hiding; see the comment in closeButton_Click.
			this.Hide();
			SaveLocation();
			this.recentCharacterMap.HasFocus = false;
			SaveMRU();
		}

		private void insertButton_Click(object sender, EventArgs e)
		{
			InsertCharacter();

			if (_closeOnInsert)
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		private void characterMap_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (characterMap.GetCharacterIndexAtPoint(e.X, e.Y) >= 0)
			{
				InsertCharacter();

				if (_closeOnInsert)
				{
					this.DialogResult = DialogResult.OK;
					this.Close();
				}
			}
		}

		private void InsertCharacter()
		{
			RecentCharacter toInsert = null;

			// On the character map tab, the order of preference is: the map's selection, then the
			// recent map's selection, then the hex code typed in the textbox.
			if (tabControl1.SelectedIndex == 0)
			{
				// convert selected symbol map character index to unicode character
				toInsert = characterMap.GetSelectedCharacter();
				if (toInsert != null)
				{
					recentCharacterMap.InsertRecentCharacter(toInsert.Character, toInsert.Font);
				}
				else if (recentCharacterMap.SelectedCharacter != null)
				{
					toInsert = recentCharacterMap.SelectedCharacter;
					recentCharacterMap.QueueRecentCharacter(toInsert);
				}

				int temp;
				// Parsed as hex with the invariant culture, so "41" gives 0x41. If the text does
				// not parse, nothing is inserted.
				if (toInsert == null && int.TryParse(
                    this.characterCodeTextBox.Text,
					NumberStyles.HexNumber,
					CultureInfo.InvariantCulture,
					out temp))
				{
					toInsert = new RecentCharacter(temp, this.characterMap.DisplayFont);
				}
			}
			else
			{
				if (controlCharacterListView.SelectedItems.Count > 0)
				{
					// The columns are added in the order character, name, ASCII value, hex value.
					// Index 2 is therefore the ASCII value column, and it is parsed as a decimal
					// number.
					int value = int.Parse(controlCharacterListView.SelectedItems[0].SubItems[2].Text);
					recentCharacterMap.InsertRecentCharacter(value, characterMap.DisplayFont);
					toInsert = new RecentCharacter(value, characterMap.DisplayFont);
				}
			}

			// The event is only raised when something was actually chosen. LastInsertedCharacter
			// keeps its previous value otherwise.
			if (toInsert != null)
			{
				this._lastInsertedCharacter = toInsert;

				if (CharacterInsertedEventHandler != null)
				{
					this.CharacterInsertedEventHandler(this, toInsert);
				}
			}
		}

		private void listView1_Resize(object sender, EventArgs e)
		{
			ResizeControlCharacterListView();
		}

		/// <summary>
		/// Updates the form for the selected tab.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tabControl1_Selected(object sender, TabControlEventArgs e)
		{
			// if switching to control characters map, populate the allowed control characters
			if (e.TabPage == controlCharPage)
			{
				SetAllowedControlCharacters(_allowedControlCharacters);
			}
			else if (e.TabPage == symbolsPage)
			{
				insertButton.Enabled = true;
			}
		}
		
		private void controlCharacterListView_DoubleClick(object sender, EventArgs e)
		{
			InsertCharacter();

			if (_closeOnInsert)
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		/// <summary>
		/// Closes the form.
		/// </summary>
		public void InvokeClose()
		{
			if (_modelessForm != null)
			{
				_modelessForm.IsDummyClosing = true;
				_modelessForm.BeginInvoke(new DelegateVoid(_modelessForm.Close));
				_modelessResetEvent.WaitOne();
				return;
			}

			this.Close();
		}

		#endregion

		#region Registry

		/// <summary>
		/// Save the location and the most recently used characters of the form to the registry for later retreival.
		/// </summary>
		private void SymbolForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			SaveLocation();
			SaveMRU();
		}

		private void SaveLocation()
		{
			RegistryKey rk = null;
			RegistryKey rkUser = null;
			try
			{
				const string registryPath = @"Software\Seagull Scientific\Common\Insert Symbol";

				rkUser = Registry.CurrentUser;
				rk = rkUser.OpenSubKey(registryPath, true);
				if (rk == null)
				{
					rk = rkUser.CreateSubKey(registryPath);
				}

				if (rk != null)
				{
					rk.SetValue("X", this.Location.X);
					rk.SetValue("Y", this.Location.Y);

					rk.SetValue("Height", this.Size.Height);
					rk.SetValue("Width", this.Size.Width);
				}
			}
			catch
			{
			}
			finally
			{
				if (rk != null)
				{
					rk.Close();
				}
				if (rkUser != null)
				{
					rkUser.Close();
				}
			}
		}

		private void OpenLocation()
		{
			RegistryKey rk = null;
			RegistryKey rkUser = null;

			try
			{
				const string registryPath = @"Software\Seagull Scientific\Common\Insert Symbol";

				rkUser = Registry.CurrentUser;
				rk = rkUser.OpenSubKey(registryPath, false);

				if (rk != null)
				{
					// A missing value makes its cast throw. The catch then leaves both size and
					// location at their defaults, because nothing is applied unless all four
					// values read.
					int width = (int)rk.GetValue("Width");
					int height = (int)rk.GetValue("Height");
					int left = (int)rk.GetValue("X");
					int top = (int)rk.GetValue("Y");
					
					this.Size = new Size(width, height);
					this.Location = new Point(left, top);
				}
			}
			catch
			{
			}
			finally
			{
				if (rk != null)
				{
					rk.Close();
				}
				if (rkUser != null)
				{
					rkUser.Close();
				}
			}
		}

		/// <summary>
		/// Saves the registry info.
		/// Code sample key value syntax: [key]|[key]|[key2]|...etc.
		/// <example>
		/// 100;Arial|50;Times Roman|123;Courier
		/// </example> 
		/// </summary>
		private void SaveMRU()
		{
			RegistryKey rk = null;
			RegistryKey rkUser = null;

			try
			{
				const string registryPath = @"Software\Seagull Scientific\Common\Insert Symbol";
				rkUser = Registry.CurrentUser; ;
				rk = rkUser.OpenSubKey(registryPath, true);
				
				if (rk == null)
				{
					rk = rkUser.CreateSubKey(registryPath);
				}

				if (rk != null)
				{
					string mruListString = string.Empty;

					ReadOnlyCollection<RecentCharacter> mruList = recentCharacterMap.MRU;
					bool isSymbolFont = UnicodeUtility.IsSymbolFont(this.characterMap.DisplayFont);
					foreach (RecentCharacter item in mruList)
					{
						if (item.IsSymbolFont || isSymbolFont)
						{
							// Each entry is written as "<decimal code>;<family name>|", so the
							// string always ends with '|'. Entries from a symbol font, or any
							// entry when the current font is a symbol font, keep their own family.
							// All others are saved under the family currently shown in the map.
							mruListString +=
								item.Character + ";" + item.Font.FontFamily.Name + "|";
						}
						else
						{
							mruListString +=
								item.Character + ";" + this.characterMap.DisplayFont.FontFamily.Name + "|";
						}
					}

					rk.SetValue("MRU", mruListString, RegistryValueKind.String);
					// The enum is stored as its number. GetSavedFontSize turns it back with
					// Enum.Parse; for example, 2 becomes Medium.
					rk.SetValue("FontSize", Convert.ToInt32(_fontSize), RegistryValueKind.DWord);
				}
			}
			catch
			{
			}
			finally
			{
				if (rk != null)
				{
					rk.Close();
				}
				if (rkUser != null)
				{
					rkUser.Close();
				}
			}
		}

		/// <summary>
		/// If a most recently used list key is found, it is loaded. Returns whether a list was found.
		/// </summary>
		private bool OpenMRU()
		{
			bool success = false;
			RegistryKey rk = null;
			RegistryKey rkUser = null;

			try
			{
				const string registryPath = @"Software\Seagull Scientific\Common\Insert Symbol";
                rkUser = Registry.CurrentUser;
				rk = rkUser.OpenSubKey(registryPath, false);

				if (rk != null)
				{
					string mruListString = rk.GetValue("MRU", string.Empty) as string;
					if (!string.IsNullOrEmpty(mruListString))
					{
						foreach (string item in mruListString.Split('|'))
						{
							try
							{
								// The empty piece after the trailing '|' splits into one field and
								// is skipped. An entry whose code does not fit in UInt16, or whose
								// font cannot be built, is dropped by the catch on each entry, and
								// the rest still load.
								string[] data = item.Split(';');
								if (data.Length == 2)
								{
									recentCharacterMap.AddRecentCharacter(UInt16.Parse(data[0]), new Font(data[1], 16.0f));
								}
							}
							catch
							{
							}
						}
						// Any non-empty stored string counts as found, even if no entry could be
						// loaded, so the default list is not created in that case.
						success = true;
					}
				}
			}
			catch
			{
			}
			finally
			{
				if (rk != null)
				{
					rk.Close();
				}
				if (rkUser != null)
				{
					rkUser.Close();
				}
			}

			return success;
		}

		/// <summary>
		/// Returns a PrinterFont that was added to the font combobox for the specified
		/// printer font name.
		/// </summary>
		/// <param name="printerFontName">
		/// The printer font name to look for.
		/// </param>
		/// <returns>
		/// A PrinterFont instance of the font that was requested. Returns null if the printer font
		/// was not in the font combobox.
		/// </returns>
		private PrinterFont findPrinterFontInFontComboBox(string printerFontName)
		{
			PrinterFont printerFont = null;
			if (printerFontName != null && !printerFontName.Trim().Equals(string.Empty))
			{
				PrinterFont font;
				foreach (object item in fontComboBox.Items)
				{
					font = item as PrinterFont;
					if (font != null && font.PrinterFontName.Equals(printerFontName, StringComparison.CurrentCulture))
					{
						printerFont = font;
						break;
					}
				}
			}
			return printerFont;
		}

		/// <summary>
		/// Returns the FontFamily that is requested by name.
		/// </summary>
		/// <param name="fontName">
		/// The name of the FontFamily to find.
		/// </param>
		/// <returns>
		/// The FontFamily instance of the font that was requested. Returns null if the printer font
		/// was not in the font combobox.
		/// </returns>
		private FontFamily findFontInFontComboBox(string fontName)
		{
			FontFamily family = null;
			// Printer font names are matched first and resolve to their screen font. Both lookups
			// are case-sensitive and return null for a null or blank name.
			PrinterFont printerFont = findPrinterFontInFontComboBox(fontName);
			if (printerFont != null)
			{
				return printerFont.PrinterAliasFont.FontFamily;
			}

			if (fontName != null && !fontName.Trim().Equals(string.Empty))
			{
				FontFamily font;
				foreach (object item in fontComboBox.Items)
				{
					font = item as FontFamily;
					if (font != null && font.Name.Equals(fontName, StringComparison.CurrentCulture))
					{
						family = font;
						break;
					}
				}
			}
			return family;
		}

		/// <summary>
		/// Allows for the setting of initial symbol form states based on what it was
		/// last set to.
		/// </summary>
		/// <param name="sender">
		/// The object that fires off the event.
		/// </param>
		/// <param name="e">
		/// Arguments for the SymbolForm.VisibleChanged event.
		/// </param>
		private void SymbolForm_VisibleChanged(object sender, EventArgs e)
		{
			//set initial display
			if (this.Visible)
			{
				SetAllowedControlCharacters(this._allowedControlCharacters);
				SetShownTab(this._visibleTab);
				SetFontSize(this._fontSize);
				this.fontComboBox.Enabled = !_readOnlyFont;
			}
			// Select existing printer font in the drop down and add it if need be.
			if (this._printerFont != null && !this._printerFont.Trim().Equals(string.Empty))
			{
				PrinterFont printerFont = findPrinterFontInFontComboBox(this._printerFont);
				if (printerFont != null)
				{
					fontComboBox.SelectedItem = printerFont;
				}
				else
				{
					if (this._initialFont != null)
					{
						PrinterFont newPrinterMapping = new PrinterFont(this._printerFont, this._initialFont);
						fontComboBox.Items.Add(newPrinterMapping);
						fontComboBox.SelectedItem = newPrinterMapping;
					}
				}
			}

			recentCharacterMap.ReadOnly = this._readOnlyFont;
			recentCharacterMap.SymbolsOnly = this._symbolFontsOnly;
		}

		// Sets UI to the most recently selected character.
		private void recentCharacterMap_SelectionChanged(object sender, EventArgs e)
		{
			if (!recentCharacterMap.HasFocus)
			{
				return;
			}

			// update controls to display character code and name
			RecentCharacter selected = recentCharacterMap.SelectedCharacter;

			if (selected != null)
			{
				characterCodeTextBox.Text = selected.Character.ToString("X4");
				charNameLabel.Text = UnicodeUtility.GetUnicodeCharacterName(selected.Character);
				UnicodeUtility.FontRange range;
				range.Low = (UInt16)selected.Character;
				range.High = range.Low;
				SetSubSetByName(UnicodeUtility.MapUnicodeRangeToBlockName(range));
			}
			else
			{
				//no character selected
                characterCodeTextBox.Text = string.Empty;
				charNameLabel.Text = string.Empty;
                subSetComboBox.Text = string.Empty;
			}
		}

		/// <summary>
		/// Sets internal flags for symbol and recent character control focus.
		/// </summary>
		/// <param name="sender">
		/// Object that sent the notification for.
		/// </param>
		/// <param name="e">
		/// Arguments for the Enter event for the character map control.
		/// </param>
		private void characterMap_Enter(object sender, EventArgs e)
		{
			characterMap.HasFocus = true;
			this.recentCharacterMap.HasFocus = false;

			//if mouse down, then wait until mouse up
			MouseButtons mouse_button = MouseButtons;
			// When the map is entered with the left button down, the click's own selection change
			// updates the display. Otherwise, for example after a Tab, the update is done here.
			if (mouse_button != MouseButtons.Left)
			{
				characterMap.Refresh();
				preventCharacterCodeTextBoxChangeEvent = true;
				characterMap_SelectionChanged(characterMap, e);
			}

			recentCharacterMap.Refresh();
		}

		/// <summary>
		/// Sets internal flags for recent character control focus.
		/// </summary>
		/// <param name="sender">
		/// Object that sent the notification for.
		/// </param>
		/// <param name="e">
		/// Arguments for the Enter event for the recent character map control.
		/// </param>
		private void recentCharacterMap_Enter(object sender, EventArgs e)
		{
			characterMap.HasFocus = false;
			this.recentCharacterMap.HasFocus = true;

			//if mouse down, then wait until mouse up
			MouseButtons mouse_button = MouseButtons;
			if (mouse_button != MouseButtons.Left)
			{
				recentCharacterMap.Refresh();
				preventCharacterCodeTextBoxChangeEvent = true;
				recentCharacterMap_SelectionChanged(recentCharacterMap, e);
			}

			characterMap.Refresh();
		}

		private void characterCodeTextBox_TextChanged(object sender, EventArgs e)
		{
			// The Enter handlers set this flag just before they rewrite the textbox. It is a
			// one-shot flag: it swallows exactly the next text change and then clears itself.
			if (preventCharacterCodeTextBoxChangeEvent)
			{
				preventCharacterCodeTextBoxChangeEvent = false;
				return;
			}

			// Text set by code while the box is not focused, such as from a map selection, is not
			// looked up again.
			if(!characterCodeTextBox.Focused)
			{
				return;
			}

			// The caret position is kept as an offset from the end, so it stays next to the same
			// characters after non-hex characters are removed. For example, in "4g1" with the
			// caret at 3, the offset is 0; the text becomes "41" and the caret goes to 2.
			int cursor = characterCodeTextBox.SelectionStart - characterCodeTextBox.Text.Length;
			// remove all non-hex characters
			characterCodeTextBox.Text = _invalidHex.Replace(this.characterCodeTextBox.Text, "").ToUpper();
			characterCodeTextBox.SelectionStart = cursor + characterCodeTextBox.Text.Length;

			// if it's a valid length and within the range of symbol 
			if (this.characterCodeTextBox.Text.Length == 2 ||
				this.characterCodeTextBox.Text.Length == 4)
			{
				try
				{
					UInt16 emp = UInt16.Parse(
						this.characterCodeTextBox.Text,
						System.Globalization.NumberStyles.AllowHexSpecifier);

					// A code the current font cannot show changes nothing. Any parse failure is
					// swallowed.
					if (characterMap.ContainsCharacter(emp))
					{
						characterMap.SetSelectedCharacterValue(emp, false);
						charNameLabel.Text = UnicodeUtility.GetUnicodeCharacterName(emp);
						UnicodeUtility.FontRange range;
						range.Low = (UInt16)emp;
						range.High = range.Low;
						SetSubSetByName(UnicodeUtility.MapUnicodeRangeToBlockName(range));

						//update focus so the change is displayed.
						characterMap.HasFocus = true;
						this.recentCharacterMap.HasFocus = false;
						UpdateView();
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Fires when the selection is changed in the control character list view.
		/// </summary>
		private void controlCharacterListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// if user switches to control characters tab
			if (tabControl1.SelectedIndex == 1)
			{
				// With nothing selected on the control character tab, Insert would insert nothing,
				// so the button is disabled.
				if (controlCharacterListView.SelectedItems.Count < 1)
				{
					insertButton.Enabled = false;
					return;
				}

				insertButton.Enabled = true;
				this.recentCharacterMap.HasFocus = false;
			}
		}
		
		/// <summary>
		/// Changes the character and recent character maps cell size based on the selected item of the
		/// size combobox.
		/// </summary>
		/// <param name="sender">
		/// The object that sent the notification to the event.
		/// </param>
		/// <param name="e">
		/// Event paramaters from the SelectedIndexChanged event.
		/// </param>
		private void sizeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			int cellSize = -1;

			switch (((FontSizeItem)sizeComboBox.SelectedItem).Size)
			{
				case FontSize.Small:
					cellSize = 32;
					break;
				case FontSize.Medium:
					cellSize = 64;
					break;
				case FontSize.Large:
					cellSize = 96;
					break;
				// With Auto, the size follows the font: 64 for symbol fonts and 32 otherwise. The
				// same rule is used when the font changes.
				case FontSize.Auto:
					if (UnicodeUtility.IsSymbolFont(characterMap.DisplayFont))
					{
						cellSize = 64;
					}
					else
					{
						cellSize = 32;
					}
					break;
			}

			if (cellSize != -1)
			{
				characterMap.CellSize = cellSize;
				recentCharacterMap.CellSize = cellSize;
			}

			// The choice is stored so that SaveMRU writes it to the registry.
			this._fontSize = ((FontSizeItem)sizeComboBox.SelectedItem).Size;
		}

		/// <summary>
		/// Sets the font size combobox to the desired size.
		/// </summary>
		/// <param name="fontSize">
		/// The desired size from the FontSize enum.
		/// </param>
		private void SetFontSize(FontSize fontSize)
		{
			foreach (FontSizeItem item in sizeComboBox.Items)
			{
				if (item.Size == fontSize)
				{
					sizeComboBox.SelectedItem = item;
					break;
				}
			}
		}

		/// <summary>
		/// Gets the saved font size from the registry.
		/// </summary>
		/// <param name="defaultValue">
		/// The FontSize enum to compare to when return the saved font size.
		/// </param>
		/// <returns>
		/// The saved FontSize value or, if none exists, defaultValue.
		/// </returns>
		private FontSize GetSavedFontSize(FontSize defaultValue)
		{
			FontSize initialValue = defaultValue;
			RegistryKey rk = null;
			RegistryKey rkUser = null;

			try
			{
				const string registryPath = @"Software\Seagull Scientific\Common\Insert Symbol";

				rkUser = Registry.CurrentUser;
				rk = rkUser.OpenSubKey(registryPath, false);

				if (rk != null)
				{
					// If no FontSize value is stored, the default is used. A value that cannot be
					// parsed also falls back to the default through the catch.
					initialValue = (FontSize)(Enum.Parse(typeof(FontSize), rk.GetValue("FontSize", Convert.ToInt32(defaultValue)).ToString()));
				}
			}
			catch
			{
			}
			finally
			{
				if (rk != null)
				{
					rk.Close();
				}
				if (rkUser != null)
				{
					rkUser.Close();
				}
			}

			return initialValue;
		}

		/// <summary>
		/// Event raised when double clicking on a recent character control.
		/// </summary>
		/// <param name="sender">
		/// The RecentCharacterControl instance that raised the event.
		/// </param>
		/// <param name="e">
		/// Mouse button event args.
		/// </param>
		private void recentCharacterMap_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			RecentCharacter toInsert = recentCharacterMap.GetCharacterForDoubleClick(e);
			if (toInsert != null)
			{
				// A double-click in the recent map queues the character rather than adding it
				// again, and it raises the same event as Insert.
				this.recentCharacterMap.QueueRecentCharacter(toInsert);
				this._lastInsertedCharacter = toInsert;

				if (CharacterInsertedEventHandler != null)
				{
					this.CharacterInsertedEventHandler(this, toInsert);
				}

				if (_closeOnInsert)
				{
					this.DialogResult = DialogResult.OK;
					this.Close();
				}
			}
		}

		/// <summary>
		/// Validate event implementation to set font combobox index value
		/// to the current font.
        /// </summary>
        private void fontComboBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Text that matches no family or printer font is replaced by the family currently
            // shown in the map.
            if (this.findFontInFontComboBox(fontComboBox.Text) == null)
            {
                fontComboBox.SelectedItem = findFontInFontComboBox(characterMap.DisplayFont.Name);
            }
        }

		#endregion

		#region Modeless

		private SymbolForm _modelessForm;
		private System.Threading.Thread _modelessThread;
		private bool _modelessVisible;
		private EventHandler _modelessVisibilityChanged;
		private bool _isDummyClosing;

		private object _lock = new object();
		private bool _allowShow = true;

		private System.Threading.AutoResetEvent _modelessResetEvent;

		/// <summary>
		/// Raised when the Visible state of the Symbol Dialog changes.
		/// </summary>
		public event EventHandler ModelessVisibilityChanged
		{
			add { _modelessVisibilityChanged += value; }
			remove { _modelessVisibilityChanged -= value; }
		}

		/// <summary>
		/// Gets a value indicating whether the dialog's visibility is true or false.
		/// </summary>
		private bool ModelessVisible
		{
			get
			{
				bool takenLock = false;
				bool retVal;

				try
				{
					// Monitor.Enter with takenLock makes sure Exit is only called when the lock
					// was actually acquired. The same lock is re-entered from inside lock(_lock)
					// in _modelessForm_VisibleChanged, which is allowed because Monitor is
					// re-entrant.
					System.Threading.Monitor.Enter(_lock, ref takenLock);
					retVal = _modelessVisible;
				}
				finally
				{
					if (takenLock)
					{
						System.Threading.Monitor.Exit(_lock);
					}
				}

				return retVal;
			}
			set
			{
				bool takenLock = false;

				try
				{
					System.Threading.Monitor.Enter(_lock, ref takenLock);
					_modelessVisible = value;
				}
				finally
				{
					if (takenLock)
					{
						System.Threading.Monitor.Exit(_lock);
					}
				}
			}
		}

		private bool IsDummyClosing
		{
			get
			{
				bool takenLock = false;
				bool retVal;

				try
				{
					System.Threading.Monitor.Enter(_lock, ref takenLock);
					retVal = _isDummyClosing;
				}
				finally
				{
					if (takenLock)
					{
						System.Threading.Monitor.Exit(_lock);
					}
				}

				return retVal;
			}
			set
			{
				bool takenLock = false;

				try
				{
					System.Threading.Monitor.Enter(_lock, ref takenLock);
					_isDummyClosing = value;
				}
				finally
				{
					if (takenLock)
					{
						System.Threading.Monitor.Exit(_lock);
					}
				}
			}
		}

		private System.Threading.AutoResetEvent ModelessResetEvent
		{
			get
			{
				bool takenLock = false;
				System.Threading.AutoResetEvent retVal;

				try
				{
					System.Threading.Monitor.Enter(_lock, ref takenLock);
					retVal = _modelessResetEvent;
				}
				finally
				{
					if (takenLock)
					{
						System.Threading.Monitor.Exit(_lock);
					}
				}

				return retVal;
			}
			set
			{
				bool takenLock = false;

				try
				{
					System.Threading.Monitor.Enter(_lock, ref takenLock);
					_modelessResetEvent = value;
				}
				finally
				{
					if (takenLock)
					{
						System.Threading.Monitor.Exit(_lock);
					}
				}
			}
		}

		/// <summary>
		/// Shows the form as non-modal dialog, setting the parent to the specified window
		/// without locking it.
		/// </summary>
		/// <param name="parent">The handle of the parent window.</param>
		public void Show(IntPtr parent)
		{
			// Only one Show call proceeds at a time. The flag is set back to true in
			// _modelessForm_VisibleChanged once the dialog's visibility actually changes, so
			// repeated calls made before then are ignored.
			lock (_lock)
			{
				if (!_allowShow)
				{
					return;
				}
				_allowShow = false;
			}

			System.Globalization.CultureInfo currentCI = CultureSupport.CurrentCulture;

			// If the thread has been created but with a different culture, abort and recreate later
			if (_modelessThread != null)
			{
				// The dialog runs on its own thread with a fixed UI culture. If the culture has
				// changed, that thread is aborted and a new one with a new form is built below.
				// ThreadProc catches the abort and disposes the old form.
				if (_modelessThread.CurrentUICulture != currentCI)
				{
					_modelessThread.Abort();
					_modelessThread = null;
					_modelessForm = null;
				}
			}

			// A handle is forced here because the modeless form's insert and visibility events are
			// passed back to this form with BeginInvoke, and BeginInvoke needs a window handle.
			if (!IsHandleCreated)
			{
				CreateHandle();
			}

			if (_modelessThread == null)
			{
				System.Threading.ParameterizedThreadStart ts =
					new System.Threading.ParameterizedThreadStart(ThreadProc);
				_modelessThread = new System.Threading.Thread(ts);
				// A Windows Forms message loop needs a single-threaded apartment. As a background
				// thread, it does not keep the process alive.
				_modelessThread.SetApartmentState(System.Threading.ApartmentState.STA);
				_modelessThread.IsBackground = true;
				_modelessThread.CurrentUICulture = currentCI;
				// One auto-reset event is shared with the modeless form (see
				// InitializeModelessForm). ThreadProc, ShowModeless and _modelessForm_FormClosing
				// set it to release the caller that is waiting on it.
				_modelessResetEvent = new System.Threading.AutoResetEvent(false);

				ThreadProcArgs args = new ThreadProcArgs(this, new Seagull.Framework.Utility.WindowWrapper(parent));

				_modelessThread.Start(args);

				//Wait for the ready state.
				_modelessResetEvent.WaitOne();
			}
			else if (_modelessForm != null)
			{
				// The form already exists on its own thread, so it is shown there, and this call
				// blocks until ShowModeless signals.
				_modelessForm.BeginInvoke(new DelegateVoid(_modelessForm.ShowModeless));
				_modelessResetEvent.WaitOne();
			}
		}

		/// <summary>
		/// Thread' callback.
		/// </summary>
		/// <param name="userData"></param>
		private static void ThreadProc(object userData)
		{
			SymbolForm modelessForm = null;

			try
			{
				ThreadProcArgs args = userData as ThreadProcArgs;
				if (args == null)
				{
					return;
				}

				SymbolForm sForm = args.SymbolForm;
				if (sForm == null)
				{
					return;
				}

				sForm.InitializeModelessForm();

				modelessForm = sForm._modelessForm;
				if (modelessForm == null)
				{
					return;
				}

				modelessForm.Show(args.Parent);
				// This must come after Show(parent), because the thread waiting in Show(IntPtr)
				// expects the dialog to be up when it wakes.
				modelessForm.ModelessResetEvent.Set();

				System.Windows.Forms.Application.Run(new ApplicationContext(modelessForm));
			}
			catch (System.Threading.ThreadAbortException)
			{
				Trace.WriteLine("Symbols Dialog thread has caught an Abort exception");
				modelessForm.Dispose();
			}
		}

		/// <summary>
		/// Creates and configures the modeless instance of the <see cref="SymbolForm"/> class.
		/// </summary>
		private void InitializeModelessForm()
		{
			// Must be called on the dialog thread so the new form's handle belongs to that thread.
			// The settings are copied over because the modeless form is a separate instance.
			this._modelessForm = new SymbolForm();
			this._modelessForm.CharacterInsertedEventHandler +=
								     new InsertCharacterHandler(_modelessForm_CharacterInsertedEventHandler);
			this._modelessForm.FormClosing += new FormClosingEventHandler(_modelessForm_FormClosing);
			this._modelessForm.VisibleChanged += new EventHandler(_modelessForm_VisibleChanged);
			this._modelessForm.ModelessResetEvent = _modelessResetEvent;

			// InitialCharSet has to be set before InitialFontName, because the InitialFontName
			// setter builds the font using the character set stored at that moment.
			this._modelessForm.InitialCharSet = _initialCharSet;
			this._modelessForm.InitialFontSize = _fontSize;
			this._modelessForm.PrinterFontName = _printerFont;
			this._modelessForm.InitialFontName = this.InitialFontName;
			this._modelessForm.AllowedControlCharacters = _allowedControlCharacters;
			this._modelessForm.ReadOnlyFont = _readOnlyFont;
			this._modelessForm.SymbolFontsOnly = _symbolFontsOnly;
			this._modelessForm.CloseOnInsert = _closeOnInsert;
		}

		/// <summary>
		/// Shows the modeless dialog.
		/// </summary>
		private void ShowModeless()
		{
			base.Show();

			if (this._modelessResetEvent != null)
			{
				this._modelessResetEvent.Set();
			}
		}
		
		/// <summary>
		/// Raises the SymbolForm.CharacterInsertedEventHandler event on this form's thread.
		/// </summary>
		/// <param name="from">
		/// The form that inserted the character.
		/// </param>
		/// <param name="character">
		/// The character that was inserted.
		/// </param>
		private void _modelessForm_CharacterInsertedEventHandler(object from, RecentCharacter character)
		{
			// The argument is copied before it is handed to this form's thread, so the two threads
			// do not share one RecentCharacter object.
			RecentCharacter newArgs = new RecentCharacter(character);
			BeginInvoke(CharacterInsertedEventHandler, new object[] { from, newArgs });
		}

		/// <summary>
		/// Raised when the dialog's visibility changes.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event parameters.</param>
		private void _modelessForm_VisibleChanged(object sender, EventArgs e)
		{
			// Each visibility change flips the flag, so it assumes the events alternate between
			// shown and hidden. Any visibility change also lets Show run again.
			lock (_lock)
			{
				if (!_allowShow)
				{
					_allowShow = true;
				}
				ModelessVisible = !_modelessVisible;
			}
			// Subscribers are notified on this form's thread, not the dialog thread.
			BeginInvoke(_modelessVisibilityChanged, sender, e);
		}

		/// <summary>
		/// Hides and saves the modeless form when it is closed; it is only really closed
		/// when a close was requested through InvokeClose.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The event parameters.</param>
		private void _modelessForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Every close request, including the user's Close button and system close, hides the
			// dialog and saves its state. It also releases any thread waiting in InvokeClose.
			_modelessForm.HideAndSave();
			_modelessResetEvent.Set();
			// Only a close started through InvokeClose really closes the form and ends this
			// thread's message loop. Every other close is cancelled, so the same form and thread
			// are reused by the next Show.
			if (_modelessForm.IsDummyClosing)
			{
				Application.ExitThread();
				return;
			}

			e.Cancel = true;
		}

		#endregion

		#region IDisposable
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				if (_modelessForm != null)
				{
					// The modeless form lives on another thread, so it is disposed through
					// InvokeDispose.
					_modelessForm.InvokeDispose();
				}
			}

			base.Dispose(disposing);
		}
		#endregion

		#region Windows form designer generated code
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.TableLayoutPanel formTableLayout;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.Button insertButton;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage symbolsPage;
		/// <summary>
		/// InvokeClose marks the close as real before it queues it onto the dialog thread. It then
		/// blocks until _modelessForm_FormClosing sets the shared event.
		/// </summary>
		private System.Windows.Forms.TableLayoutPanel symbolsTableLayout;
		private System.Windows.Forms.TabPage controlCharPage;
		private System.Windows.Forms.TableLayoutPanel fontTableLayout;
		private System.Windows.Forms.Label fontNameLabel;
		private System.Windows.Forms.ComboBox subSetComboBox;
		private System.Windows.Forms.Label subsetNameLabel;
		private System.Windows.Forms.ComboBox fontComboBox;
		private System.Windows.Forms.TableLayoutPanel characetrInfoTableLayout;
		private System.Windows.Forms.Label characterCodeLabel;
		private System.Windows.Forms.TextBox characterCodeTextBox;
		private CharacterMapControl characterMap;
		private RecentCharacterControl recentCharacterMap;
		private System.Windows.Forms.Label charNameLabel;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private System.Windows.Forms.ColumnHeader character;
		private System.Windows.Forms.ColumnHeader characterName;
		private System.Windows.Forms.ColumnHeader characterHexValue;
		private System.Windows.Forms.ColumnHeader characterAsciiValue;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TableLayoutPanel buttonTableLayout;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
		private System.Windows.Forms.ComboBox sizeComboBox;
		private System.Windows.Forms.Label sizeLabel;
		private ControlCharacterListView controlCharacterListView;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymbolForm));
			this.formTableLayout = new System.Windows.Forms.TableLayoutPanel();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.symbolsPage = new System.Windows.Forms.TabPage();
			this.symbolsTableLayout = new System.Windows.Forms.TableLayoutPanel();
			this.fontTableLayout = new System.Windows.Forms.TableLayoutPanel();
			this.fontNameLabel = new System.Windows.Forms.Label();
			this.subSetComboBox = new System.Windows.Forms.ComboBox();
			this.subsetNameLabel = new System.Windows.Forms.Label();
			this.fontComboBox = new System.Windows.Forms.ComboBox();
			this.characterMap = new Seagull.Text.Symbols.CharacterMapControl();
			this.characetrInfoTableLayout = new System.Windows.Forms.TableLayoutPanel();
			this.characterCodeLabel = new System.Windows.Forms.Label();
			this.characterCodeTextBox = new System.Windows.Forms.TextBox();
			this.charNameLabel = new System.Windows.Forms.Label();
			this.controlCharPage = new System.Windows.Forms.TabPage();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.controlCharacterListView = new Seagull.Text.Symbols.ControlCharacterListView();
			this.character = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.characterName = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.characterHexValue = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.characterAsciiValue = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.label1 = new System.Windows.Forms.Label();
			this.recentCharacterMap = new Seagull.Text.Symbols.RecentCharacterControl();
			this.buttonTableLayout = new System.Windows.Forms.TableLayoutPanel();
			this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
			this.closeButton = new System.Windows.Forms.Button();
			this.insertButton = new System.Windows.Forms.Button();
			this.sizeComboBox = new System.Windows.Forms.ComboBox();
			this.sizeLabel = new System.Windows.Forms.Label();
			this.formTableLayout.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.symbolsPage.SuspendLayout();
			this.symbolsTableLayout.SuspendLayout();
			this.fontTableLayout.SuspendLayout();
			this.characetrInfoTableLayout.SuspendLayout();
			this.controlCharPage.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.buttonTableLayout.SuspendLayout();
			this.flowLayoutPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// formTableLayout
			// 
			resources.ApplyResources(this.formTableLayout, "formTableLayout");
			this.formTableLayout.Controls.Add(this.tabControl1, 0, 0);
			this.formTableLayout.Controls.Add(this.label1, 0, 1);
			this.formTableLayout.Controls.Add(this.recentCharacterMap, 0, 2);
			this.formTableLayout.Controls.Add(this.buttonTableLayout, 0, 3);
			this.formTableLayout.Name = "formTableLayout";
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.symbolsPage);
			this.tabControl1.Controls.Add(this.controlCharPage);
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabControl1_Selected);
			// 
			// symbolsPage
			// 
			this.symbolsPage.Controls.Add(this.symbolsTableLayout);
			resources.ApplyResources(this.symbolsPage, "symbolsPage");
			this.symbolsPage.Name = "symbolsPage";
			this.symbolsPage.UseVisualStyleBackColor = true;
			// 
			// symbolsTableLayout
			// 
			resources.ApplyResources(this.symbolsTableLayout, "symbolsTableLayout");
			this.symbolsTableLayout.Controls.Add(this.fontTableLayout, 0, 0);
			this.symbolsTableLayout.Controls.Add(this.characterMap, 0, 1);
			this.symbolsTableLayout.Controls.Add(this.characetrInfoTableLayout, 0, 2);
			this.symbolsTableLayout.Name = "symbolsTableLayout";
			// 
			// fontTableLayout
			// 
			resources.ApplyResources(this.fontTableLayout, "fontTableLayout");
			this.fontTableLayout.Controls.Add(this.fontNameLabel, 0, 0);
			this.fontTableLayout.Controls.Add(this.subSetComboBox, 3, 0);
			this.fontTableLayout.Controls.Add(this.subsetNameLabel, 2, 0);
			this.fontTableLayout.Controls.Add(this.fontComboBox, 1, 0);
			this.fontTableLayout.Name = "fontTableLayout";
			// 
			// fontNameLabel
			// 
			resources.ApplyResources(this.fontNameLabel, "fontNameLabel");
			this.fontNameLabel.Name = "fontNameLabel";
			// 
			// subSetComboBox
			// 
			resources.ApplyResources(this.subSetComboBox, "subSetComboBox");
			this.subSetComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.subSetComboBox.FormattingEnabled = true;
			this.subSetComboBox.Name = "subSetComboBox";
			this.subSetComboBox.SelectedIndexChanged += new System.EventHandler(this.subSetComboBox_SelectedIndexChanged);
			// 
			// subsetNameLabel
			// 
			resources.ApplyResources(this.subsetNameLabel, "subsetNameLabel");
			this.subsetNameLabel.Name = "subsetNameLabel";
			// 
			// fontComboBox
			// 
			resources.ApplyResources(this.fontComboBox, "fontComboBox");
			this.fontComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.fontComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.fontComboBox.DisplayMember = "Name";
			this.fontComboBox.FormattingEnabled = true;
			this.fontComboBox.Name = "fontComboBox";
			this.fontComboBox.ValueMember = "Name";
			this.fontComboBox.SelectedIndexChanged += new System.EventHandler(this.fontComboBox_SelectedIndexChanged);
			this.fontComboBox.Validating += new System.ComponentModel.CancelEventHandler(this.fontComboBox_Validating);
			// 
			// characterMap
			// 
			this.characterMap.CellSize = 32;
			this.characterMap.DisplayFont = new System.Drawing.Font("Microsoft Sans Serif", 16F);
			resources.ApplyResources(this.characterMap, "characterMap");
			this.characterMap.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.characterMap.HasFocus = true;
			this.characterMap.Name = "characterMap";
			this.characterMap.SelectedCharacterValue = 32;
			this.characterMap.OnSelectionChanged += new System.EventHandler(this.characterMap_SelectionChanged);
			this.characterMap.Enter += new System.EventHandler(this.characterMap_Enter);
			this.characterMap.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.characterMap_MouseDoubleClick);
			// 
			// characetrInfoTableLayout
			// 
			resources.ApplyResources(this.characetrInfoTableLayout, "characetrInfoTableLayout");
			this.characetrInfoTableLayout.Controls.Add(this.characterCodeLabel, 1, 0);
			this.characetrInfoTableLayout.Controls.Add(this.characterCodeTextBox, 2, 0);
			this.characetrInfoTableLayout.Controls.Add(this.charNameLabel, 0, 0);
			this.characetrInfoTableLayout.Name = "characetrInfoTableLayout";
			// 
			// characterCodeLabel
			// 
			resources.ApplyResources(this.characterCodeLabel, "characterCodeLabel");
			this.characterCodeLabel.BackColor = System.Drawing.Color.Transparent;
			this.characterCodeLabel.Name = "characterCodeLabel";
			// 
			// characterCodeTextBox
			// 
			resources.ApplyResources(this.characterCodeTextBox, "characterCodeTextBox");
			this.characterCodeTextBox.Name = "characterCodeTextBox";
			this.characterCodeTextBox.TextChanged += new System.EventHandler(this.characterCodeTextBox_TextChanged);
			// 
			// charNameLabel
			// 
			resources.ApplyResources(this.charNameLabel, "charNameLabel");
			this.charNameLabel.Name = "charNameLabel";
			// 
			// controlCharPage
			// 
			this.controlCharPage.Controls.Add(this.tableLayoutPanel2);
			resources.ApplyResources(this.controlCharPage, "controlCharPage");
			this.controlCharPage.Name = "controlCharPage";
			this.controlCharPage.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanel2
			// 
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(this.controlCharacterListView, 0, 0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			// 
			// controlCharacterListView
			// 
			this.controlCharacterListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.character,
            this.characterName,
            this.characterAsciiValue,
            this.characterHexValue});
			resources.ApplyResources(this.controlCharacterListView, "controlCharacterListView");
			this.controlCharacterListView.FullRowSelect = true;
			this.controlCharacterListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.controlCharacterListView.MultiSelect = false;
			this.controlCharacterListView.Name = "controlCharacterListView";
			this.controlCharacterListView.ShowGroups = false;
			this.controlCharacterListView.UseCompatibleStateImageBehavior = false;
			this.controlCharacterListView.View = System.Windows.Forms.View.Details;
			this.controlCharacterListView.SelectedIndexChanged += new System.EventHandler(this.controlCharacterListView_SelectedIndexChanged);
			this.controlCharacterListView.DoubleClick += new System.EventHandler(this.controlCharacterListView_DoubleClick);
			this.controlCharacterListView.Resize += new System.EventHandler(this.listView1_Resize);
			// 
			// character
			// 
			resources.ApplyResources(this.character, "character");
			// 
			// characterName
			// 
			resources.ApplyResources(this.characterName, "characterName");
			// 
			// characterHexValue
			// 
			resources.ApplyResources(this.characterHexValue, "characterHexValue");
			// 
			// characterAsciiValue
			// 
			resources.ApplyResources(this.characterAsciiValue, "characterAsciiValue");
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.BackColor = System.Drawing.SystemColors.Control;
			this.label1.Name = "label1";
			// 
			// recentCharacterMap
			// 
			this.recentCharacterMap.AllowedControlCharacters = Seagull.Text.Symbols.SymbolForm.AllowedControlCharactersEnum.All;
			this.recentCharacterMap.BackColor = System.Drawing.SystemColors.Control;
			this.recentCharacterMap.CellSize = 32;
			this.recentCharacterMap.CharacterMap = this.characterMap;
			resources.ApplyResources(this.recentCharacterMap, "recentCharacterMap");
			this.recentCharacterMap.HasFocus = false;
			this.recentCharacterMap.MyProperty = 0;
			this.recentCharacterMap.Name = "recentCharacterMap";
			this.recentCharacterMap.ReadOnly = false;
			this.recentCharacterMap.SymbolsOnly = false;
			this.recentCharacterMap.OnSelectionChanged += new System.EventHandler(this.recentCharacterMap_SelectionChanged);
			this.recentCharacterMap.Enter += new System.EventHandler(this.recentCharacterMap_Enter);
			this.recentCharacterMap.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.recentCharacterMap_MouseDoubleClick);
			// 
			// buttonTableLayout
			// 
			resources.ApplyResources(this.buttonTableLayout, "buttonTableLayout");
			this.buttonTableLayout.Controls.Add(this.flowLayoutPanel2, 2, 0);
			this.buttonTableLayout.Controls.Add(this.sizeComboBox, 1, 0);
			this.buttonTableLayout.Controls.Add(this.sizeLabel, 0, 0);
			this.buttonTableLayout.Name = "buttonTableLayout";
			// 
			// flowLayoutPanel2
			// 
			resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
			this.flowLayoutPanel2.Controls.Add(this.closeButton);
			this.flowLayoutPanel2.Controls.Add(this.insertButton);
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			// 
			// closeButton
			// 
			resources.ApplyResources(this.closeButton, "closeButton");
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Name = "closeButton";
			this.closeButton.UseVisualStyleBackColor = true;
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// insertButton
			// 
			resources.ApplyResources(this.insertButton, "insertButton");
			this.insertButton.Name = "insertButton";
			this.insertButton.UseVisualStyleBackColor = true;
			this.insertButton.Click += new System.EventHandler(this.insertButton_Click);
			// 
			// sizeComboBox
			// 
			resources.ApplyResources(this.sizeComboBox, "sizeComboBox");
			this.sizeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.sizeComboBox.FormattingEnabled = true;
			this.sizeComboBox.Name = "sizeComboBox";
			this.sizeComboBox.SelectedIndexChanged += new System.EventHandler(this.sizeComboBox_SelectedIndexChanged);
			// 
			// sizeLabel
			// 
			resources.ApplyResources(this.sizeLabel, "sizeLabel");
			this.sizeLabel.Name = "sizeLabel";
			// 
			// SymbolForm
			// 
			this.AcceptButton = this.insertButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.closeButton;
			this.Controls.Add(this.formTableLayout);
			this.DoubleBuffered = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SymbolForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SymbolForm_FormClosing);
			this.Load += new System.EventHandler(this.Form1_Load);
			this.VisibleChanged += new System.EventHandler(this.SymbolForm_VisibleChanged);
			this.formTableLayout.ResumeLayout(false);
			this.formTableLayout.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.symbolsPage.ResumeLayout(false);
			this.symbolsTableLayout.ResumeLayout(false);
			this.symbolsTableLayout.PerformLayout();
			this.fontTableLayout.ResumeLayout(false);
			this.fontTableLayout.PerformLayout();
			this.characetrInfoTableLayout.ResumeLayout(false);
			this.characetrInfoTableLayout.PerformLayout();
			this.controlCharPage.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			this.buttonTableLayout.ResumeLayout(false);
			this.buttonTableLayout.PerformLayout();
			this.flowLayoutPanel2.ResumeLayout(false);
			this.flowLayoutPanel2.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion
	}
}
