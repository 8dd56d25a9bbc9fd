using System.Windows.Forms;

namespace Seagull.Text.Symbols
{
	/// <summary>
	/// Lists the control characters: character, name, decimal value and hexadecimal value.
	/// </summary>
	public class ControlCharacterListView : ListView
	{
		private static readonly string[] _abbreviations =
			"NUL SOH STX ETX EOT ENQ ACK BEL BS HT LF VT FF CR SO SI DLE DC1 DC2 DC3 DC4 NAK SYN ETB CAN EM SUB ESC FS GS RS US".Split(' ');

		/// <summary>
		/// Fills the list with the control characters 00-1F.
		/// </summary>
		/// <param name="includeNull">Whether NUL is listed.</param>
		public void PopulateControl(bool includeNull)
		{
			BeginUpdate();
			Items.Clear();
			for (int value = includeNull ? 0 : 1; value < _abbreviations.Length; value++)
			{
				Items.Add(new ListViewItem(new string[] {
					_abbreviations[value], UnicodeUtility.GetUnicodeCharacterName(value), value.ToString(), value.ToString("X2") }));
			}
			EndUpdate();
		}

		public void EnableDoubleBuffering()
		{
			DoubleBuffered = true;
		}
	}
}
