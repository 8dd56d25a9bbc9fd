using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Seagull.Data;
using Seagull.Forms;
using Seagull.IO;

namespace Program
{
    internal static partial class Program
    {
        private static readonly bool _formsAdded = AddCommand("forms", "<file.btx> [copies]", Forms);

        /// <summary>
        /// Plays the host of a print job's data entry forms (006): loads the .btx into the engine with the values of its
        /// data sources, the list items of its controls and the record set of its database setup (the file that
        /// SEAGULL_FORMS_DATABASE_SETUP names, else the archive's DatabaseSetup.xml; %VARIABLES% expanded), runs the forms
        /// and prints the values changed, the records selected and the copies, or "cancelled".
        /// </summary>
        private static int Forms(string[] args)
        {
            using (DataEntryEngine engine = new DataEntryEngine())
            using (XArchive archive = new XArchive())
            {
                engine.LoadBTX(args[0]);
                archive.Load(args[0]);
                XElement[] sources = XDocument.Parse(archive.ExtractText("DataSources.xml")).Descendants("DataSources").Elements().ToArray();
                DataEntryVariables variables = new DataEntryVariables();
                foreach (XElement source in sources)
                    variables[Guid.Parse((string)source.Attribute("ID"))] = (string)source.Attribute("Value") ?? string.Empty;
                engine.OriginalVariables = variables;
                foreach (XElement items in XDocument.Parse(archive.ExtractText("DataEntryForms.xml")).Descendants("ControlItems").Where(c => c.Elements("Item").Any()))
                    engine.ControlProperties.SetProperty((string)items.Parent.Attribute("Name"), "Items", string.Join("\r\n", items.Elements("Item").Select(i => ((string)i.Attribute("Value") ?? i.Value) + "\t" + i.Value)));
                string setupFile = Environment.GetEnvironmentVariable("SEAGULL_FORMS_DATABASE_SETUP");
                string setup = setupFile != null ? File.ReadAllText(setupFile) : archive.ExtractText("DatabaseSetup.xml");
                if (setup != null)
                    engine.RefreshDataConnection = () => new RecordSet(Environment.ExpandEnvironmentVariables(setup), new RecordSetOptions { FetchAllFields = true });

                engine.State = new PrintJobState { HasQueryResults = true };
                engine.FinishButtonText = "Print";
                engine.PrintCopies = args.Length > 1 ? int.Parse(args[1]) : 1;
                engine.IsFormShown += (name, values) => Free(values);
                engine.Validating += values => { Free(values); return IntPtr.Zero; };
                engine.FormClosing += name => true;
                engine.UpdatingPreviews += (id, values) => { Free(id); Free(values); return IntPtr.Zero; };
                engine.UpdatingDatabaseQuery += (host, values) => Free(host) && Free(values);
                engine.UpdatingSelectedRecords += (host, values, selected) => Free(host) && Free(values);
                engine.UpdatePromptedData += (host, values) => Free(host) && Free(values);

                bool shown = false;
                if (!engine.Execute(null, ref shown))
                {
                    Console.WriteLine("cancelled");
                    return 1;
                }
                foreach (var changed in engine.ChangedVariables)
                    Console.WriteLine("{0} = {1}", (string)sources.First(s => Guid.Parse((string)s.Attribute("ID")) == changed.Key).Attribute("Name"), changed.Value);
                if (engine.SelectedRecords != null)
                    Console.WriteLine("records: " + engine.SelectedRecords);
                Console.WriteLine("copies: " + engine.PrintCopies);
                return 0;
            }
        }

        /// <summary>Frees a handle the engine gave the host (as the host must); true.</summary>
        private static bool Free(IntPtr handle)
        {
            GCHandle.FromIntPtr(handle).Free();
            return true;
        }
    }
}
