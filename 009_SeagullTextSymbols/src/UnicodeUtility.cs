using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace Seagull.Text.Symbols
{
	/// <summary>
	/// Unicode facts about fonts and characters: the characters a font holds (read from the character map,
	/// 'cmap', of the font file that fontconfig finds for it), character names and block names (from the
	/// Unicode Character Database files UnicodeData.txt and Blocks.txt of Debian's unicode-data).
	/// </summary>
	public static class UnicodeUtility
	{
		/// <summary>
		/// A range of consecutive character codes.
		/// </summary>
		public struct FontRange
		{
			public ushort Low;
			public ushort High;
		}

		/// <summary>
		/// The characters of a font file and whether it is a symbol font (Microsoft symbol encoding).
		/// </summary>
		private class FontCharacters
		{
			public bool IsSymbol;
			public List<FontRange> Ranges = new List<FontRange>();
		}

		private const string UnicodeDirectory = "/usr/share/unicode";

		private static readonly object _lock = new object();
		private static Dictionary<string, FontCharacters> _fonts = new Dictionary<string, FontCharacters>();
		private static Dictionary<int, string> _names;
		private static List<KeyValuePair<FontRange, string>> _nameRanges;
		private static List<KeyValuePair<FontRange, string>> _blocks;

		/// <summary>
		/// Determines whether the font is a symbol font, whose characters lie at F020-F0FF.
		/// </summary>
		public static bool IsSymbolFont(Font font)
		{
			return GetFontCharacters(font).IsSymbol;
		}

		/// <summary>
		/// Gets the ranges of characters the font holds, split where a Unicode block begins.
		/// </summary>
		public static List<FontRange> GetUnicodeRangesForFont(Font font)
		{
			return new List<FontRange>(GetFontCharacters(font).Ranges);
		}

		/// <summary>
		/// Gets the name of the Unicode block that holds the first character of the range; empty when unknown.
		/// </summary>
		public static string MapUnicodeRangeToBlockName(FontRange range)
		{
			LoadUnicodeData();
			foreach (KeyValuePair<FontRange, string> block in _blocks)
			{
				if (block.Key.Low <= range.Low && range.Low <= block.Key.High)
				{
					return block.Value;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Gets the Unicode name of a character (the old name of a control character); empty when unknown.
		/// </summary>
		public static string GetUnicodeCharacterName(int character)
		{
			LoadUnicodeData();
			string name;
			if (_names.TryGetValue(character, out name))
			{
				return name;
			}
			foreach (KeyValuePair<FontRange, string> range in _nameRanges)
			{
				if (range.Key.Low <= character && character <= range.Key.High)
				{
					return range.Value;
				}
			}
			return string.Empty;
		}

		private static void LoadUnicodeData()
		{
			lock (_lock)
			{
				if (_names != null)
				{
					return;
				}
				Dictionary<int, string> names = new Dictionary<int, string>();
				_nameRanges = new List<KeyValuePair<FontRange, string>>();
				_blocks = new List<KeyValuePair<FontRange, string>>();
				int first = 0;
				// 0041;LATIN CAPITAL LETTER A;Lu;0;L;;;;;N;;;;0061;
				foreach (string line in ReadLines("UnicodeData.txt"))
				{
					string[] fields = line.Split(';');
					int code = int.Parse(fields[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
					if (fields[1].EndsWith(", First>"))
					{
						first = code;
					}
					else if (fields[1].EndsWith(", Last>") && code <= 0xFFFF)
					{
						_nameRanges.Add(new KeyValuePair<FontRange, string>(
							Range(first, code), fields[1].Substring(1, fields[1].IndexOf(',') - 1)));
					}
					else
					{
						names[code] = fields[1].StartsWith("<") ? fields[10] : fields[1];
					}
				}
				// 0000..007F; Basic Latin
				foreach (string line in ReadLines("Blocks.txt"))
				{
					string[] fields = line.Split(new string[] { "..", ";" }, StringSplitOptions.None);
					int low = int.Parse(fields[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
					int high = int.Parse(fields[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
					if (low <= 0xFFFF)
					{
						_blocks.Add(new KeyValuePair<FontRange, string>(Range(low, Math.Min(high, 0xFFFF)), fields[2].Trim()));
					}
				}
				_names = names;
			}
		}

		private static IEnumerable<string> ReadLines(string fileName)
		{
			string path = Path.Combine(UnicodeDirectory, fileName);
			if (!File.Exists(path))
			{
				yield break;
			}
			foreach (string line in File.ReadLines(path))
			{
				if (line.Length > 0 && line[0] != '#')
				{
					yield return line;
				}
			}
		}

		private static FontRange Range(int low, int high)
		{
			FontRange range;
			range.Low = (ushort)low;
			range.High = (ushort)high;
			return range;
		}

		private static FontCharacters GetFontCharacters(Font font)
		{
			string family = font.FontFamily.Name;
			lock (_lock)
			{
				FontCharacters characters;
				if (!_fonts.TryGetValue(family, out characters))
				{
					characters = ReadFontCharacters(FindFontFile(family));
					_fonts[family] = characters;
				}
				return characters;
			}
		}

		/// <summary>
		/// Asks fontconfig for the file of the font family.
		/// </summary>
		private static string FindFontFile(string family)
		{
			StringBuilder pattern = new StringBuilder();
			foreach (char c in family)
			{
				pattern.Append("\\-:,\"".IndexOf(c) >= 0 ? "\\" + c : c.ToString());
			}
			ProcessStartInfo start = new ProcessStartInfo("fc-match", "-f %{file} \"" + pattern + "\"");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			try
			{
				using (Process process = Process.Start(start))
				{
					string file = process.StandardOutput.ReadToEnd();
					process.WaitForExit();
					return file;
				}
			}
			catch (System.ComponentModel.Win32Exception)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Reads the characters from the 'cmap' table of a TrueType/OpenType file (a collection's first font):
		/// the Microsoft symbol subtable (3,0) if there is one, else the Unicode subtable of format 12 or 4.
		/// </summary>
		private static FontCharacters ReadFontCharacters(string file)
		{
			FontCharacters characters = new FontCharacters();
			if (!File.Exists(file))
			{
				return characters;
			}
			byte[] data = File.ReadAllBytes(file);
			if (data.Length < 12 || Array.IndexOf(new[] { "\0\u0001\0\0", "OTTO", "true", "ttcf" }, Encoding.ASCII.GetString(data, 0, 4)) < 0)
			{
				return characters;
			}
			int font = Encoding.ASCII.GetString(data, 0, 4) == "ttcf" ? (int)U32(data, 12) : 0;
			int cmap = -1;
			for (int i = 0, count = U16(data, font + 4); i < count; i++)
			{
				if (Encoding.ASCII.GetString(data, font + 12 + 16 * i, 4) == "cmap")
				{
					cmap = (int)U32(data, font + 12 + 16 * i + 8);
				}
			}
			if (cmap < 0)
			{
				return characters;
			}
			int best = -1, bestRank = 0;
			for (int i = 0, count = U16(data, cmap + 2); i < count; i++)
			{
				int platform = U16(data, cmap + 4 + 8 * i), encoding = U16(data, cmap + 6 + 8 * i);
				int table = cmap + (int)U32(data, cmap + 8 + 8 * i), format = U16(data, table);
				bool unicode = platform == 0 || (platform == 3 && (encoding == 1 || encoding == 10));
				int rank = platform == 3 && encoding == 0 ? 3 : !unicode ? 0 : format == 12 ? 2 : format == 4 ? 1 : 0;
				if (rank > bestRank)
				{
					best = table;
					bestRank = rank;
				}
			}
			characters.IsSymbol = bestRank == 3;
			if (best < 0)
			{
				return characters;
			}
			List<int> blockStarts = new List<int>();
			LoadUnicodeData();
			foreach (KeyValuePair<FontRange, string> block in _blocks)
			{
				blockStarts.Add(block.Key.Low);
			}
			if (U16(data, best) == 12)
			{
				for (int i = 0, count = (int)U32(data, best + 12); i < count; i++)
				{
					int start = (int)U32(data, best + 16 + 12 * i), end = (int)Math.Min(U32(data, best + 20 + 12 * i), 0xFFFF);
					for (int c = start; c <= end; c++)
					{
						AddCharacter(characters.Ranges, c, blockStarts);
					}
				}
			}
			else if (U16(data, best) == 4)
			{
				int segments = U16(data, best + 6) / 2;
				for (int i = 0; i < segments; i++)
				{
					int end = U16(data, best + 14 + 2 * i);
					int start = U16(data, best + 16 + 2 * (segments + i));
					int delta = U16(data, best + 16 + 2 * (2 * segments + i));
					int rangeOffsetAt = best + 16 + 2 * (3 * segments + i), rangeOffset = U16(data, rangeOffsetAt);
					for (int c = start; c <= end && c != 0xFFFF; c++)
					{
						int glyph = rangeOffset == 0 ? c : U16(data, rangeOffsetAt + rangeOffset + 2 * (c - start));
						if (rangeOffset == 0 ? ((glyph + delta) & 0xFFFF) != 0 : glyph != 0)
						{
							AddCharacter(characters.Ranges, c, blockStarts);
						}
					}
				}
			}
			return characters;
		}

		private static void AddCharacter(List<FontRange> ranges, int character, List<int> blockStarts)
		{
			int last = ranges.Count - 1;
			if (last >= 0 && ranges[last].High + 1 == character && blockStarts.BinarySearch(character) < 0)
			{
				ranges[last] = Range(ranges[last].Low, character);
			}
			else
			{
				ranges.Add(Range(character, character));
			}
		}

		private static int U16(byte[] data, int offset)
		{
			return (data[offset] << 8) | data[offset + 1];
		}

		private static uint U32(byte[] data, int offset)
		{
			return (uint)((data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3]);
		}
	}
}
