using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Seagull.Text.Symbols
{
	/// <summary>
	/// A scrollable grid of the characters of <see cref="DisplayFont"/>, one per cell, of which one can be
	/// selected with the mouse or the keyboard.
	/// </summary>
	public class CharacterMapControl : UserControl
	{
		private Font _displayFont;
		private Font _cellFont;
		private int _cellSize = 32;
		private bool _hasFocus;
		private List<int> _characters = new List<int>();
		private int _selectedIndex = -1;
		private VScrollBar _scrollBar = new VScrollBar();

		/// <summary>
		/// Raised when the selected character changes.
		/// </summary>
		public event EventHandler OnSelectionChanged;

		public CharacterMapControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
			         ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			BackColor = SystemColors.Window;
			_scrollBar.Dock = DockStyle.Right;
			_scrollBar.ValueChanged += delegate { Invalidate(); };
			Controls.Add(_scrollBar);
		}

		/// <summary>
		/// Gets or sets the font whose characters are shown; the selection stays if the font holds it.
		/// </summary>
		public Font DisplayFont
		{
			get { return _displayFont; }
			set
			{
				int selected = SelectedCharacterValue;
				_displayFont = value;
				_characters.Clear();
				foreach (UnicodeUtility.FontRange range in UnicodeUtility.GetUnicodeRangesForFont(value))
				{
					for (int c = range.Low; c <= range.High; c++)
					{
						_characters.Add(c);
					}
				}
				_selectedIndex = _characters.BinarySearch(selected);
				if (_selectedIndex < 0)
				{
					_selectedIndex = _characters.Count > 0 ? 0 : -1;
				}
				UpdateCells();
			}
		}

		/// <summary>
		/// Gets or sets the width and height of a cell in pixels.
		/// </summary>
		public int CellSize
		{
			get { return _cellSize; }
			set
			{
				_cellSize = value;
				UpdateCells();
			}
		}

		/// <summary>
		/// Gets or sets whether this map (rather than the recent characters) holds the selection to insert.
		/// </summary>
		public bool HasFocus
		{
			get { return _hasFocus; }
			set
			{
				_hasFocus = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the selected character code, -1 for none; setting a code the font lacks selects the
		/// next character it holds.
		/// </summary>
		public int SelectedCharacterValue
		{
			get { return _selectedIndex >= 0 ? _characters[_selectedIndex] : -1; }
			set
			{
				int index = _characters.BinarySearch(value);
				SelectIndex(value < 0 ? -1 : index >= 0 ? index : ~index < _characters.Count ? ~index : -1, true);
			}
		}

		private int Columns
		{
			get { return Math.Max(1, (ClientSize.Width - _scrollBar.Width) / _cellSize); }
		}

		private int VisibleRows
		{
			get { return Math.Max(1, ClientSize.Height / _cellSize); }
		}

		public bool ContainsCharacter(ushort character)
		{
			return _characters.BinarySearch(character) >= 0;
		}

		/// <summary>
		/// Selects a character the font holds.
		/// </summary>
		/// <param name="character">The character code.</param>
		/// <param name="raiseSelectionChanged">Whether <see cref="OnSelectionChanged"/> is raised.</param>
		public void SetSelectedCharacterValue(ushort character, bool raiseSelectionChanged)
		{
			int index = _characters.BinarySearch(character);
			if (index >= 0)
			{
				SelectIndex(index, raiseSelectionChanged);
			}
		}

		/// <summary>
		/// Gets the index of the character in the cell at the point, -1 if there is none.
		/// </summary>
		public int GetCharacterIndexAtPoint(int x, int y)
		{
			int column = x / _cellSize;
			int index = (_scrollBar.Value + y / _cellSize) * Columns + column;
			return x >= 0 && y >= 0 && column < Columns && index < _characters.Count ? index : -1;
		}

		/// <summary>
		/// Gets the selected character in the display font, or null if none is selected or the map has no focus.
		/// </summary>
		public RecentCharacter GetSelectedCharacter()
		{
			return _hasFocus && _selectedIndex >= 0 ? new RecentCharacter(_characters[_selectedIndex], _displayFont) : null;
		}

		private void SelectIndex(int index, bool raiseSelectionChanged)
		{
			_selectedIndex = index;
			if (index >= 0)
			{
				int row = index / Columns;
				if (row < _scrollBar.Value)
				{
					_scrollBar.Value = row;
				}
				else if (row >= _scrollBar.Value + VisibleRows)
				{
					_scrollBar.Value = Math.Min(_scrollBar.Maximum, row - VisibleRows + 1);
				}
			}
			Invalidate();
			if (raiseSelectionChanged && OnSelectionChanged != null)
			{
				OnSelectionChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sizes the drawing font to the cells and the scroll bar to the rows.
		/// </summary>
		private void UpdateCells()
		{
			if (_displayFont != null)
			{
				_cellFont = new Font(_displayFont.FontFamily, _cellSize * 0.55f, _displayFont.Style, GraphicsUnit.Pixel);
			}
			int rows = (_characters.Count + Columns - 1) / Columns;
			_scrollBar.LargeChange = VisibleRows;
			_scrollBar.Maximum = Math.Max(0, rows - 1);
			_scrollBar.Enabled = rows > VisibleRows;
			if (_selectedIndex >= 0)
			{
				SelectIndex(_selectedIndex, false);
			}
			Invalidate();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdateCells();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			int columns = Columns;
			using (StringFormat format = new StringFormat())
			{
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				for (int row = 0; row <= VisibleRows; row++)
				{
					for (int column = 0; column < columns; column++)
					{
						int index = (_scrollBar.Value + row) * columns + column;
						if (index >= _characters.Count)
						{
							return;
						}
						Rectangle cell = new Rectangle(column * _cellSize, row * _cellSize, _cellSize, _cellSize);
						bool selected = index == _selectedIndex;
						if (selected)
						{
							e.Graphics.FillRectangle(_hasFocus ? SystemBrushes.Highlight : SystemBrushes.ControlLight, cell);
						}
						e.Graphics.DrawRectangle(SystemPens.ControlDark, cell);
						e.Graphics.DrawString(((char)_characters[index]).ToString(), _cellFont,
						                      selected && _hasFocus ? SystemBrushes.HighlightText : SystemBrushes.WindowText, cell, format);
					}
				}
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Select();
			base.OnMouseDown(e);
			int index = GetCharacterIndexAtPoint(e.X, e.Y);
			if (index >= 0)
			{
				SelectIndex(index, true);
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			int value = _scrollBar.Value - Math.Sign(e.Delta) * SystemInformation.MouseWheelScrollLines;
			_scrollBar.Value = Math.Max(0, Math.Min(_scrollBar.Maximum - _scrollBar.LargeChange + 1, value));
		}

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData)
			{
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			int page = Columns * VisibleRows;
			int step = e.KeyCode == Keys.Left ? -1 : e.KeyCode == Keys.Right ? 1 : e.KeyCode == Keys.Up ? -Columns :
				e.KeyCode == Keys.Down ? Columns : e.KeyCode == Keys.PageUp ? -page : e.KeyCode == Keys.PageDown ? page :
				e.KeyCode == Keys.Home ? -_characters.Count : e.KeyCode == Keys.End ? _characters.Count : 0;
			if (step != 0 && _characters.Count > 0)
			{
				SelectIndex(Math.Max(0, Math.Min(_characters.Count - 1, _selectedIndex + step)), true);
				e.Handled = true;
			}
		}
	}
}
