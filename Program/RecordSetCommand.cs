/*
 * Registers the recordset command, which builds a record set from the text of a setup file and
 * uses whatever record set PromptForCredentialsIfNeeded returns. On error it prints the code and
 * message to standard error and returns 1. Otherwise it prints a header line of field names and
 * one tab-separated line per row, then closes the set.
 */
using System;
using System.IO;
using System.Linq;
using Seagull.Data;
using Seagull.Data.Core;

namespace Program
{
    internal static partial class Program
    {
        private static readonly bool _recordSetAdded = AddCommand("recordset", "<database setup.xml>", RecordSetRows);

        /// <summary>
        /// Opens the record set a database setup file describes (008), asking for credentials when the database refuses
        /// the login, and prints its field names and rows, tab separated.
        /// </summary>
        private static int RecordSetRows(string[] args)
        {
            string xml = File.ReadAllText(args[0]);
            var options = new RecordSetOptions();
            RecordSet recordSet = RecordSetSupport.PromptForCredentialsIfNeeded(new RecordSet(xml, options), xml, options);
            if (recordSet.HasError)
            {
                // When ErrorMessage is null or empty, FormulateErrorMessage supplies the text, so
                // the line still reads code, colon, message.
                Console.Error.WriteLine($"{recordSet.ErrorCode}: {(string.IsNullOrEmpty(recordSet.ErrorMessage) ? recordSet.FormulateErrorMessage() : recordSet.ErrorMessage)}");
                return 1;
            }
            Console.WriteLine(string.Join("\t", recordSet.GetFieldNames().Select(field => field.ToString())));
            while (recordSet.Read())
            {
                Console.WriteLine(string.Join("\t", recordSet.GetFieldNames().Select(field =>
                {
                    // Every row looks each field up again by name to get its key and reads it as a
                    // string, so columns come in GetFieldNames order and line up with the header.
                    recordSet.FindField(field, out FieldKey key);
                    recordSet.GetString(key, out string data);
                    return data;
                })));
            }
            recordSet.Close();
            return 0;
        }
    }
}
