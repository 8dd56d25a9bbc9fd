using System.Drawing;

namespace Seagull.Text.Symbols
{
	/// <summary>
	/// A character and the font it was chosen in: an inserted character and an entry of the recent characters.
	/// </summary>
	public class RecentCharacter
	{
		private int _character;
		private Font _font;

		public RecentCharacter(int character, Font font)
		{
			_character = character;
			_font = font;
		}

		/// <summary>
		/// Copies the character with a font of its own, so that the copy can be handed to another thread.
		/// </summary>
		public RecentCharacter(RecentCharacter other)
			: this(other.Character, (Font)other.Font.Clone())
		{
		}

		/// <summary>
		/// Gets the character code.
		/// </summary>
		public int Character
		{
			get { return _character; }
		}

		public Font Font
		{
			get { return _font; }
		}

		/// <summary>
		/// Gets whether the character belongs to a symbol font (and so only means something in that font).
		/// </summary>
		public bool IsSymbolFont
		{
			get { return UnicodeUtility.IsSymbolFont(_font); }
		}
	}
}
