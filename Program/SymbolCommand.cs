/*
 * Registers the symbol command, which shows the symbol dialog modally, optionally starting on a
 * given font, and prints the inserted character as a U+ hex code followed by its font name.
 */
using System;
using System.Windows.Forms;
using Seagull.Text.Symbols;

namespace Program
{
    internal static partial class Program
    {
        private static readonly bool _symbolAdded = AddCommand("symbol", "[font]", Symbol);

        /// <summary>Shows the Insert Symbol dialog (009) modally and prints the character inserted: code and font.</summary>
        private static int Symbol(string[] args)
        {
            using (SymbolForm form = new SymbolForm())
            {
                form.CloseOnInsert = true;
                if (args.Length > 0)
                    form.InitialFontName = args[0];
                // Nothing prints unless the dialog returns OK and a character was inserted. The
                // code is written in hexadecimal padded to at least four digits.
                if (form.ShowDialog() == DialogResult.OK && form.LastInsertedCharacter != null)
                    Console.WriteLine("U+{0:X4} {1}", form.LastInsertedCharacter.Character, form.LastInsertedCharacter.Font.Name);
            }
            return 0;
        }
    }
}
