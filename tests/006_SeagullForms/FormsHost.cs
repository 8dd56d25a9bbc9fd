/*
 * Stands in both for the program that runs a print job's data entry forms and for the user filling
 * them in. The constructor loads a form document from the data folder under the test output and
 * seeds ten variables. It also copies each control's item list from the document into the engine's
 * property store and answers every engine callback. Run starts the engine together with a WinForms
 * timer. Each time a new form becomes visible, the timer records its name and applies the next
 * scripted action, clicking Cancel once the script is used up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Seagull.Forms;
using Seagull.IO;

namespace Seagull.Tests.Forms
{
	/// <summary>
	/// Plays the host of the data entry engine as Program's forms command does, and the user: each form shown gets the
	/// next action of the script (run from a timer once the form is up).
	/// </summary>
	internal sealed class FormsHost
	{
		public static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "006_SeagullForms", "Data", name);

		/// <summary>
		/// Turns a small number into a fixed GUID, so Id(3) is
		/// 00000000-0000-0000-0000-000000000003, the form the data source XML in these tests uses.
		/// </summary>
		public static Guid Id(int n) => new Guid($"00000000-0000-0000-0000-{n:D12}");

		/// <summary>
		/// Depth first: each control is followed by all of its descendants, so nested grids and
		/// up-down boxes are found.
		/// </summary>
		public static IEnumerable<Control> All(Control parent) =>
			parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

		/// <summary>
		/// Clicks the first button in the form's button panel with that caption; First throws if
		/// there is none.
		/// </summary>
		public static void Click(DataEntryForm form, string buttonText) =>
			form.ButtonPanel.Controls.OfType<Button>().First(b => b.Text == buttonText).PerformClick();

		public readonly DataEntryEngine Engine = new DataEntryEngine();
		public readonly List<string> Shown = new List<string>();

		public FormsHost(string btx, params KeyValuePair<int, string>[] values)
		{
			Engine.LoadBTX(Data(btx));
			DataEntryVariables variables = new DataEntryVariables();
			// Variables 1 to 10 are always present; any not given get an empty string, and for a
			// repeated id the first value wins.
			for (int i = 1; i <= 10; i++)
				variables[Id(i)] = values.Where(v => v.Key == i).Select(v => v.Value).FirstOrDefault() ?? string.Empty;
			Engine.OriginalVariables = variables;
			using (XArchive archive = new XArchive())
			{
				archive.Load(Data(btx));
				// Only ControlItems elements with at least one Item are copied, keyed by the
				// parent's Name attribute and joined into the value-tab-caption lines the property
				// store parses.
				foreach (XElement items in XDocument.Parse(archive.ExtractText("DataEntryForms.xml")).Descendants("ControlItems").Where(c => c.Elements("Item").Any()))
					Engine.ControlProperties.SetProperty((string)items.Parent.Attribute("Name"), "Items", string.Join("\r\n", items.Elements("Item").Select(i => (string)i.Attribute("Value") + "\t" + i.Value)));
			}
			Engine.State = new PrintJobState { HasQueryResults = true };
			Engine.FinishButtonText = "Print";
			Engine.PrintCopies = 1;
			// The callbacks hand over GCHandles packed as IntPtr. Each handler frees what it
			// receives and reports success, Validating answers IntPtr.Zero, and closing is always
			// allowed.
			Engine.IsFormShown += (name, handle) => Free(handle);
			Engine.Validating += handle => { Free(handle); return IntPtr.Zero; };
			Engine.FormClosing += name => true;
			Engine.UpdatePromptedData += (engine, handle) => Free(engine) && Free(handle);
			Engine.UpdatingSelectedRecords += (engine, handle, selected) => Free(engine) && Free(handle);
		}

		private static bool Free(IntPtr handle)
		{
			GCHandle.FromIntPtr(handle).Free();
			return true;
		}

		/// <summary>Runs the forms; each action gets the form shown in turn. False when cancelled.</summary>
		public bool Run(params Action<DataEntryForm>[] script)
		{
			Queue<Action<DataEntryForm>> actions = new Queue<Action<DataEntryForm>>(script);
			DataEntryForm last = null;
			using (Timer timer = new Timer { Interval = 300 })
			{
				timer.Tick += delegate
				{
					DataEntryForm form = Application.OpenForms.OfType<DataEntryForm>().FirstOrDefault(f => f.Visible);
					// A form counts only when it differs from the one last handled, so each
					// showing gets exactly one action while the timer keeps ticking.
					if (form == null || form == last)
						return;
					last = form;
					Shown.Add(form.FormName);
					if (actions.Count > 0)
						actions.Dequeue()(form);
					else
						Click(form, "Cancel");
				};
				timer.Start();
				bool showedUI = false;
				// A WinForms timer ticks only while a message loop runs, which the engine's forms
				// provide during Execute. Execute's result is what Run returns.
				return Engine.Execute(null, ref showedUI);
			}
		}
	}
}
