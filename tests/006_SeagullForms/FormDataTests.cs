/*
 * Exercises the pieces the data entry forms are built on, each outside a running form. These are
 * the parser that reads data source types, range checks, offsets and minimum lengths from document
 * XML, and the mapper that moves variable values into bound controls and back. They also include
 * the per-control store for item lists and frequencies, the text box's filter and length rules,
 * and the static call that renders one control from XML into a preview bitmap. Protected WinForms
 * handlers are invoked by reflection, so key presses and validation run without a window or
 * message loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Seagull.Data.Formatting;
using Seagull.Forms;
using Seagull.Forms.Controls;
using Xunit;

namespace Seagull.Tests.Forms
{
	/// <summary>The data behind the forms: data sources, bindings, item lists, input rules and the designer preview.</summary>
	public class FormDataTests
	{
		/// <summary>
		/// Two sources keyed by Id(1) and Id(2): a currency source with range 1 to 99.5 and offset
		/// 2, and a query prompt with a start date and a four-character minimum padded with
		/// asterisks on the right. The preview test reuses it.
		/// </summary>
		private const string Sources = "<Document><DataSources>" +
			"<DataSource ID='00000000-0000-0000-0000-000000000001'><CurrencyDataType CultureID='1033' DecimalPlaces='2' PadWithZeros='false'/>" +
			"<NumericRangeCheckingTransform ValueStart='1' ValueEnd='99.5'/><NumericOffsetTransform Offset='2'/></DataSource>" +
			"<QueryPromptDataSource ID='00000000-0000-0000-0000-000000000002'><DateRangeCheckingTransform DateStart='2026-01-01 00:00:00Z'/>" +
			"<NumberOfCharactersTransform><MinimumNumberOfCharacters Minimum='4' PadCharacter='*' PadAlignment='Right'/></NumberOfCharactersTransform></QueryPromptDataSource>" +
			"</DataSources></Document>";

		[Fact]
		public void DataSourceInfoManagerParsesTypesRangesAndLengths()
		{
			DataSourceInfoManager manager = new DataSourceInfoManager(Sources);
			DataSourceInfo currency = manager[FormsHost.Id(1)];
			Assert.Equal(NumericType.Currency, currency.NumberDataType);
			Assert.False(currency.PadWithZeros);
			// Limits and offset come back as nullable decimals, hence the decimal? array.
			Assert.Equal(new decimal?[] { 1m, 99.5m, 2m }, new[] { currency.MinimumNumericValue, currency.MaximumNumericValue, currency.NumericOffset });
			Assert.False(currency.IsQueryPrompt);
			DataSourceInfo prompt = manager[FormsHost.Id(2)];
			Assert.True(prompt.IsQueryPrompt);
			Assert.Equal(new DateTime(2026, 1, 1), prompt.MinimumDateValue);
			// ShowMinimumWarning comes back true although the XML never sets it.
			Assert.Equal(new object[] { 4, "*", "Right", true }, new object[] { prompt.MinimumNumberOfCharacters, prompt.PadCharacter, prompt.PadAlignment, prompt.ShowMinimumWarning });
			// An id with no source, and text that is not XML at all, both give null rather than an
			// exception.
			Assert.Null(manager[FormsHost.Id(3)]);
			Assert.Null(new DataSourceInfoManager("not xml")[FormsHost.Id(1)]);
		}

		[Fact]
		public void ControlBindingMapperMovesValuesInAndOutAndResets()
		{
			ControlBindingMapper mapper = new ControlBindingMapper();
			DataEntryTextBox text = new DataEntryTextBox();
			DataEntryCheckBox check = new DataEntryCheckBox { CheckedValue = "Y", UncheckedValue = "N" };
			DataEntryLabel label = new DataEntryLabel();
			mapper.AddBinding(FormsHost.Id(1), text);
			mapper.AddBinding(FormsHost.Id(2), check);
			// Variable 9 has no bound control and is ignored, and the check box becomes checked
			// because Y is its CheckedValue.
			mapper.VariablesIn(new DataEntryVariables { [FormsHost.Id(2)] = "Y", [FormsHost.Id(9)] = "unbound" });
			text.Text = "typed";
			DataEntryVariables output = new DataEntryVariables();
			// Only bound controls are written out, one entry each, so the output holds 2 entries.
			mapper.VariablesOut(output);
			Assert.Equal(new[] { "typed", "Y" }, new[] { output[FormsHost.Id(1)], output[FormsHost.Id(2)] });
			Assert.Equal(2, output.Count);
			Assert.Same(check, mapper.GetControl(FormsHost.Id(2)));
			// An unbound control gives Guid.Empty rather than an exception.
			Assert.Equal(Guid.Empty, mapper.GetBindingID(label));
			Assert.False(mapper.IsControlBound(label));
			// The reset goes to empty and unchecked, not back to the values read in.
			mapper.ResetToDefaults();
			Assert.Equal(new object[] { "", false }, new object[] { text.Text, check.Checked });
		}

		[Fact]
		public void ItemListsSplitValuesFromCaptionsAndDropRepeats()
		{
			DataEntryControlProperties properties = new DataEntryControlProperties();
			// Items are CRLF-separated lines with the value and the caption split by a tab. A line
			// without a tab uses its text for both, the repeated value R keeps only its first
			// caption, and the trailing CRLF adds no item.
			properties.SetProperty("List", "Items", "R\tRed\r\nG\tGreen\r\nR\tAgain\r\nBlue\r\n");
			Assert.Equal(new[] { "R=Red", "G=Green", "Blue=Blue" }, properties.GetItems("List").Select(i => i.Key + "=" + i.Value));
			// A control with nothing set gives null items, the StartOfJob frequency and the
			// UseDataSource default source.
			Assert.Null(properties.GetItems("Other"));
			properties.SetProperty("List", "Frequency", "EveryRecord");
			Assert.Equal(ControlFrequency.EveryRecord, properties.GetFrequency("List"));
			Assert.Equal(ControlFrequency.StartOfJob, properties.GetFrequency("Other"));
			Assert.Equal(ControlDefaultValueSource.UseDataSource, properties.GetDefaultValueSource("Other"));
		}

		[Fact]
		public void TextBoxRulesFilterCharactersLimitAndPadTheLength()
		{
			DataEntryTextBox box = new DataEntryTextBox
			{
				ValidationSettings = new ValidationSettings { CharacterFilterMaskType = "HexadecimalOnly", ConvertToUpperCase = true, MaxLength = 6, MinLength = 4, PadCharacter = "0", ShowMinimumWarning = false }
			};
			// The hex filter refuses g and lets f through, and upper-casing is left to the box's
			// CharacterCasing.
			Assert.Equal(new[] { false, true }, new[] { 'g', 'f' }.Select(c => Press(box, c)));
			Assert.Equal(CharacterCasing.Upper, box.CharacterCasing);
			// Short values are padded on the left to MinLength with the pad character, so abc
			// becomes 0abc. Long ones are cut to MaxLength, so 12345678 becomes 123456.
			box.BoundValue = "abc";
			Assert.Equal("0abc", box.Text);
			box.BoundValue = "12345678";
			Assert.Equal("123456", box.Text);

			// Without ShowMinimumWarning set false, a value shorter than MinLength cancels
			// validation.
			box.ValidationSettings = new ValidationSettings { MinLength = 3, PadCharacter = "0" };
			box.Text = "1";
			CancelEventArgs validating = new CancelEventArgs();
			typeof(Control).GetMethod("OnValidating", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { validating });
			Assert.True(validating.Cancel);
		}

		/// <summary>
		/// Sends a key press through the control's protected OnKeyPress and reports whether it got
		/// through; a rejected character leaves the event Handled.
		/// </summary>
		private static bool Press(Control control, char character)
		{
			KeyPressEventArgs e = new KeyPressEventArgs(character);
			control.GetType().GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
			return !e.Handled;
		}

		[Fact]
		public void CreateControlFromXmlRendersTheDesignerPreview()
		{
			List<Bitmap> bitmaps = new List<Bitmap>();
			int lines = 0;
			// Sizes are in inches drawn at 96 pixels per inch: 1.5 in gives 144 pixels, and the 2
			// in record picker gives 192.
			Size size = DataEntryEngine.CreateControlFromXML(
				"<DropDownControl DataSourceGUID='00000000-0000-0000-0000-000000000001' Width='1.5 in' Height='0.3 in' Position.X='0 in' Position.Y='0 in'/>",
				Sources, "G", "R\tRed\r\nG\tGreen", CreateControlHints.DesignMode, ref lines, bitmaps);
			Assert.Equal(144, size.Width);
			Bitmap preview = Assert.Single(bitmaps);
			Assert.Equal(size, preview.Size);
			// The shown caption must leave dark pixels somewhere in columns 3 to 62, three pixels
			// in from the top and bottom.
			Assert.Contains(Enumerable.Range(3, 60).SelectMany(x => Enumerable.Range(3, size.Height - 6).Select(y => preview.GetPixel(x, y))), c => c.GetBrightness() < 0.3f);

			bitmaps.Clear();
			DataEntryEngine.CreateControlFromXML("<CheckboxControl CheckboxText='Gift' Width='1 in' Height='0.25 in'/>", null, null, "", CreateControlHints.DesignMode, ref lines, bitmaps);
			// The checkbox yields two bitmaps, told apart by the top-right pixel: white in the
			// first, black in the second.
			Assert.Equal(new[] { Color.White.ToArgb(), Color.Black.ToArgb() }, bitmaps.Select(b => b.GetPixel(b.Width - 1, 1).ToArgb()));
			Assert.Equal(192, DataEntryEngine.CreateControlFromXML("<DropdownRecordPickerControl Width='2 in' Height='0.3 in'/>", null, null, "", CreateControlHints.DesignMode, ref lines, bitmaps).Width);
		}
	}
}
