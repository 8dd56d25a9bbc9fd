using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Seagull.Text.Symbols
{
	/// <summary>
	/// A strip of the recently used characters, newest first. A character of a symbol font is shown in its
	/// own font, any other in the font of <see cref="CharacterMap"/>.
	/// </summary>
	public class RecentCharacterControl : UserControl
	{
		private const int MaximumCount = 32;
		private const string DefaultCharacters = "\u00A9\u00AE\u2122\u00B0\u00B1\u00B5\u00A7\u00B6\u20AC\u00A3\u00A5\u00A2\u2022\u2026\u00BC\u00BD\u00BE\u00D7\u00F7\u2020";

		private List<RecentCharacter> _mru = new List<RecentCharacter>();
		private int _selectedIndex = -1;
		private int _cellSize = 32;
		private bool _hasFocus;
		private SymbolForm.AllowedControlCharactersEnum _allowedControlCharacters = SymbolForm.AllowedControlCharactersEnum.All;
		private bool _readOnly;
		private bool _symbolsOnly;

		/// <summary>
		/// Raised when the selected character changes.
		/// </summary>
		public event EventHandler OnSelectionChanged;

		public RecentCharacterControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
			         ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
		}

		/// <summary>
		/// Gets or sets which control characters are shown.
		/// </summary>
		public SymbolForm.AllowedControlCharactersEnum AllowedControlCharacters
		{
			get { return _allowedControlCharacters; }
			set { _allowedControlCharacters = value; Invalidate(); }
		}

		public int CellSize
		{
			get { return _cellSize; }
			set { _cellSize = value; Height = value + 1; Invalidate(); }
		}

		/// <summary>
		/// Gets or sets the character map whose font shows the characters that are not of a symbol font.
		/// </summary>
		public CharacterMapControl CharacterMap { get; set; }

		/// <summary>
		/// Gets or sets whether this strip (rather than the character map) holds the selection to insert.
		/// </summary>
		public bool HasFocus
		{
			get { return _hasFocus; }
			set { _hasFocus = value; Invalidate(); }
		}

		public int MyProperty { get; set; }

		/// <summary>
		/// Gets or sets whether the font cannot be changed: only characters that the character map's font
		/// holds are shown.
		/// </summary>
		public bool ReadOnly
		{
			get { return _readOnly; }
			set { _readOnly = value; Invalidate(); }
		}

		/// <summary>
		/// Gets or sets whether only characters of symbol fonts are shown.
		/// </summary>
		public bool SymbolsOnly
		{
			get { return _symbolsOnly; }
			set { _symbolsOnly = value; Invalidate(); }
		}

		/// <summary>
		/// Gets the selected character, or null if none is selected or the strip has no focus.
		/// </summary>
		public RecentCharacter SelectedCharacter
		{
			get
			{
				List<RecentCharacter> shown = GetShownCharacters();
				return _hasFocus && _selectedIndex >= 0 && _selectedIndex < shown.Count ? shown[_selectedIndex] : null;
			}
		}

		/// <summary>
		/// Gets all recent characters, newest first.
		/// </summary>
		public ReadOnlyCollection<RecentCharacter> MRU
		{
			get { return _mru.AsReadOnly(); }
		}

		/// <summary>
		/// Fills the strip with common symbols.
		/// </summary>
		public void CreateDefaultMRU()
		{
			_mru.Clear();
			foreach (char c in DefaultCharacters)
			{
				_mru.Add(new RecentCharacter(c, CharacterMap != null ? CharacterMap.DisplayFont : Font));
			}
			Invalidate();
		}

		/// <summary>
		/// Puts the character first, removing its older entry.
		/// </summary>
		public void InsertRecentCharacter(int character, Font font)
		{
			RecentCharacter recent = new RecentCharacter(character, font);
			_mru.RemoveAll(delegate(RecentCharacter item)
			{
				return item.Character == character &&
					(!item.IsSymbolFont && !recent.IsSymbolFont || item.Font.FontFamily.Name == font.FontFamily.Name);
			});
			_mru.Insert(0, recent);
			if (_mru.Count > MaximumCount)
			{
				_mru.RemoveAt(MaximumCount);
			}
			_selectedIndex = -1;
			Invalidate();
		}

		/// <summary>
		/// Puts a character that was used again first.
		/// </summary>
		public void QueueRecentCharacter(RecentCharacter character)
		{
			InsertRecentCharacter(character.Character, character.Font);
		}

		/// <summary>
		/// Appends a character (the list is read oldest last).
		/// </summary>
		public void AddRecentCharacter(ushort character, Font font)
		{
			if (_mru.Count < MaximumCount)
			{
				_mru.Add(new RecentCharacter(character, font));
				Invalidate();
			}
		}

		/// <summary>
		/// Gets the character in the cell that was double-clicked, null if there is none.
		/// </summary>
		public RecentCharacter GetCharacterForDoubleClick(MouseEventArgs e)
		{
			List<RecentCharacter> shown = GetShownCharacters();
			int index = e.X / _cellSize;
			return e.X >= 0 && index < shown.Count ? shown[index] : null;
		}

		/// <summary>
		/// Gets the recent characters that the options allow.
		/// </summary>
		private List<RecentCharacter> GetShownCharacters()
		{
			return _mru.FindAll(delegate(RecentCharacter item)
			{
				bool symbol = item.IsSymbolFont;
				return (!_symbolsOnly || symbol) &&
					(_allowedControlCharacters != SymbolForm.AllowedControlCharactersEnum.None || item.Character >= 0x20) &&
					(_allowedControlCharacters != SymbolForm.AllowedControlCharactersEnum.AllExceptNull || item.Character != 0) &&
					(!_readOnly || CharacterMap == null || (symbol ? item.Font.FontFamily.Name == CharacterMap.DisplayFont.FontFamily.Name
						: CharacterMap.ContainsCharacter((ushort)item.Character)));
			});
		}

		private Font GetDisplayFont(RecentCharacter item)
		{
			return item.IsSymbolFont || CharacterMap == null ? item.Font : CharacterMap.DisplayFont;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			List<RecentCharacter> shown = GetShownCharacters();
			using (StringFormat format = new StringFormat())
			{
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				for (int i = 0; i < shown.Count && i * _cellSize < ClientSize.Width; i++)
				{
					Rectangle cell = new Rectangle(i * _cellSize, 0, _cellSize - 1, _cellSize - 1);
					bool selected = _hasFocus && i == _selectedIndex;
					e.Graphics.FillRectangle(selected ? SystemBrushes.Highlight : SystemBrushes.Window, cell);
					e.Graphics.DrawRectangle(SystemPens.ControlDark, cell);
					Font font = GetDisplayFont(shown[i]);
					using (Font cellFont = new Font(font.FontFamily, _cellSize * 0.55f, font.Style, GraphicsUnit.Pixel))
					{
						e.Graphics.DrawString(((char)shown[i].Character).ToString(), cellFont,
						                      selected ? SystemBrushes.HighlightText : SystemBrushes.WindowText, cell, format);
					}
				}
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Select();
			base.OnMouseDown(e);
			int index = e.X / _cellSize;
			if (index < GetShownCharacters().Count)
			{
				_selectedIndex = index;
				Invalidate();
				if (OnSelectionChanged != null)
				{
					OnSelectionChanged(this, EventArgs.Empty);
				}
			}
		}
	}
}
