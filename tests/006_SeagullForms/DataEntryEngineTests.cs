/*
 * Drives the two-form print job through DataEntryEngine with FormsHost: each lambda given to Run
 * handles the next form shown, and Run returns true when the job ends with the finish button and
 * false on Cancel. The constructor deletes the per-user forms registry subtree so values and
 * positions remembered by earlier runs cannot leak in, while the first test relies on that memory
 * between its two runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Seagull.Forms;
using Seagull.Forms.Controls;
using Xunit;

namespace Seagull.Tests.Forms
{
	/// <summary>The print job's forms of TwoForms.btx, run by the engine under Xvfb with a host and a user played by the test.</summary>
	public class DataEntryEngineTests
	{
		private const string RegistryRoot = @"SOFTWARE\Seagull Scientific\BarTender\Forms";

		public DataEntryEngineTests()
		{
			// The false argument lets the call succeed when the subtree is absent.
			Registry.CurrentUser.DeleteSubKeyTree(RegistryRoot, false);
		}

		/// <summary>
		/// A variable id with its starting value, handed to FormsHost.
		/// </summary>
		private static KeyValuePair<int, string> Value(int id, string value) => new KeyValuePair<int, string>(id, value);

		/// <summary>
		/// The cast throws if the named control is of another type.
		/// </summary>
		private static T Control<T>(DataEntryForm form, string name) where T : Control => (T)form.DataEntryControls[name];

		[Fact]
		public void NextBackAndFinishReturnTheValuesEnteredAndRememberThemWithThePosition()
		{
			FormsHost host = new FormsHost("TwoForms.btx", Value(3, "12.5"), Value(5, "G"), Value(8, "10"));
			string priceShown = null;
			Assert.True(host.Run(
				form =>
				{
					Control<DataEntryTextBox>(form, "NameBox").BoundValue = "Smith";
					// Read before the value is changed, it shows the starting 12.5 of variable 3
					// as $12.50.
					priceShown = Control<NumberInputBox>(form, "PriceBox").Text;
					Control<NumberInputBox>(form, "PriceBox").BoundValue = "5000";
					form.Location = new Point(40, 30);
					FormsHost.Click(form, "Next");
				},
				form =>
				{
					Assert.Equal("Print", form.FinishButtonText);
					Assert.Equal("G", Control<DataEntryComboBox>(form, "ColorList").BoundValue);
					// Back returns to Customer, which must still hold the name typed on the first
					// visit.
					FormsHost.Click(form, "Back");
				},
				form =>
				{
					Assert.Equal("Smith", Control<DataEntryTextBox>(form, "NameBox").Text);
					// The code typed as 42 is kept as 000042.
					Control<DataEntryTextBox>(form, "CodeBox").Text = "42";
					FormsHost.Click(form, "Next");
				},
				form =>
				{
					Control<DataEntryComboBox>(form, "ColorList").BoundValue = "B";
					Control<DataEntryCheckBox>(form, "Gift").Checked = true;
					Control<RadioButtonGroup>(form, "Size").Controls.OfType<RadioButton>().Last().Checked = true;
					Control<DataEntrySlider>(form, "Qty").BoundValue = "25";
					FormsHost.Click(form, "Print");
				}));

			Assert.Equal(new[] { "Customer", "Options", "Customer", "Options" }, host.Shown);
			Assert.Equal("$12.50", priceShown);
			DataEntryVariables changed = host.Engine.ChangedVariables;
			Assert.Equal("Smith", changed[FormsHost.Id(1)]);
			Assert.Equal("000042", changed[FormsHost.Id(2)]);
			// The 5000 typed into the price box is asserted to come back as 1000.
			Assert.Equal("1000", changed[FormsHost.Id(3)]);
			Assert.Equal("2026-032", changed[FormsHost.Id(4)]);
			Assert.Equal(new[] { "B", "yes", "L", "25" }, Enumerable.Range(5, 4).Select(i => changed[FormsHost.Id(i)]));

			// The next run shows the remembered name, at the place the form was left.
			FormsHost again = new FormsHost("TwoForms.btx");
			Point location = Point.Empty;
			string name = null;
			Assert.False(again.Run(form =>
			{
				name = Control<DataEntryTextBox>(form, "NameBox").Text;
				location = form.Location;
				FormsHost.Click(form, "Cancel");
			}));
			Assert.Equal("Smith", name);
			Assert.Equal(new Point(40, 30), location);
		}

		[Fact]
		public void BackOnTheFirstFormShownStaysThereWhenTheHostHidesTheFormBeforeAndValidatesNothing()
		{
			FormsHost host = new FormsHost("TwoForms.btx", Value(5, "G"));
			// Returning false for Customer hides it, so Options is the first form shown and Back
			// there has nowhere to go.
			host.Engine.IsFormShown += (name, handle) => name != "Customer";
			// Sets the non-public Validating field to null through reflection, so nothing is
			// validated when the buttons are pressed.
			typeof(DataEntryEngine).GetField("Validating", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host.Engine, null);
			Assert.True(host.Run(
				form => FormsHost.Click(form, "Back"),
				form =>
				{
					Control<DataEntryComboBox>(form, "ColorList").BoundValue = "B";
					FormsHost.Click(form, "Print");
				}));
			Assert.Equal(new[] { "Options", "Options" }, host.Shown);
			Assert.Equal("B", host.Engine.ChangedVariables[FormsHost.Id(5)]);
		}

		[Fact]
		public void ResetAndClearButtonsRestoreOrEmptyTheValues()
		{
			FormsHost host = new FormsHost("TwoForms.btx", Value(1, "ANN"));
			string afterReset = null, afterClear = null;
			Assert.False(host.Run(form =>
			{
				DataEntryTextBox name = Control<DataEntryTextBox>(form, "NameBox");
				name.Text = "BOB";
				FormsHost.Click(form, "Reset");
				afterReset = name.Text;
				FormsHost.Click(form, "Clear");
				afterClear = name.Text + "|" + Control<DataEntryTextBox>(form, "CodeBox").Text;
				FormsHost.Click(form, "Cancel");
			}));
			// Reset leaves the name empty, not the ANN the host supplied, and Clear empties it too
			// while the code box shows 000000.
			Assert.Equal("", afterReset);
			Assert.Equal("|000000", afterClear);
		}
	}
}
