using System;
using System.Collections.Generic;
using System.Linq;

namespace Program
{
    /// <summary>
    /// The start: reads the command and runs the job of the part it names. Each command stands
    /// in its own file, which adds itself to the list through <see cref="AddCommand"/>.
    /// </summary>
    internal static partial class Program
    {
        #region Commands

        private static SortedDictionary<string, KeyValuePair<string, Func<string[], int>>> _commands;

        /// <summary>Adds a command: its name, the arguments it takes and what runs it.</summary>
        private static bool AddCommand(string name, string arguments, Func<string[], int> run)
        {
            if (_commands == null)
                _commands = new SortedDictionary<string, KeyValuePair<string, Func<string[], int>>>();
            _commands[name] = new KeyValuePair<string, Func<string[], int>>(arguments, run);
            return true;
        }

        /// <summary>Prints the arguments a command takes and returns the exit code of a mistaken command line.</summary>
        private static int Usage(string command)
        {
            Console.Error.WriteLine("usage: Program " + command + " " + _commands[command].Key);
            return 2;
        }

        #endregion

        [STAThread]
        private static int Main(string[] args)
        {
            if (_commands == null || args.Length == 0 || !_commands.ContainsKey(args[0]))
            {
                Console.Error.WriteLine("usage: Program <command> ...");
                foreach (var command in _commands ?? Enumerable.Empty<KeyValuePair<string, KeyValuePair<string, Func<string[], int>>>>())
                    Console.Error.WriteLine("  Program " + command.Key + " " + command.Value.Key);
                return 2;
            }
            try
            {
                return _commands[args[0]].Value(args.Skip(1).ToArray());
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception.GetType().Name + ": " + exception.Message);
                return 1;
            }
        }
    }
}
