/*
 * Builds Windows Forms data entry controls from XML control elements and wires them into an owning
 * data entry form. One shared instance maps each element's local name to a creation method that it
 * finds by reflection. CreateControl records the element's data source id, calls that method, then
 * adds font, colors, focus, tool tip, validation, size and position on top. The caller sets Form,
 * DataSources, ControlProperties and XArchive before creating controls, because the creation
 * methods read them. CurrentDataSourceID is set on each call and read by the per-type methods, so
 * calls on the shared instance are not independent.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Seagull.Data;
using Seagull.Data.Core;
using Seagull.Data.Formatting;
using Seagull.Forms.Controls;
using Seagull.Librarian.LocationSetup;

#endregion

namespace Seagull.Forms
{
	/// <summary>
	///     Creates data entry controls from their XML description
	/// </summary>
	internal class DataEntryControlFactory
	{
		/// <summary>
		/// Signature that every creation method marked with ControlElementAttribute must match. The
		/// constructor binds those methods to this instance, and CreateControl calls them with the
		/// element and the caller's hints.
		/// </summary>
		public delegate Control CreateControlDelegate(XElement controlElement, CreateControlHints hints);

		/// <summary>
		/// Lock object that guards the first creation of the shared instance in Instance.
		/// </summary>
		private static readonly object _syncRoot = new object();
		/// <summary>
		/// Volatile, so a thread that sees a non-null value outside the lock also sees a fully
		/// constructed factory.
		/// </summary>
		private static volatile DataEntryControlFactory _instance;

		/// <summary>
		/// Maps an element's local name to its creation method and is filled once in the
		/// constructor. CreateControl looks tags up here, and a tag with no entry falls back to a
		/// placeholder button.
		/// </summary>
		private readonly Dictionary<string, CreateControlDelegate> elementToMethodMap = new Dictionary<string, CreateControlDelegate>();
		/// <summary>
		/// A single tool tip controller shared by every control this factory styles. ApplyToolTip
		/// hands it to combo boxes, list boxes and sliders, or uses it directly for other controls.
		/// </summary>
		private readonly DataEntryToolTipController _toolTipController = new DataEntryToolTipController();

		/// <summary>
		/// Scans the public methods of the runtime type for ControlElementAttribute and binds each
		/// match to this instance. If two methods claim the same element name, the indexer keeps
		/// the one GetMethods returns last, and that order is not defined.
		/// </summary>
		private DataEntryControlFactory()
		{
			foreach (MethodInfo method in GetType().GetMethods())
			{
				foreach (ControlElementAttribute attribute in method.GetCustomAttributes(typeof(ControlElementAttribute), false))
				{
					// CreateDelegate throws when a marked method's signature differs from
					// CreateControlDelegate, and that aborts construction of the singleton.
					elementToMethodMap[attribute.ElementName] = (CreateControlDelegate)Delegate.CreateDelegate(typeof(CreateControlDelegate), this, method);
				}
			}
			// IsInUse starts false; nothing else in this class reads or changes it.
			IsInUse = false;
		}

		/// <summary>
		/// Creates the single factory lazily with double-checked locking. The outer test avoids
		/// taking the lock once the instance exists. The inner test stops two threads that both saw
		/// null from each building a factory.
		/// </summary>
		public static DataEntryControlFactory Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_syncRoot)
					{
						if (_instance == null)
							_instance = new DataEntryControlFactory();
					}
				}
				return _instance;
			}
		}

		/// <summary>
		/// Owning form. When it is null, controls are still created, but no events, bindings, key
		/// bindings, accept or cancel buttons are wired.
		/// </summary>
		public DataEntryForm Form { get; set; }

		/// <summary>
		/// Looks up data source descriptions by id. When it is null, CurrentDataSourceInfo is null
		/// and every setting that comes from a data source is skipped.
		/// </summary>
		public DataSourceInfoManager DataSources { get; set; }

		/// <summary>
		/// Per-control property store written by CreateControl. It is dereferenced whenever Form is
		/// set and design mode is off, so it must be assigned in that case.
		/// </summary>
		public DataEntryControlProperties ControlProperties { get; set; }

		/// <summary>
		/// Archive that image controls read their bitmaps from by name. It must be set before any
		/// StaticImage or DynamicImage element is created.
		/// </summary>
		public Seagull.IO.XArchive XArchive { get; set; }

		/// <summary>
		/// Data source id of the element currently being built. CreateControl sets it first, and
		/// the creation methods read it through CurrentDataSourceInfo until the next call replaces
		/// it.
		/// </summary>
		private Guid CurrentDataSourceID { get; set; }

		public bool IsInUse { get; set; }

		/// <summary>
		/// Resolves CurrentDataSourceID through DataSources. It returns null when no manager is
		/// set; otherwise it returns whatever the manager's indexer gives for that id.
		/// </summary>
		private DataSourceInfo CurrentDataSourceInfo
		{
			get
			{
				if (DataSources == null)
					return null;
				return DataSources[CurrentDataSourceID];
			}
		}

		/// <summary>
		/// Creates a control with no hints, so width and height come from the element, and runtime
		/// wiring applies whenever Form is set.
		/// </summary>
		public Control CreateControl(XElement controlElement)
		{
			return CreateControl(controlElement, CreateControlHints.None);
		}

		/// <summary>
		/// The order of steps matters. The data source id is stored before the creation method
		/// runs, because that method and ApplyValidationSettings read it. Shared styling runs
		/// afterwards, so element attributes override what the type-specific method set. For
		/// example, CreateGroupBox deletes BackgroundColor from the element so that ApplyStyle
		/// keeps the transparent BackColor it chose.
		/// </summary>
		public Control CreateControl(XElement controlElement, CreateControlHints hints)
		{
			CurrentDataSourceID = controlElement.AttributeAsGuid("DataSourceGUID");

			Control control;
			CreateControlDelegate createMethod;
			// An unknown element name does not throw. A plain Button captioned with the tag name
			// stands in instead, so an element named Foo shows a button reading Foo.
			if (elementToMethodMap.TryGetValue(controlElement.Name.LocalName, out createMethod))
			{
				control = createMethod(controlElement, hints);
			}
			else
			{
				control = new Button();
				control.Text = controlElement.Name.LocalName;
			}

			// The font is changed only when a Font child exists; otherwise the control keeps the
			// font it already has.
			XElement fontElement = controlElement.Element("Font");
			if (fontElement != null)
				ApplyFont(control, fontElement);

			// Style and focus settings run for every control, including the fallback button.
			ApplyStyle(control, controlElement);
			ApplyFocusBehavior(control, controlElement);

			XElement helpTextElement = controlElement.Element("HelpText");
			if (helpTextElement != null)
				ApplyToolTip(control, helpTextElement);

			// Validation uses the data source id stored at the start of this call.
			ApplyValidationSettings(control, controlElement);

			// Both measurements are read even when a hint ignores them. AutoWidth or AutoHeight
			// leaves the control's own size in that dimension; for example, a check box created
			// with AutoWidth keeps the width it computes itself.
			Size size = new Size(controlElement.AttributeAsMeasurement("Width"), controlElement.AttributeAsMeasurement("Height"));
			if ((hints & CreateControlHints.AutoWidth) == 0)
				control.Width = size.Width;
			if ((hints & CreateControlHints.AutoHeight) == 0)
				control.Height = size.Height;

			// Location always comes from the element, whatever the hints.
			control.Location = new Point(controlElement.AttributeAsMeasurement("Position.X"), controlElement.AttributeAsMeasurement("Position.Y"));

			// Runtime wiring is skipped for design-mode previews and when no form owns the
			// control.
			if (Form != null && (hints & CreateControlHints.DesignMode) == 0)
			{
				// Single binding, multi binding and record picker are tested in that order, and
				// only the first match is hooked. A control implementing two of these interfaces
				// therefore gets one handler.
				if (control is IDataEntrySingleBinding)
					((IDataEntrySingleBinding)control).BoundValueChanged += Form.DataChangedEventHandler;
				else if (control is IDataEntryMultiBinding)
					((IDataEntryMultiBinding)control).BoundValueChanged += Form.DataChangedEventHandler;
				else if (control is IRecordPicker)
					((IRecordPicker)control).RecordSelectionChanged += Form.RecordSelectionChangedEventHandler;

				// A binding is registered only when the element named a non-empty id that
				// DataSources also resolves.
				if (CurrentDataSourceID != Guid.Empty && CurrentDataSourceInfo != null)
					Form.ControlBindings.AddBinding(CurrentDataSourceID, control);

				// Named controls go into the form's table by name, and a repeated name replaces
				// the earlier control.
				string name = controlElement.AttributeAsString("Name");
				if (!string.IsNullOrEmpty(name))
					Form.DataEntryControls[name] = control;

				// Values are stored as strings, with defaults for missing attributes: StartOfJob
				// frequency, UseSpecifiedValue source and an empty default value. The two flags
				// are stored as the bool's ToString text, True or False.
				ControlProperties.SetProperty(name, "Frequency", controlElement.AttributeAsString("Frequency", "StartOfJob"));
				ControlProperties.SetProperty(name, "DefaultValueSource", controlElement.AttributeAsString("DefaultValueSource", "UseSpecifiedValue"));
				ControlProperties.SetProperty(name, "DefaultValue", controlElement.AttributeAsString("DefaultValue", string.Empty));
				ControlProperties.SetProperty(name, "RememberValue", controlElement.AttributeAsBool("RememberValue").ToString());
				ControlProperties.SetProperty(name, "UpdateAfterPrint", controlElement.AttributeAsBool("UpdateAfterPrint").ToString());

				// A text box whose autocomplete source is PreviousValues is marked here. The
				// custom list that CreateEditControl attaches starts empty.
				if (control is DataEntryTextBox)
				{
					XElement controlItems = controlElement.Element("ControlItems");
					if (controlItems != null && controlItems.AttributeAsBool("Autocomplete") && controlItems.AttributeAsString("Source") == "PreviousValues")
						ControlProperties.SetProperty(name, "GetPreviousItemsFromRegistry", "True");
				}

				// A function key arrives as a Keys name with an optional Shift+ prefix. Example:
				// Shift+F5 starts with Shift, the prefix is removed to leave F5, TryParse gives
				// Keys.F5, and the binding is added with shift set. A name that TryParse rejects
				// is dropped without any error.
				string functionKey = controlElement.AttributeAsString("FunctionKey");
				if (!string.IsNullOrEmpty(functionKey) && functionKey != "None")
				{
					bool shift = functionKey.StartsWith(Keys.Shift.ToString());
					if (shift)
						functionKey = functionKey.Replace(Keys.Shift.ToString() + "+", "");

					Keys key;
					if (Enum.TryParse(functionKey, out key))
						Form.AddKeyBinding(key, shift, control);
				}
			}

			return control;
		}

		/// <summary>
		/// Maps the element's font attributes to a GDI+ Font. Weight is a numeric thickness, and
		/// any value above 400 turns on bold: 700 gives bold, while 400 stays regular. Italic,
		/// underline and strikeout each add their own style flag.
		/// </summary>
		public void ApplyFont(Control control, XElement fontElement)
		{
			string fontName = fontElement.AttributeAsString("FontName");
			float pointSize = fontElement.AttributeAsFloat("PointSize");
			int weight = fontElement.AttributeAsInt("Weight");
			bool italic = fontElement.AttributeAsBool("Style.Italic");
			bool underline = fontElement.AttributeAsBool("Style.Underline");
			bool strikeOut = fontElement.AttributeAsBool("Style.StrikeOut");

			FontStyle style = FontStyle.Regular;
			if (weight > 400)
				style |= FontStyle.Bold;
			if (italic)
				style |= FontStyle.Italic;
			if (underline)
				style |= FontStyle.Underline;
			if (strikeOut)
				style |= FontStyle.Strikeout;

			control.Font = new Font(fontName, pointSize, style);
		}

		/// <summary>
		/// Sets help text through the first mechanism the control supports. The order is a public
		/// ToolTip property, then the combo box, list box and slider SetToolTip methods that take
		/// the shared controller, then the controller itself for any other control. Empty text, or
		/// Show set to false, leaves the control without a tool tip.
		/// </summary>
		private void ApplyToolTip(Control control, XElement helpTextElement)
		{
			string text = helpTextElement.Value;
			if (string.IsNullOrEmpty(text) || !helpTextElement.AttributeAsBool("Show", true))
				return;

			// Because of reflection, any control type with a public ToolTip property takes the
			// text directly and never reaches the type checks below.
			PropertyInfo toolTipProperty = control.GetType().GetProperty("ToolTip");
			if (toolTipProperty != null)
			{
				toolTipProperty.SetValue(control, text, null);
				return;
			}

			if (control is DataEntryComboBox)
			{
				((DataEntryComboBox)control).SetToolTip(text, _toolTipController);
				return;
			}
			if (control is DataEntryListBox)
			{
				((DataEntryListBox)control).SetToolTip(text, _toolTipController);
				return;
			}
			if (control is DataEntrySlider)
			{
				((DataEntrySlider)control).SetToolTip(text, _toolTipController);
				return;
			}

			((DevExpress.Utils.ToolTipController)_toolTipController).SetToolTip(control, text);
		}

		/// <summary>
		/// An empty color leaves that property as the control already has it. A control that
		/// supports transparency and has no background color gets Transparent instead of its
		/// default.
		/// </summary>
		public void ApplyStyle(Control control, XElement controlElement)
		{
			Color textColor = controlElement.AttributeAsColor("TextColor");
			Color backgroundColor = controlElement.AttributeAsColor("BackgroundColor");

			if (!textColor.IsEmpty)
				control.ForeColor = textColor;

			if (!backgroundColor.IsEmpty)
				control.BackColor = backgroundColor;
			else if (control is ITransparentControl)
				control.BackColor = Color.Transparent;
		}

		/// <summary>
		/// Tab order comes directly from TabOrderPosition. TabStop and EnterMoveNextControl are set
		/// by reflection, so control types that redeclare or add these properties receive the
		/// values. When no EnterMoveNextControl property exists and Enter should move focus,
		/// FocusController handles it instead. IFocusControl controls get their three focus flags,
		/// all defaulting to false, before AttachFocusController runs, so the flags are already set
		/// when it attaches.
		/// </summary>
		public void ApplyFocusBehavior(Control control, XElement controlElement)
		{
			control.TabIndex = controlElement.AttributeAsInt("TabOrderPosition");

			bool tabStop = !controlElement.AttributeAsBool("ExcludeFromTabOrder", false);
			Type controlType = control.GetType();
			PropertyInfo property = controlType.GetProperty("TabStop");
			if (property != null)
				property.SetValue(control, tabStop, null);

			bool changeFocusByEnterKey = controlElement.AttributeAsBool("ChangeFocusByEnterKey");
			property = controlType.GetProperty("EnterMoveNextControl");
			if (property != null)
				property.SetValue(control, changeFocusByEnterKey, null);
			else if (changeFocusByEnterKey)
				FocusController.EnableTreatEnterKeyAsTab(control, true);

			IFocusControl focusControl = control as IFocusControl;
			if (focusControl != null)
			{
				focusControl.ChangeFocusByArrowKeys = controlElement.AttributeAsBool("ChangeFocusByArrowKeys", false);
				focusControl.ChangeFocusAtMaxLength = controlElement.AttributeAsBool("ChangeFocusAtMaxLength", false);
				focusControl.ChangeFocusAfterScan = controlElement.AttributeAsBool("ChangeFocusAfterScan", false);
				focusControl.AttachFocusController();
			}
		}

		/// <summary>
		/// Copies the data source's length and character-filter rules into a new ValidationSettings
		/// for controls that expose a ValidationSettings property. It does nothing without a
		/// current data source or such a property. Padding fields are copied only when a minimum
		/// length exists, and PadAlignment must then name a PadAlignment member or Enum.Parse
		/// throws. A missing maximum length becomes 0, and missing filter flags become false.
		/// </summary>
		private void ApplyValidationSettings(Control control, XElement controlElement)
		{
			DataSourceInfo dataSourceInfo = CurrentDataSourceInfo;
			if (dataSourceInfo == null)
				return;

			PropertyInfo property = control.GetType().GetProperty("ValidationSettings");
			if (property == null)
				return;

			ValidationSettings settings = new ValidationSettings();
			if (dataSourceInfo.MinimumNumberOfCharacters.HasValue)
			{
				settings.MinLength = dataSourceInfo.MinimumNumberOfCharacters.Value;
				settings.PadAlignment = (PadAlignment)Enum.Parse(typeof(PadAlignment), dataSourceInfo.PadAlignment);
				settings.PadCharacter = dataSourceInfo.PadCharacter;
				settings.ShowMinimumWarning = dataSourceInfo.ShowMinimumWarning;
			}
			settings.MaxLength = dataSourceInfo.MaximumNumberOfCharacters ?? 0;
			settings.ConvertToLowerCase = dataSourceInfo.CharacterFilterLowerCase ?? false;
			settings.ConvertToUpperCase = dataSourceInfo.CharacterFilterUpperCase ?? false;
			settings.CharacterFilterMaskType = dataSourceInfo.CharacterFilterMaskType;
			settings.CharacterFilterCustomCharacters = dataSourceInfo.CharacterFilterCustomCharacters;
			settings.CharacterFilterInputMask = dataSourceInfo.CharacterFilterInputMask;
			settings.CharacterFilterPlaceHolder = dataSourceInfo.CharacterFilterPlaceHolder;
			settings.CharacterFilterRegularExpression = dataSourceInfo.CharacterFilterRegularExpression;
			settings.CharacterFilterRightToLeft = dataSourceInfo.CharacterFilterRightToLeft ?? false;
			settings.CharacterFilterRemoveLiteral = dataSourceInfo.CharacterFilterRemoveLiteral ?? false;

			property.SetValue(control, settings, null);
		}

		/// <summary>
		/// Builds column descriptions from every Column element at any depth under Columns, in
		/// document order. It passes them, plus two list flags, through SetControlProperty, which
		/// skips properties the control lacks. Each alignment text defaults to the name of its
		/// enum's default value, and Enum.Parse throws for text that is not a member name.
		/// </summary>
		private void ApplyColumnInfo(Control control, XElement controlElement)
		{
			XElement columnsElement = controlElement.Element("Columns");
			if (columnsElement == null)
				return;

			List<RecordPickerColumnInfo> columns = new List<RecordPickerColumnInfo>();
			foreach (XElement columnElement in columnsElement.Descendants("Column"))
			{
				RecordPickerColumnInfo column = new RecordPickerColumnInfo();
				column.DisplayName = columnElement.AttributeAsString("DisplayName");
				column.FieldName = columnElement.AttributeAsString("FieldName");
				column.Visible = columnElement.AttributeAsBool("Visible", true);
				column.Width = columnElement.AttributeAsInt("Width");
				column.ForegroundColor = columnElement.AttributeAsColor("ForegroundColor");
				column.BackgroundColor = columnElement.AttributeAsColor("BackgroundColor");
				column.Bold = columnElement.AttributeAsBool("Bold", false);
				column.Italic = columnElement.AttributeAsBool("Italic", false);
				column.FontSizeDelta = columnElement.AttributeAsInt("FontSizeDelta");
				column.Wrap = columnElement.AttributeAsBool("Wrap");

				string alignment = columnElement.AttributeAsString("Alignment", default(RecordPickerColumnInfo.AlignmentEnum).ToString());
				string verticalAlignment = columnElement.AttributeAsString("VerticalAlignment", default(RecordPickerColumnInfo.VerticalAlignmentEnum).ToString());
				string horizontalScrolling = columnElement.AttributeAsString("HorizontalScrolling", default(RecordPickerColumnInfo.HorizontalScrollingEnum).ToString());

				column.Alignment = (RecordPickerColumnInfo.AlignmentEnum)Enum.Parse(typeof(RecordPickerColumnInfo.AlignmentEnum), alignment);
				column.VerticalAlignment = (RecordPickerColumnInfo.VerticalAlignmentEnum)Enum.Parse(typeof(RecordPickerColumnInfo.VerticalAlignmentEnum), verticalAlignment);
				column.HorizontalScrolling = (RecordPickerColumnInfo.HorizontalScrollingEnum)Enum.Parse(typeof(RecordPickerColumnInfo.HorizontalScrollingEnum), horizontalScrolling);

				columns.Add(column);
			}

			SetControlProperty(control, "Columns", columns);
			SetControlProperty(control, "AutoGenerateColumns", columnsElement.AttributeAsBool("AutoGenerateColumns", true));
			SetControlProperty(control, "ResizeColumnsToFit", columnsElement.AttributeAsBool("ResizeColumnsToFit", false));
		}

		/// <summary>
		/// Opens the record set described by the first DatabaseSetup element so a design-time
		/// picker can show data. The set is attached only to an IRecordPicker, and only when it
		/// reports no error. Any exception is caught and ignored, so a failure leaves the picker
		/// without data instead of stopping creation.
		/// </summary>
		private void ApplyRecordSetInfo(Control control, XElement controlElement)
		{
			try
			{
				XElement databaseSetup = controlElement.Descendants("DatabaseSetup").FirstOrDefault();
				if (databaseSetup == null)
					return;

				FilterVariables filterVariables = null;
				// Prompt fields are optional. Each one becomes a filter variable keyed by its Name
				// attribute, with the element text as its value.
				XElement promptFields = controlElement.Descendants("PromptFields").FirstOrDefault();
				if (promptFields != null)
				{
					filterVariables = new FilterVariables();
					foreach (XElement promptField in promptFields.Descendants("PromptField"))
					{
						string name = promptField.AttributeAsString("Name");
						string value = promptField.Value;
						filterVariables.Add(name, value);
					}
				}

				string databaseSetupXml = databaseSetup.ToString();
				if (string.IsNullOrEmpty(databaseSetupXml))
					return;

				RecordSetOptions options = new RecordSetOptions();
				// Only the needed fields are fetched and the default read method is used.
				// Connection definitions are looked up in the location that DotNetLocationManager
				// reports.
				options.FetchAllFields = false;
				options.ReadMethod = default(RecordSet.DatabaseReadMethod);
				DotNetLocationManager locationManager = new DotNetLocationManager();
				options.DatabaseConnectionsPath = locationManager.GetLocation("BarTender", "Database Connections");
				if (filterVariables != null)
					options.FilterVariables = filterVariables;

				RecordSet recordSet = new RecordSet(databaseSetupXml, options);
				IRecordPicker recordPicker = control as IRecordPicker;
				if (recordPicker != null && !recordSet.HasError)
				{
					// InDesignMode is set before RecordSet is assigned, so the picker already
					// knows it is a preview when the data arrives.
					recordPicker.InDesignMode = true;
					recordPicker.RecordSet = recordSet;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Collects the distinct text values of Field elements under UsedFields, in first-seen
		/// order; for example, A, B, A gives A, B. It returns null rather than an empty list when
		/// UsedFields is absent, and RecordPicker receives that null as FieldsInUse.
		/// </summary>
		private List<string> ApplyUsedFields(XElement controlElement)
		{
			XElement usedFieldsElement = controlElement.Element("UsedFields");
			if (usedFieldsElement == null)
				return null;

			List<string> usedFields = new List<string>();
			foreach (XElement fieldElement in usedFieldsElement.Descendants("Field"))
			{
				if (!usedFields.Contains(fieldElement.Value))
					usedFields.Add(fieldElement.Value);
			}
			return usedFields;
		}

		/// <summary>
		/// Sets a property by name when the control's runtime type has it, so one helper serves
		/// both picker types. A missing property is skipped without an error.
		/// </summary>
		private void SetControlProperty(Control control, string propertyName, object propertyValue)
		{
			PropertyInfo property = control.GetType().GetProperty(propertyName);
			if (property != null)
				property.SetValue(control, propertyValue, null);
		}

		/// <summary>
		/// Fills whichever of the two attribute values is missing from the matching side of
		/// defaultValue, then combines the two. Example: ControlAlignment Right, no vertical value
		/// and default TopLeft give vertical Top, and the result is TopRight. Any pair outside
		/// Left, Center, Right by Top, Center, Bottom falls through to defaultValue.
		/// </summary>
		public ContentAlignment GetContentAlignment(XElement element, string horzAttributeName, string vertAttributeName, ContentAlignment defaultValue)
		{
			string horizontal = element.AttributeAsString(horzAttributeName);
			if (string.IsNullOrEmpty(horizontal))
			{
				switch (defaultValue)
				{
					case ContentAlignment.TopLeft:
					case ContentAlignment.MiddleLeft:
					case ContentAlignment.BottomLeft:
						horizontal = "Left";
						break;
					case ContentAlignment.TopCenter:
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.BottomCenter:
						horizontal = "Center";
						break;
					case ContentAlignment.TopRight:
					case ContentAlignment.MiddleRight:
					case ContentAlignment.BottomRight:
						horizontal = "Right";
						break;
				}
			}

			string vertical = element.AttributeAsString(vertAttributeName);
			if (string.IsNullOrEmpty(vertical))
			{
				switch (defaultValue)
				{
					case ContentAlignment.TopLeft:
					case ContentAlignment.TopCenter:
					case ContentAlignment.TopRight:
						vertical = "Top";
						break;
					case ContentAlignment.MiddleLeft:
					case ContentAlignment.MiddleCenter:
					case ContentAlignment.MiddleRight:
						vertical = "Center";
						break;
					case ContentAlignment.BottomLeft:
					case ContentAlignment.BottomCenter:
					case ContentAlignment.BottomRight:
						vertical = "Bottom";
						break;
				}
			}

			// The texts are compared case-sensitively, so right does not match Right and leads to
			// the default.
			switch (horizontal)
			{
				case "Left":
					switch (vertical)
					{
						case "Top":
							return ContentAlignment.TopLeft;
						case "Center":
							return ContentAlignment.MiddleLeft;
						case "Bottom":
							return ContentAlignment.BottomLeft;
					}
					break;
				case "Center":
					switch (vertical)
					{
						case "Top":
							return ContentAlignment.TopCenter;
						case "Center":
							return ContentAlignment.MiddleCenter;
						case "Bottom":
							return ContentAlignment.BottomCenter;
					}
					break;
				case "Right":
					switch (vertical)
					{
						case "Top":
							return ContentAlignment.TopRight;
						case "Center":
							return ContentAlignment.MiddleRight;
						case "Bottom":
							return ContentAlignment.BottomRight;
					}
					break;
			}

			return defaultValue;
		}

		/// <summary>
		/// Inherit is replaced by the owning form's setting when a form exists, and explicit values
		/// pass through unchanged. Controls that read ReadingOrder with AttributeAsRightToLeft
		/// directly keep Inherit.
		/// </summary>
		private RightToLeft GetRightToLeft(XElement controlElement)
		{
			RightToLeft rightToLeft = controlElement.AttributeAsRightToLeft("ReadingOrder");
			if (rightToLeft == RightToLeft.Inherit && Form != null)
				return Form.RightToLeft;
			return rightToLeft;
		}

		/// <summary>
		/// Turns a data source's number formatting into NumericTypeFormatterSettings, or returns
		/// null when no number type is set. Type-specific fields are copied first. Culture,
		/// grouping, leading zeros, negative pattern, native digits and decimal places then apply
		/// to every type. Each field is copied only when it has a value, otherwise the settings'
		/// default stays.
		/// </summary>
		private NumericTypeFormatterSettings GetNumericSettings(DataSourceInfo dataSourceInfo)
		{
			if (!dataSourceInfo.NumberDataType.HasValue)
				return null;

			NumericTypeFormatterSettings settings = new NumericTypeFormatterSettings();
			switch (dataSourceInfo.NumberDataType.Value)
			{
				case NumericType.Number:
					settings.Type = NumericType.Number;
					if (dataSourceInfo.UseLowerCase.HasValue)
						settings.Lowercase = dataSourceInfo.UseLowerCase.Value;
					if (dataSourceInfo.HexLength.HasValue)
						settings.HexLength = dataSourceInfo.HexLength.Value;
					// Precision text maps FixedAt and LimitedTo by name, and Maximum maps to
					// Unlimited. Any other text keeps the default precision.
					switch (dataSourceInfo.PrecisionType)
					{
						case "FixedAt":
							settings.Precision = NumericPrecisionType.FixedAt;
							break;
						case "LimitedTo":
							settings.Precision = NumericPrecisionType.LimitedTo;
							break;
						case "Maximum":
							settings.Precision = NumericPrecisionType.Unlimited;
							break;
					}
					break;

				case NumericType.Percentage:
					settings.Type = NumericType.Percentage;
					if (dataSourceInfo.PositivePattern.HasValue)
						settings.PositivePattern = dataSourceInfo.PositivePattern.Value;
					// PadWithZeros true means fixed precision and false means limited; unset
					// leaves the default. Currency below follows the same rule.
					if (dataSourceInfo.PadWithZeros.HasValue)
						settings.Precision = dataSourceInfo.PadWithZeros.Value ? NumericPrecisionType.FixedAt : NumericPrecisionType.LimitedTo;
					break;

				case NumericType.Currency:
					settings.Type = NumericType.Currency;
					if (dataSourceInfo.PositivePattern.HasValue)
						settings.PositivePattern = dataSourceInfo.PositivePattern.Value;
					if (dataSourceInfo.PadWithZeros.HasValue)
						settings.Precision = dataSourceInfo.PadWithZeros.Value ? NumericPrecisionType.FixedAt : NumericPrecisionType.LimitedTo;
					break;

				case NumericType.Fraction:
					settings.Type = NumericType.Fraction;
					if (dataSourceInfo.UseCompositeCharacters.HasValue)
						settings.SubstituteCompositeCharacters = dataSourceInfo.UseCompositeCharacters.Value;
					if (dataSourceInfo.FractionPrecisionType.HasValue)
						settings.FractionPrecision = (FractionPrecisionType)Enum.Parse(typeof(FractionPrecisionType), dataSourceInfo.FractionPrecisionType.Value.ToString());
					if (dataSourceInfo.ImproperFractionType.HasValue)
						settings.ImproperFractionType = (ImproperFractionType)Enum.Parse(typeof(ImproperFractionType), dataSourceInfo.ImproperFractionType.Value.ToString());
					break;
			}

			if (dataSourceInfo.CultureID.HasValue)
				settings.CultureID = dataSourceInfo.CultureID.Value;
			if (dataSourceInfo.UseGroupSeparator.HasValue)
				settings.GroupSeparator = dataSourceInfo.UseGroupSeparator.Value;
			if (dataSourceInfo.ShowLeadingZeros.HasValue)
				settings.LeadingZero = dataSourceInfo.ShowLeadingZeros.Value;
			if (dataSourceInfo.NegativePattern.HasValue)
				settings.NegativePattern = dataSourceInfo.NegativePattern.Value;
			if (dataSourceInfo.UseNativeDigits.HasValue)
				settings.NativeDigits = dataSourceInfo.UseNativeDigits.Value;
			if (dataSourceInfo.DecimalPlaces.HasValue)
				settings.DecimalPlaces = dataSourceInfo.DecimalPlaces.Value;

			return settings;
		}

		/// <summary>
		/// The ButtonType attribute picks the role and defaults to FinishButton. Finish maps to
		/// Next with OK and becomes the form's AcceptButton outside design mode. Back returns
		/// Retry, and Cancel becomes CancelButton whenever a form exists. Help, Reset and Clear set
		/// no DialogResult, and unknown text keeps the button's defaults.
		/// </summary>
		[ControlElement("ButtonControl")]
		public Control CreateButton(XElement controlElement, CreateControlHints hints)
		{
			DataEntryButton button = new DataEntryButton();
			XElement textElement = controlElement.Element("Text");
			if (textElement != null)
				button.Text = textElement.Value;

			switch (controlElement.AttributeAsString("ButtonType", "FinishButton"))
			{
				case "FinishButton":
					button.ButtonType = DataEntryButtonType.Next;
					button.DialogResult = DialogResult.OK;
					if (Form != null && !hints.HasFlag(CreateControlHints.DesignMode))
						Form.AcceptButton = button;
					break;
				case "BackButton":
					button.ButtonType = DataEntryButtonType.Back;
					button.DialogResult = DialogResult.Retry;
					break;
				case "CancelButton":
					button.ButtonType = DataEntryButtonType.Cancel;
					button.DialogResult = DialogResult.Cancel;
					if (Form != null)
						Form.CancelButton = button;
					break;
				case "HelpButton":
					button.ButtonType = DataEntryButtonType.Help;
					break;
				case "ResetButton":
					button.ButtonType = DataEntryButtonType.Reset;
					break;
				case "ClearButton":
					button.ButtonType = DataEntryButtonType.Clear;
					break;
			}

			return button;
		}

		/// <summary>
		/// Calendar display options come from the element. Date offset, minimum and maximum come
		/// from the current data source when there is one, each only when it is set.
		/// </summary>
		[ControlElement("CalendarControl")]
		public Control CreateCalendarControl(XElement controlElement, CreateControlHints hints)
		{
			Seagull.Forms.Controls.MonthCalendar calendar = new Seagull.Forms.Controls.MonthCalendar();
			calendar.ShowToday = controlElement.AttributeAsBool("ShowToday");
			calendar.ShowWeekNumbers = controlElement.AttributeAsBool("ShowWeekNumbers");

			XAttribute weekNumberRule = controlElement.Attribute("WeekNumberRule");
			if (weekNumberRule != null)
				calendar.WeekNumberRule = GetWeekNumberRule(weekNumberRule.Value);

			DataSourceInfo dataSourceInfo = CurrentDataSourceInfo;
			if (dataSourceInfo != null)
			{
				if (dataSourceInfo.DateOffset != null)
					calendar.Offset = dataSourceInfo.DateOffset;
				if (dataSourceInfo.MinimumDateValue.HasValue)
					calendar.MinDate = dataSourceInfo.MinimumDateValue.Value;
				if (dataSourceInfo.MaximumDateValue.HasValue)
					calendar.MaxDate = dataSourceInfo.MaximumDateValue.Value;
			}

			return calendar;
		}

		/// <summary>
		/// Maps rule names to DevExpress week number rules; any other text gives Default.
		/// </summary>
		private static DevExpress.XtraEditors.Controls.WeekNumberRule GetWeekNumberRule(string value)
		{
			switch (value)
			{
				case "FirstDay":
					return DevExpress.XtraEditors.Controls.WeekNumberRule.FirstDay;
				case "FirstFullWeek":
					return DevExpress.XtraEditors.Controls.WeekNumberRule.FirstFullWeek;
				case "FirstFourDayWeek":
					return DevExpress.XtraEditors.Controls.WeekNumberRule.FirstFourDayWeek;
				default:
					return DevExpress.XtraEditors.Controls.WeekNumberRule.Default;
			}
		}

		/// <summary>
		/// CheckAlign combines ControlAlignment with CheckVerticalAlignment and defaults to
		/// TopLeft. Reading order is taken as given, so Inherit is not resolved against the form.
		/// The AutoWidth hint, which makes CreateControl skip Width, is passed on as IsAutoWidth.
		/// </summary>
		[ControlElement("CheckboxControl")]
		public Control CreateCheckBox(XElement controlElement, CreateControlHints hints)
		{
			DataEntryCheckBox checkBox = new DataEntryCheckBox();
			checkBox.CheckAlign = GetContentAlignment(controlElement, "ControlAlignment", "CheckVerticalAlignment", ContentAlignment.TopLeft);
			checkBox.RightToLeft = controlElement.AttributeAsRightToLeft("ReadingOrder");
			checkBox.Text = controlElement.AttributeAsString("CheckboxText");
			checkBox.UncheckedValue = controlElement.AttributeAsString("UncheckedValue");
			checkBox.CheckedValue = controlElement.AttributeAsString("CheckedValue");
			if ((hints & CreateControlHints.AutoWidth) != 0)
				checkBox.IsAutoWidth = true;
			return checkBox;
		}

		[ControlElement("DatePickerControl")]
		public Control CreateDatePickerControl(XElement controlElement, CreateControlHints hints)
		{
			DatePicker datePicker = new DatePicker();
			datePicker.RightToLeft = GetRightToLeft(controlElement);
			string alignment = controlElement.AttributeAsString("ControlAlignment", "Auto");
			datePicker.Alignment = DataEntryControlUtility.AlignmentFromText(alignment);
			datePicker.AutoSize = true;
			datePicker.ShowToday = controlElement.AttributeAsBool("ShowToday");
			datePicker.ShowWeekNumbers = controlElement.AttributeAsBool("ShowWeekNumbers");
			string format = controlElement.AttributeAsString("FormatPattern", "@D");

			XAttribute weekNumberRule = controlElement.Attribute("WeekNumberRule");
			if (weekNumberRule != null)
				datePicker.WeekNumberRule = GetWeekNumberRule(weekNumberRule.Value);

			DataSourceInfo dataSourceInfo = CurrentDataSourceInfo;
			if (dataSourceInfo != null)
			{
				if (dataSourceInfo.DateOffset != null)
					datePicker.Offset = dataSourceInfo.DateOffset;
				if (dataSourceInfo.MinimumDateValue.HasValue)
					datePicker.MinDate = dataSourceInfo.MinimumDateValue.Value;
				if (dataSourceInfo.MaximumDateValue.HasValue)
					datePicker.MaxDate = dataSourceInfo.MaximumDateValue.Value;
				if (controlElement.AttributeAsBool("UseDataSourceFormat") && !DatePicker.IsExtendedDateFormat(dataSourceInfo.DateFormatPattern))
					format = dataSourceInfo.DateFormatPattern;
				if (format == null)
					format = "@D";
			}

			// A leading @ marks a standard pattern. After it is removed, ShowClock is true when
			// the uppercased remainder occurs in the listed letters: @D gives D, which is absent,
			// so there is no clock, while @g gives G, so the clock shows. Other patterns go to
			// DateTimeTypeFormatter.PatternContainsSpecifier with the listed characters.
			if (format.StartsWith("@"))
			{
				format = format.Substring(1);
				datePicker.ShowClock = "FGORU".Contains(format.ToUpper());
			}
			else
			{
				datePicker.ShowClock = DateTimeTypeFormatter.PatternContainsSpecifier(format, "Hhmst");
			}
			datePicker.Format = format;
			return datePicker;
		}

		/// <summary>
		/// UseTextInputBox chooses an editable drop-down over a fixed list. The visible line count
		/// is applied only when ControlItems gives a positive number, so 0 or a missing value keeps
		/// the combo box default.
		/// </summary>
		[ControlElement("DropDownControl")]
		public Control CreateDropDown(XElement controlElement, CreateControlHints hints)
		{
			DataEntryComboBox comboBox = new DataEntryComboBox();
			comboBox.RightToLeft = GetRightToLeft(controlElement);
			string alignment = controlElement.AttributeAsString("ControlAlignment", "Auto");
			comboBox.Alignment = DataEntryControlUtility.AlignmentFromText(alignment);
			bool useTextInputBox = controlElement.AttributeAsBool("UseTextInputBox");
			comboBox.DropDownStyle = useTextInputBox ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;

			XElement controlItems = controlElement.Element("ControlItems");
			if (controlItems != null)
			{
				int visibleLines = controlItems.AttributeAsInt("NumberOfVisibleLines");
				if (visibleLines > 0)
					comboBox.SetNumberOfVisibleLines(visibleLines);
			}
			return comboBox;
		}

		/// <summary>
		/// Mirrors the grid settings of CreateRecordPickerControl for a drop-down picker, with
		/// other defaults: the search panel starts as AlwaysHide and the record navigator is off.
		/// Each switch leaves the picker's defaults for unrecognised text. Columns are always
		/// applied, but the record set is opened only for design-mode previews.
		/// </summary>
		[ControlElement("DropdownRecordPickerControl")]
		public Control CreateDropdownRecordPickerControl(XElement controlElement, CreateControlHints hints)
		{
			DropDownRecordPicker picker = new DropDownRecordPicker();
			picker.ViewSettingId = controlElement.AttributeAsString("ViewSettingId", string.Empty);
			picker.DropdownWidth = controlElement.AttributeAsMeasurement("DropDownWidth");
			picker.DropdownHeight = controlElement.AttributeAsMeasurement("DropDownHeight");
			picker.DisplayedFieldName = controlElement.AttributeAsString("DisplayedFieldName");

			switch (controlElement.AttributeAsString("SearchControl", "AlwaysHide"))
			{
				// AlwaysShow shows the find panel but does not allow toggling it. ShowByDefault
				// and HideByDefault allow toggling, with the panel shown or hidden. AlwaysHide
				// neither shows nor allows it.
				case "AlwaysShow":
					picker.AllowFindPanel = false;
					picker.ShowFindPanel = true;
					break;
				case "ShowByDefault":
					picker.AllowFindPanel = true;
					picker.ShowFindPanel = true;
					break;
				case "HideByDefault":
					picker.AllowFindPanel = true;
					picker.ShowFindPanel = false;
					break;
				case "AlwaysHide":
					picker.AllowFindPanel = false;
					picker.ShowFindPanel = false;
					break;
			}

			switch (controlElement.AttributeAsString("FilterRow", "HideByDefault"))
			{
				case "AlwaysShow":
					picker.ShowAutoFilterRow = true;
					picker.AllowFilterPanelVisibilityChange = false;
					picker.ShowFilterPanel = true;
					break;
				case "ShowByDefault":
					picker.ShowAutoFilterRow = true;
					picker.AllowFilterPanelVisibilityChange = true;
					picker.ShowFilterPanel = true;
					break;
				case "HideByDefault":
					picker.ShowAutoFilterRow = false;
					picker.AllowFilterPanelVisibilityChange = true;
					picker.ShowFilterPanel = false;
					break;
				case "AlwaysHide":
					picker.ShowAutoFilterRow = false;
					picker.AllowFilterPanelVisibilityChange = false;
					picker.ShowFilterPanel = false;
					break;
			}

			picker.ShowColumnHeaders = controlElement.AttributeAsBool("ShowColumnHeaders", true);
			picker.AllowColumnMoving = !controlElement.AttributeAsBool("LockColumnOrder", false);
			picker.AllowColumnResizing = !controlElement.AttributeAsBool("LockColumnWidths", false);
			picker.SortByColumn = controlElement.AttributeAsString("SortByColumn");
			picker.GroupByColumn = controlElement.AttributeAsString("GroupByColumn");
			picker.AllowGrouping = !controlElement.AttributeAsBool("GroupByColumnLocked", false);
			picker.AllowSorting = !controlElement.AttributeAsBool("SortByColumnLocked", false);
			// The group panel appears only when grouping is unlocked and a group column is named;
			// for example, GroupByColumn City with GroupByColumnLocked true hides it.
			picker.ShowGroupPanel = picker.AllowGrouping && !string.IsNullOrEmpty(picker.GroupByColumn);

			switch (controlElement.AttributeAsString("RowHighlighting", "None"))
			{
				case "None":
					picker.HighlightEvenRows = false;
					picker.HighlightOddRows = false;
					break;
				case "Both":
					picker.HighlightEvenRows = true;
					picker.HighlightOddRows = true;
					break;
				case "EvenRows":
					picker.HighlightEvenRows = true;
					picker.HighlightOddRows = false;
					break;
				case "OddRows":
					picker.HighlightEvenRows = false;
					picker.HighlightOddRows = true;
					break;
			}

			picker.ShowRowNumbers = controlElement.AttributeAsBool("ShowRecordNumbers", true);
			picker.ShowDataNavigator = controlElement.AttributeAsBool("ShowRecordNavigator", false);

			ApplyColumnInfo(picker, controlElement);
			if ((hints & CreateControlHints.DesignMode) != 0)
				ApplyRecordSetInfo(picker, controlElement);

			return picker;
		}

		/// <summary>
		/// Uses the same text settings as an edit control plus drop-down sizing, and the icon is
		/// always off. PasswordCharacter, default *, is used only when Password is true, and only
		/// its first character counts: #! gives #.
		/// </summary>
		[ControlElement("DropdownTextInputControl")]
		public Control CreateDropDownTextBoxControl(XElement controlElement, CreateControlHints hints)
		{
			DataEntryDropDownTextBox textBox = new DataEntryDropDownTextBox();
			textBox.ShowIcon = false;
			textBox.ReadOnly = controlElement.AttributeAsBool("ReadOnly");
			textBox.RightToLeft = GetRightToLeft(controlElement);
			string alignment = controlElement.AttributeAsString("ControlAlignment", "Auto");
			textBox.Alignment = DataEntryControlUtility.AlignmentFromText(alignment);
			textBox.ScrollBars = controlElement.AttributeAsScrollBars("ScrollBars");
			textBox.WordWrap = controlElement.AttributeAsBool("WordWrap", true);
			if (controlElement.AttributeAsBool("Password"))
				textBox.PasswordCharacter = controlElement.AttributeAsString("PasswordCharacter", "*")[0];
			textBox.DropdownResizable = controlElement.AttributeAsBool("ResizableDropDown", true);
			textBox.DropdownWidth = controlElement.AttributeAsMeasurement("DropDownWidth");
			textBox.DropdownHeight = controlElement.AttributeAsMeasurement("DropDownHeight");
			return textBox;
		}

		/// <summary>
		/// Loads the named image from XArchive, and an empty byte array leaves the control blank. A
		/// loaded image also sets the form's HasPreviewOfLabel. The MemoryStream stays open,
		/// because a GDI+ Bitmap built from a stream reads from it for the image's lifetime.
		/// </summary>
		[ControlElement("DynamicImage")]
		public Control CreateDynamicImage(XElement controlElement, CreateControlHints hints)
		{
			DataEntryDynamicImage image = new DataEntryDynamicImage();
			string imageName = controlElement.AttributeAsString("Image");
			byte[] imageBytes = XArchive.ExtractBytes(imageName);
			if (imageBytes.Length > 0)
			{
				image.Image = new Bitmap(new MemoryStream(imageBytes));
				if (Form != null)
					Form.HasPreviewOfLabel = true;
			}
			return image;
		}

		/// <summary>
		/// Multiline is on when Lines exceeds 1: 3 gives a multiline box, while 1 or 0 does not.
		/// Under IgnoreNumberOfLines the NumberOfLines count is skipped, but Multiline still
		/// follows Lines. Autocomplete gets an empty custom source in Suggest mode, and
		/// CreateControl adds the PreviousValues marker afterwards.
		/// </summary>
		[ControlElement("EditControl")]
		public Control CreateEditControl(XElement controlElement, CreateControlHints hints)
		{
			DataEntryTextBox textBox = new DataEntryTextBox();
			textBox.ReadOnly = controlElement.AttributeAsBool("ReadOnly");
			textBox.RightToLeft = GetRightToLeft(controlElement);
			string alignment = controlElement.AttributeAsString("ControlAlignment", "Auto");
			textBox.Alignment = DataEntryControlUtility.AlignmentFromText(alignment);
			textBox.Multiline = controlElement.AttributeAsInt("Lines") > 1;
			textBox.ScrollBars = controlElement.AttributeAsScrollBars("ScrollBars");
			textBox.WordWrap = controlElement.AttributeAsBool("WordWrap", true);
			if (controlElement.AttributeAsBool("Password"))
				textBox.PasswordCharacter = controlElement.AttributeAsString("PasswordCharacter", "*")[0];
			if ((hints & CreateControlHints.IgnoreNumberOfLines) == 0)
				textBox.NumberOfLines = controlElement.AttributeAsInt("Lines");

			XElement controlItems = controlElement.Element("ControlItems");
			if (controlItems != null && controlItems.AttributeAsBool("Autocomplete"))
			{
				textBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
				textBox.AutoCompleteMode = AutoCompleteMode.Suggest;
				textBox.AutoCompleteCustomSource = new AutoCompleteStringCollection();
			}
			return textBox;
		}

		/// <summary>
		/// Text defaults to the resource group box name. BackgroundColor becomes the fill color and
		/// is then removed from the element, so ApplyStyle, which runs later in CreateControl, sees
		/// no background and keeps BackColor transparent. The element passed in is changed by this
		/// call, for any later reader of it.
		/// </summary>
		[ControlElement("GroupBoxControl")]
		public Control CreateGroupBox(XElement controlElement, CreateControlHints hints)
		{
			DataEntryGroupBox groupBox = new DataEntryGroupBox();
			groupBox.Text = controlElement.AttributeAsString("Text", Properties.Resources.DefaultGroupBoxName);
			groupBox.RightToLeft = GetRightToLeft(controlElement);
			string alignment = controlElement.AttributeAsString("ControlAlignment", "Auto");
			groupBox.Alignment = DataEntryControlUtility.AlignmentFromText(alignment);
			groupBox.FillColor = controlElement.AttributeAsColor("BackgroundColor");
			groupBox.BackColor = Color.Transparent;
			controlElement.SetAttributeValue("BackgroundColor", null);
			return groupBox;
		}

		/// <summary>
		/// An ImageCaptureSettings child, when present, is turned back into XML text and
		/// deserialized into the control's settings.
		/// </summary>
		[ControlElement("ImageCaptureControl")]
		public Control CreateImageCaptureControl(XElement controlElement, CreateControlHints hints)
		{
			ImageCaptureControl imageCapture = new ImageCaptureControl();
			XElement settingsElement = controlElement.Element("ImageCaptureSettings");
			if (settingsElement != null)
			{
				string settingsXml = settingsElement.ToString();
				ImageCaptureSettings settings = ImageCaptureSettings.Deserialize(settingsXml);
				imageCapture.ImageCaptureSettings = settings;
			}
			return imageCapture;
		}

		/// <summary>
		/// Draws a divider whose background copies the form's color. SeparatorControl elements are
		/// built by the same code. Reading order is used as given, without resolving Inherit.
		/// </summary>
		[ControlElement("LineControl")]
		public Control CreateLine(XElement controlElement, CreateControlHints hints)
		{
			DividerLineControl line = new DividerLineControl();
			if (Form != null)
				line.BackColor = Form.BackColor;
			line.Text = controlElement.AttributeAsString("DividerText");
			line.RightToLeft = controlElement.AttributeAsRightToLeft("ReadingOrder");
			string alignment = controlElement.AttributeAsString("ControlAlignment", "Auto");
			line.Alignment = DataEntryControlUtility.AlignmentFromText(alignment);
			return line;
		}

		/// <summary>
		/// UseTextInputBox adds an edit field to the list. Visible lines come from ControlItems
		/// unless IgnoreNumberOfLines is hinted; unlike the drop-down, zero is passed through too.
		/// </summary>
		[ControlElement("ListboxControl")]
		public Control CreateListBox(XElement controlElement, CreateControlHints hints)
		{
			DataEntryListBox listBox = new DataEntryListBox();
			listBox.ShowEditControl = controlElement.AttributeAsBool("UseTextInputBox");
			listBox.RightToLeft = GetRightToLeft(controlElement);
			string alignment = controlElement.AttributeAsString("ControlAlignment", "Auto");
			listBox.Alignment = DataEntryControlUtility.AlignmentFromText(alignment);
			if ((hints & CreateControlHints.IgnoreNumberOfLines) == 0)
			{
				XElement controlItems = controlElement.Element("ControlItems");
				if (controlItems != null)
					listBox.NumberOfVisibleLines = controlItems.AttributeAsInt("NumberOfVisibleLines");
			}
			return listBox;
		}

		/// <summary>
		/// Increment defaults to 1. ButtonType picks the spin layout: None also sets the increment
		/// to zero, unknown text gives Vertical, and a missing attribute keeps the control's own
		/// mode. With a data source, number formatting and its mask are applied, and the bounds are
		/// shifted down by NumericOffset: minimum 10 with offset 3 gives MinValue 7.
		/// </summary>
		[ControlElement("NumberControl")]
		public Control CreateNumberControl(XElement controlElement, CreateControlHints hints)
		{
			NumberInputBox numberBox = new NumberInputBox();
			numberBox.AutoSize = true;
			numberBox.Increment = controlElement.AttributeAsFloat("Increment", 1f);
			numberBox.ReadOnly = controlElement.AttributeAsBool("ReadOnly");
			numberBox.RightToLeft = GetRightToLeft(controlElement);
			string alignment = controlElement.AttributeAsString("ControlAlignment", "Auto");
			numberBox.Alignment = DataEntryControlUtility.AlignmentFromText(alignment);

			XAttribute buttonType = controlElement.Attribute("ButtonType");
			if (buttonType != null)
			{
				switch (buttonType.Value)
				{
					case "Horizontal":
						numberBox.Mode = NumberInputBox.ButtonMode.Horizontal;
						break;
					case "PlusMinus":
						numberBox.Mode = NumberInputBox.ButtonMode.PlusMinus;
						break;
					case "Calculator":
						numberBox.Mode = NumberInputBox.ButtonMode.Calculator;
						break;
					case "None":
						numberBox.Mode = NumberInputBox.ButtonMode.None;
						numberBox.Increment = 0d;
						break;
					default:
						numberBox.Mode = NumberInputBox.ButtonMode.Vertical;
						break;
				}
			}

			DataSourceInfo dataSourceInfo = CurrentDataSourceInfo;
			if (dataSourceInfo != null)
			{
				NumericTypeFormatterSettings numericSettings = GetNumericSettings(dataSourceInfo);
				numberBox.NumericSettings = numericSettings;
				numberBox.Mask = MaskHelper.GetCustomMask(numericSettings);
				if (dataSourceInfo.MinimumNumericValue.HasValue)
					numberBox.MinValue = dataSourceInfo.MinimumNumericValue.Value - dataSourceInfo.NumericOffset;
				if (dataSourceInfo.MaximumNumericValue.HasValue)
					numberBox.MaxValue = dataSourceInfo.MaximumNumericValue.Value - dataSourceInfo.NumericOffset;
			}
			return numberBox;
		}

		/// <summary>
		/// Horizontal layout puts Spacing between items and a fixed 4 above and below them. Any
		/// other layout text means vertical, with Spacing between rows and 4 at the sides; Spacing
		/// 12 in horizontal layout gives HorizontalPadding 12 and VerticalPadding 4. AutoSize
		/// defaults to true, and then the group grows and shrinks with its content.
		/// </summary>
		[ControlElement("RadioButtonControl")]
		public Control CreateRadioButton(XElement controlElement, CreateControlHints hints)
		{
			RadioButtonGroup radioGroup = new RadioButtonGroup();
			radioGroup.ReadingOrder = controlElement.AttributeAsRightToLeft("ReadingOrder");
			string layout = controlElement.AttributeAsString("Layout", "Vertical");
			int spacing = controlElement.AttributeAsInt("Spacing");

			if (layout == "Horizontal")
			{
				radioGroup.Orientation = Orientation.Horizontal;
				radioGroup.VerticalPadding = 4;
				radioGroup.HorizontalPadding = spacing;
			}
			else
			{
				radioGroup.Orientation = Orientation.Vertical;
				radioGroup.VerticalPadding = spacing;
				radioGroup.HorizontalPadding = 4;
			}

			switch (controlElement.AttributeAsString("BorderStyle", "None"))
			{
				case "None":
					radioGroup.BorderStyle = BorderStyle.None;
					break;
				case "Solid":
					radioGroup.BorderStyle = BorderStyle.FixedSingle;
					break;
				case "3D":
					radioGroup.BorderStyle = BorderStyle.Fixed3D;
					break;
			}

			if (controlElement.AttributeAsBool("AutoSize", true))
			{
				radioGroup.AutoSize = true;
				radioGroup.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			}
			return radioGroup;
		}

		/// <summary>
		/// Builds a full grid record picker whose defaults differ from the drop-down: the search
		/// panel is ShowByDefault, the navigator is on, and AllowFindPanelVisibilityChange controls
		/// toggling. Selection column and mode are parsed by enum name and keep the picker's
		/// defaults when parsing fails. Refresh requests are routed to the form whenever one
		/// exists, design mode included.
		/// </summary>
		[ControlElement("RecordPickerControl")]
		public Control CreateRecordPickerControl(XElement controlElement, CreateControlHints hints)
		{
			RecordPicker picker = new RecordPicker();
			picker.ViewSettingId = controlElement.AttributeAsString("ViewSettingId", string.Empty);

			switch (controlElement.AttributeAsString("SearchControl", "ShowByDefault"))
			{
				case "AlwaysShow":
					picker.AllowFindPanelVisibilityChange = false;
					picker.ShowFindPanel = true;
					break;
				case "ShowByDefault":
					picker.AllowFindPanelVisibilityChange = true;
					picker.ShowFindPanel = true;
					break;
				case "HideByDefault":
					picker.AllowFindPanelVisibilityChange = true;
					picker.ShowFindPanel = false;
					break;
				case "AlwaysHide":
					picker.AllowFindPanelVisibilityChange = false;
					picker.ShowFindPanel = false;
					break;
			}

			switch (controlElement.AttributeAsString("FilterRow", "HideByDefault"))
			{
				case "AlwaysShow":
					picker.ShowAutoFilterRow = true;
					picker.AllowFilterPanelVisibilityChange = false;
					picker.ShowFilterPanel = true;
					break;
				case "ShowByDefault":
					picker.ShowAutoFilterRow = true;
					picker.AllowFilterPanelVisibilityChange = true;
					picker.ShowFilterPanel = true;
					break;
				case "HideByDefault":
					picker.ShowAutoFilterRow = false;
					picker.AllowFilterPanelVisibilityChange = true;
					picker.ShowFilterPanel = false;
					break;
				case "AlwaysHide":
					picker.ShowAutoFilterRow = false;
					picker.AllowFilterPanelVisibilityChange = false;
					picker.ShowFilterPanel = false;
					break;
			}

			picker.ShowColumnHeaders = controlElement.AttributeAsBool("ShowColumnHeaders", true);
			picker.AllowColumnMoving = !controlElement.AttributeAsBool("LockColumnOrder", false);
			picker.AllowColumnResizing = !controlElement.AttributeAsBool("LockColumnWidths", false);
			picker.SortByColumn = controlElement.AttributeAsString("SortByColumn");
			picker.GroupByColumn = controlElement.AttributeAsString("GroupByColumn");
			picker.AllowGrouping = !controlElement.AttributeAsBool("GroupByColumnLocked", false);
			picker.AllowSorting = !controlElement.AttributeAsBool("SortByColumnLocked", false);
			picker.ShowGroupPanel = picker.AllowGrouping && !string.IsNullOrEmpty(picker.GroupByColumn);

			switch (controlElement.AttributeAsString("RowHighlighting", "None"))
			{
				case "None":
					picker.HighlightEvenRows = false;
					picker.HighlightOddRows = false;
					break;
				case "Both":
					picker.HighlightEvenRows = true;
					picker.HighlightOddRows = true;
					break;
				case "EvenRows":
					picker.HighlightEvenRows = true;
					picker.HighlightOddRows = false;
					break;
				case "OddRows":
					picker.HighlightEvenRows = false;
					picker.HighlightOddRows = true;
					break;
			}

			picker.ShowRowNumbers = controlElement.AttributeAsBool("ShowRecordNumbers", true);
			picker.ShowDataNavigator = controlElement.AttributeAsBool("ShowRecordNavigator", true);
			picker.ShowRecordSelection = controlElement.AttributeAsBool("ShowRecordSelectionInputBox", false);

			string selectionColumnText = controlElement.AttributeAsString("SelectionColumn", "None");
			string selectionModeText = controlElement.AttributeAsString("SelectionMode", "Toggle");
			picker.RecordSelection = controlElement.AttributeAsString("SelectedRecords", "");

			bool isDefaultRecordPicker = controlElement.AttributeAsBool("IsDefaultRecordPicker", false);
			// The default record picker gets selection margins of 6 and shows only used columns.
			// Other pickers get 0 and all columns.
			picker.SetSelectRecordsLeftAndRightMargins = isDefaultRecordPicker ? 6 : 0;
			picker.ShowOnlyUsedColumns = isDefaultRecordPicker;

			RecordPicker.SelectionColumnEnum selectionColumn;
			if (Enum.TryParse(selectionColumnText, out selectionColumn))
				picker.SelectionColumn = selectionColumn;

			RecordPicker.SelectionModeEnum selectionMode;
			if (Enum.TryParse(selectionModeText, out selectionMode))
				picker.SelectionMode = selectionMode;

			picker.FieldsInUse = ApplyUsedFields(controlElement);
			ApplyColumnInfo(picker, controlElement);
			if (hints.HasFlag(CreateControlHints.DesignMode))
				ApplyRecordSetInfo(picker, controlElement);

			if (Form != null)
				picker.RefreshDataEvent += Form.RecordPickerRefreshDataEvent;

			return picker;
		}

		/// <summary>
		/// Design mode switches the scale to preview before its settings load. Colors are applied
		/// here as well as in ApplyStyle, and with no background color the form's color is used.
		/// The AutoHeight hint, which makes CreateControl skip Height, is passed on as
		/// IsAutoHeight.
		/// </summary>
		[ControlElement("ScaleControl")]
		public Control CreateScaleControl(XElement controlElement, CreateControlHints hints)
		{
			DataEntryWeighingScale scale = new DataEntryWeighingScale();
			if ((hints & CreateControlHints.DesignMode) != 0)
				scale.SetPreviewMode();

			XElement scaleSettings = controlElement.Element("ScaleSettings");
			if (scaleSettings != null)
			{
				XElement scaleName = scaleSettings.Element("ScaleName");
				if (scaleName != null)
					scale.ScaleName = scaleName.Value;
				scale.LoadSettingsFromXML(scaleSettings.ToString());
			}

			Color textColor = controlElement.AttributeAsColor("TextColor");
			if (!textColor.IsEmpty)
				scale.ForeColor = textColor;

			Color backgroundColor = controlElement.AttributeAsColor("BackgroundColor");
			if (!backgroundColor.IsEmpty)
				scale.BackColor = backgroundColor;
			else if (Form != null)
				scale.BackColor = Form.BackColor;

			if (Form != null)
			{
				// Gross and tare weight sources bind to indices 1 and 2 whenever a form exists,
				// design mode included. Guid.Parse throws on text that is not a GUID.
				string grossWeightSource = controlElement.AttributeAsString("GrossWeightDataSourceGUID", null);
				if (grossWeightSource != null)
					Form.ControlBindings.AddBinding(Guid.Parse(grossWeightSource), scale, 1);

				string tareWeightSource = controlElement.AttributeAsString("TareWeightDataSourceGUID", null);
				if (tareWeightSource != null)
					Form.ControlBindings.AddBinding(Guid.Parse(tareWeightSource), scale, 2);
			}

			if ((hints & CreateControlHints.AutoHeight) != 0)
				scale.IsAutoHeight = true;

			return scale;
		}

		[ControlElement("SeparatorControl")]
		public Control CreateSeparator(XElement controlElement, CreateControlHints hints)
		{
			// SeparatorControl and LineControl produce the same divider.
			return CreateLine(controlElement, hints);
		}

		/// <summary>
		/// Element minimum and maximum default to 0 and 100. A data source's numeric bounds replace
		/// them, truncated to int, so 9.7 gives 9. Orientation text must name an Orientation member
		/// or Enum.Parse throws.
		/// </summary>
		[ControlElement("SliderControl")]
		public Control CreateSliderControl(XElement controlElement, CreateControlHints hints)
		{
			DataEntrySlider slider = new DataEntrySlider();
			slider.RightToLeft = controlElement.AttributeAsRightToLeft("ReadingOrder");
			slider.Orientation = (Orientation)Enum.Parse(typeof(Orientation), controlElement.AttributeAsString("Orientation", "Horizontal"));
			slider.Minimum = controlElement.AttributeAsInt("MinimumValue", 0);
			slider.Maximum = controlElement.AttributeAsInt("MaximumValue", 100);

			// The tick interval sets both tick frequency and the small step, and the large step is
			// five times it: 10 gives 50.
			int tickInterval = controlElement.AttributeAsInt("TickInterval", 10);
			slider.TickFrequency = tickInterval;
			slider.SmallChange = tickInterval;
			slider.LargeChange = tickInterval * 5;

			// Left and Top both put ticks on the top or left side. Bottom, Right and any unknown
			// text fall through to bottom-right.
			switch (controlElement.AttributeAsString("TickMarks", "Bottom"))
			{
				case "None":
					slider.TickStyle = TickStyle.None;
					break;
				case "Left":
				case "Top":
					slider.TickStyle = TickStyle.TopLeft;
					break;
				case "BothSides":
					slider.TickStyle = TickStyle.Both;
					break;
				default:
					slider.TickStyle = TickStyle.BottomRight;
					break;
			}

			// Display type None removes the value display, and NumberInput makes it editable. Any
			// other type, such as the default Text, shows it read-only. An unrecognised position
			// keeps the slider's default location.
			string displayType = controlElement.AttributeAsString("DisplayType", "Text");
			string displayPosition = controlElement.AttributeAsString("DisplayPosition", "Right");
			if (displayType == "None")
			{
				slider.DisplayLocation = LinkedDisplayControlLocation.None;
				slider.DisplayEditable = false;
			}
			else
			{
				slider.DisplayEditable = displayType == "NumberInput";
				switch (displayPosition)
				{
					case "Left":
						slider.DisplayLocation = LinkedDisplayControlLocation.Left;
						break;
					case "Right":
						slider.DisplayLocation = LinkedDisplayControlLocation.Right;
						break;
					case "Above":
						slider.DisplayLocation = LinkedDisplayControlLocation.Above;
						break;
					case "Below":
						slider.DisplayLocation = LinkedDisplayControlLocation.Below;
						break;
				}
			}

			slider.AutoDisplayWidth = controlElement.AttributeAsBool("AutosizeDisplay", true);
			if (!slider.AutoDisplayWidth)
			{
				// With automatic width off, DisplayWidth defaults to half the display DPI; for
				// example, 96 DPI gives 48.
				int defaultDisplayWidth = DataEntryControlUtility.GetDisplayDPI() / 2;
				slider.DisplayWidth = controlElement.AttributeAsMeasurement("DisplayWidth", defaultDisplayWidth);
			}
			slider.DisplayPadding = controlElement.AttributeAsMeasurement("DisplayPadding", 0);

			DataSourceInfo dataSourceInfo = CurrentDataSourceInfo;
			if (dataSourceInfo != null)
			{
				slider.NumericSettings = GetNumericSettings(dataSourceInfo);
				if (dataSourceInfo.MinimumNumericValue.HasValue)
					slider.Minimum = (int)dataSourceInfo.MinimumNumericValue.Value;
				if (dataSourceInfo.MaximumNumericValue.HasValue)
					slider.Maximum = (int)dataSourceInfo.MaximumNumericValue.Value;
			}
			return slider;
		}

		/// <summary>
		/// Works like the dynamic image, but does not mark the form as having a label preview.
		/// </summary>
		[ControlElement("StaticImage")]
		public Control CreateStaticImage(XElement controlElement, CreateControlHints hints)
		{
			DataEntryStaticImage image = new DataEntryStaticImage();
			string imageName = controlElement.AttributeAsString("Image");
			byte[] imageBytes = XArchive.ExtractBytes(imageName);
			if (imageBytes.Length > 0)
				image.Image = new Bitmap(new MemoryStream(imageBytes));
			return image;
		}

		/// <summary>
		/// Label text comes from the Text child, and InputControlName links the label to an input
		/// control. Alignment uses only ControlAlignment, with TopLeft as the default. Under
		/// right-to-left reading order, TopLeft and TopRight swap, while other alignments stay as
		/// they are; MiddleLeft, for example, is unchanged.
		/// </summary>
		[ControlElement("TextControl")]
		public Control CreateTextControl(XElement controlElement, CreateControlHints hints)
		{
			DataEntryLabel label = new DataEntryLabel();
			label.LinkedControlName = controlElement.AttributeAsString("InputControlName");
			label.IsParagraph = controlElement.AttributeAsString("DrawingStyle") == "Paragraph";
			label.RightToLeft = controlElement.AttributeAsRightToLeft("ReadingOrder");

			ContentAlignment textAlign = GetContentAlignment(controlElement, "ControlAlignment", null, ContentAlignment.TopLeft);
			if (label.RightToLeft == RightToLeft.Yes)
			{
				if (textAlign == ContentAlignment.TopLeft)
					textAlign = ContentAlignment.TopRight;
				else if (textAlign == ContentAlignment.TopRight)
					textAlign = ContentAlignment.TopLeft;
			}
			label.TextAlign = textAlign;

			XElement textElement = controlElement.Element("Text");
			if (textElement != null)
				label.Text = textElement.Value;

			return label;
		}

		[ControlElement("TimePickerControl")]
		public Control CreateTimePickerControl(XElement controlElement, CreateControlHints hints)
		{
			TimePicker timePicker = new TimePicker();
			timePicker.RightToLeft = GetRightToLeft(controlElement);
			string alignment = controlElement.AttributeAsString("ControlAlignment", "Auto");
			timePicker.Alignment = DataEntryControlUtility.AlignmentFromText(alignment);
			timePicker.AutoSize = true;
			string format = controlElement.AttributeAsString("FormatPattern", "@t");

			DataSourceInfo dataSourceInfo = CurrentDataSourceInfo;
			if (dataSourceInfo != null)
			{
				if (dataSourceInfo.DateOffset != null)
					timePicker.Offset = dataSourceInfo.DateOffset;
				if (controlElement.AttributeAsBool("UseDataSourceFormat"))
					format = dataSourceInfo.TimeFormatPattern;
				if (format == null)
					format = "@t";
			}

			if (format.StartsWith("@"))
				format = format.Substring(1);
			timePicker.Format = format;
			return timePicker;
		}

		/// <summary>
		/// Each editor feature maps to a boolean attribute, read under the names written here. Font
		/// name, size dropdown, style, superscript and subscript default on; the rest default off.
		/// </summary>
		[ControlElement("WordProcessorInputControl")]
		public Control CreateWordProcessControl(XElement controlElement, CreateControlHints hints)
		{
			return new DataEntryRichTextBox
			{
				AllowFontName = controlElement.AttributeAsBool("AllowFontName", true),
				AllowFontSizeDropdown = controlElement.AttributeAsBool("AllowFontSize", true),
				AllowFontSizeButtons = controlElement.AttributeAsBool("AllowFontSizeButtons", false),
				AllowFontStyle = controlElement.AttributeAsBool("AllowFontStyle", true),
				AllowSuperscriptAndSubscript = controlElement.AttributeAsBool("AllowSuperscriptandSubscript", true),
				AllowFontColor = controlElement.AttributeAsBool("AllowFontColor", false),
				AllowLists = controlElement.AttributeAsBool("AllowLists", false),
				AllowParagraphIndent = controlElement.AttributeAsBool("AllowParagraphIndent", false),
				AllowParagraphAlignment = controlElement.AttributeAsBool("AllowParagraphAlignment", false),
				AllowParagraphSpacing = controlElement.AttributeAsBool("AllowParagraphSpacing", false),
				AllowFindAndReplace = controlElement.AttributeAsBool("AllFindandReplace", false),
				AllowChangeCase = controlElement.AttributeAsBool("AllowChangeCase", false),
				AllowInsertPicture = controlElement.AttributeAsBool("AllowInsertPicture", false)
			};
		}
	}
}
