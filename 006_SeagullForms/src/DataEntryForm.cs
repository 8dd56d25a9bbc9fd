/*
 * A data-entry dialog that lays out its controls in a three-row table, moves values between them
 * and a binding mapper, and saves per-user state in the registry. OnLoad connects the controls,
 * applies configured defaults, snapshots them for Reset and restores the saved window position.
 * Change and selection handlers only raise flags; a 100 ms thread-pool timer marshals to the UI
 * thread, where OnUpdateTimer() turns each raised flag into one engine call. OnFormClosing flushes
 * pending updates and, unless the dialog was cancelled, saves views, remembered values, previous
 * list items and the window position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Security.Principal;
using Microsoft.Win32;
using Seagull.Forms.Controls;
using Seagull.Framework.Utility;
using System.Threading;
using Seagull.BtSystem.UI;

namespace Seagull.Forms
{
	public class DataEntryForm : Form
	{

		#region Private Constants

		/// <summary>
		/// Registry root under which every key this form reads or writes is created or opened.
		/// </summary>
		private const string RegistryRoot = "SOFTWARE\\Seagull Scientific\\BarTender\\Forms";

		/// <summary>
		/// Standard Win32 message and hit-test codes, used by WndProc to block moving and restoring
		/// the window when it has no maximize box.
		/// </summary>
		private const int WM_NCLBUTTONDOWN = 0x00A1;
		private const int WM_NCLBUTTONDBLCLK = 0x00A3;
		private const int HTCAPTION = 2;
		private const int WM_SYSCOMMAND = 0x0112;
		private const int SC_MOVE = 0xF010;
		private const int SC_RESTORE = 0xF120;

		#endregion

		#region Private Fields

		private ControlBindingMapper _controlBindingMapper;

		private DataEntryControlCollection _dataEntryControls;

		private TransparentPanel _contentPanel;
		private TransparentTableLayoutPanel _mainTable;
		private Panel _separatorPanel;
		private TransparentFlowLayoutPanel _buttonPanel;

		/// <summary>
		/// Delegates are created once so callers can attach the same instance to control events,
		/// through the matching public properties.
		/// </summary>
		private EventHandler _dataChangedEventHandler;

		private EventHandler _recordSelectionChangedEventHandler; 

		private System.Threading.Timer _updateTimer;
		/// <summary>
		/// Pending-work flags; event handlers set them and OnUpdateTimer() clears each one before
		/// calling the engine, so many changes between two ticks cost one engine call.
		/// </summary>
		private bool _previewOfLabelUpdateNeeded;
		private bool _databaseQueryUpdateNeeded;
		private bool _selectedRecordsUpdateNeeded;
		/// <summary>
		/// Set only at the end of OnLoad; record-selection events arriving before that are ignored.
		/// </summary>
		private bool _loaded;

		/// <summary>
		/// Searched in insertion order, so the first binding that matches a key wins.
		/// </summary>
		private List<KeyBinding> _keyBindings = new List<KeyBinding>();
		/// <summary>
		/// Snapshot of the control values right after OnLoad applied the defaults; the Reset button
		/// restores it.
		/// </summary>
		private DataEntryVariables _initialControlValues = new DataEntryVariables();

		/// <summary>
		/// Makes the work in OnShown happen only on the first show.
		/// </summary>
		private bool _firstTime = true;

		#endregion

		#region Constructors

		public DataEntryForm()
		{

			_controlBindingMapper = new ControlBindingMapper();
			_dataEntryControls = new DataEntryControlCollection();

			// Layout is suspended while the child panels are built and added, then resumed once
			// without an immediate layout pass.
			this.SuspendLayout();

			_contentPanel = new TransparentPanel();
			_contentPanel.Location = new System.Drawing.Point(0, 0);
			_contentPanel.Margin = new System.Windows.Forms.Padding(0);
			_contentPanel.Name = "_contentPanel";
			_contentPanel.Size = new System.Drawing.Size(50, 50);
			_contentPanel.TabIndex = 0;

			_separatorPanel = new Panel();
			_separatorPanel.AutoSize = true;
			_separatorPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			_separatorPanel.Margin = new System.Windows.Forms.Padding(9, 3, 9, 3);
			_separatorPanel.Name = "_separatorPanel";
			_separatorPanel.TabIndex = 1;

			_buttonPanel = new Seagull.Forms.Controls.TransparentFlowLayoutPanel();
			_buttonPanel.AutoSize = true;
			_buttonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			// Buttons flow right to left, so the first button added sits at the right edge.
			_buttonPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			_buttonPanel.Margin = new System.Windows.Forms.Padding(6);
			_buttonPanel.Name = "_buttonPanel";
			_buttonPanel.TabIndex = 2;

			_mainTable = new Seagull.Forms.Controls.TransparentTableLayoutPanel();
			_mainTable.SuspendLayout();

			// One column and three rows: the content row takes all the remaining height, while the
			// separator and button rows size to their contents.
			_mainTable.ColumnCount = 1;
			_mainTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			_mainTable.Controls.Add(_contentPanel, 0, 0);
			_mainTable.Controls.Add(_separatorPanel, 0, 1);
			_mainTable.Controls.Add(_buttonPanel, 0, 2);
			_mainTable.Dock = System.Windows.Forms.DockStyle.Fill;
			_mainTable.Location = new System.Drawing.Point(0, 0);
			_mainTable.Name = "mainTable";
			_mainTable.RowCount = 3;
			_mainTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			_mainTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
			_mainTable.RowStyles.Add(new System.Windows.Forms.RowStyle());
			_mainTable.Size = new System.Drawing.Size(602, 456);
			_mainTable.TabIndex = 1;

			this.Controls.Add(_mainTable);

			_mainTable.ResumeLayout(false);
			this.ResumeLayout(false);

			// With KeyPreview the form sees key presses before the focused child, which lets
			// OnKeyDown apply key bindings.
			KeyPreview = true;

			_dataChangedEventHandler = new EventHandler(OnDataChanged);
			_recordSelectionChangedEventHandler = new EventHandler(OnRecordSelectionChanged);

			// Fires on a thread-pool thread after 100 ms and then every 100 ms; the callback
			// checks Created before touching the form, so ticks before the handle exists do
			// nothing.
			_updateTimer = new System.Threading.Timer(OnUpdateTimer, null, 100, 100);

			HasPreviewOfLabel = false;
			QueryPrompts = new List<Control>();


		}


		#endregion

		#region Public Methods

		public void VariablesIn(DataEntryVariables variables)
		{
			_controlBindingMapper.VariablesIn(variables);
		}

		public void VariablesOut(DataEntryVariables variables)
		{
			_controlBindingMapper.VariablesOut(variables);
		}

		public string InitialRecordSelection
		{
			get;
			set;
		}

		/// <summary>
		/// Fills each list control either from its saved previous values or from its configured
		/// items, never both; does nothing until ControlProperties is set.
		/// </summary>
		public void AddListItems()
		{
			if (ControlProperties == null) return;

			foreach (Control oneControl in this.DataEntryControls)
			{
				if (oneControl is IDataEntryListControl)
				{
					string controlName = this.DataEntryControls.GetControlName(oneControl);
					// The property comparison is an exact, case-sensitive match against "True".
					if (ControlProperties.GetProperty(controlName, "GetPreviousItemsFromRegistry") == "True")
					{
						try
						{
							List<string> previousItems = new List<string>();
							DataEntryForm.LoadPreviousItemsFromRegistry(this.FormKeyName, controlName, ref previousItems);
							List<DataEntryListItem> items = new List<DataEntryListItem>();
							foreach (string oneItem in previousItems)
							{
								items.Add(new Seagull.Forms.Controls.DataEntryListItem(oneItem, oneItem));
							}
							IDataEntryListControl dataEntryListControl = oneControl as IDataEntryListControl;
							dataEntryListControl.SetItems(items);
							// A control fed from the registry skips the configured items, even
							// when the saved list is empty; an exception also skips them.
							continue;
						}
						catch (Exception exc)
						{
							continue;
						}
					}

					Dictionary<string, string> controlItems = ControlProperties.GetItems(controlName);
					if (controlItems != null)
					{
						List<DataEntryListItem> items = new List<DataEntryListItem>();
						IDataEntryListControl dataEntryListControl = oneControl as IDataEntryListControl;
						foreach (KeyValuePair<string, string> entry in controlItems)
						{
							items.Add(new DataEntryListItem(entry.Key, entry.Value));
						}
						dataEntryListControl.SetItems(items);
					}
				}
			}
		}

		public void AddKeyBinding(Keys key, bool shift, Control control)
		{
			_keyBindings.Add(new KeyBinding(key, shift, control));
		}

		/// <summary>
		/// Appends to the list it is given rather than replacing it. A missing form or control key
		/// makes OpenSubKey return null, so the next step throws and the catch leaves the list
		/// unchanged.
		/// </summary>
		public static void LoadPreviousItemsFromRegistry(string formKeyName, string controlName, ref List<string> items)
		{
			try
			{
				using (RegistryKey key = RegistryUtility.CreateKey(RegistryRoot, "UserRoot:Controls"))
				using (RegistryKey formKey = key.OpenSubKey(formKeyName))
				using (RegistryKey controlKey = formKey.OpenSubKey(controlName))
				{
					string[] savedItems = null;
					RegistryUtility.LoadStringArray(controlKey, "PreviousValues", ref savedItems);
					if (savedItems != null)
					{
						items.AddRange(savedItems);
					}
				}
			}
			catch (Exception exc)
			{
			}
		}

		/// <summary>
		/// The control key is opened writable so the value can be deleted; a missing key or missing
		/// value throws and is ignored.
		/// </summary>
		public static void ClearPreviousItemsFromRegistry(string formKeyName, string controlName)
		{
			try
			{
				string rootKey = RegistryRoot;
				using (RegistryKey key = RegistryUtility.CreateKey(rootKey, "UserRoot:Controls"))
				using (RegistryKey formKey = key.OpenSubKey(formKeyName))
				using (RegistryKey controlKey = formKey.OpenSubKey(controlName, true))
				{
					controlKey.DeleteValue("PreviousValues");
				}
			}
			catch (Exception exc)
			{
			}
		}

		#endregion

		#region Overrides

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Order matters: controls connect before views load, and both happen before defaults
			// are applied and the snapshot is taken.
			foreach (IDataEntryIOControl oneControl in DataEntryControls.OfType<IDataEntryIOControl>())
			{
				oneControl.Connect();
			}

			foreach (IPersistentViewControl oneControl in DataEntryControls.OfType<IPersistentViewControl>())
			{
				oneControl.LoadView();
			}

			// Each group box is moved to a child index far past the end of the collection, which
			// puts it at the back of the panel's z-order, behind the other controls.
			int controlIndex = 50000;
			foreach (Control oneControl in ContentPanel.Controls)
			{
				if (oneControl is GroupBox)
				{
					ContentPanel.Controls.SetChildIndex(oneControl, controlIndex++);
				}
			}

			foreach (DataEntryButton oneButton in ButtonPanel.Controls.OfType<DataEntryButton>())
			{
				switch (oneButton.ButtonType)
				{
					case DataEntryButtonType.Help:

						// Help is hidden only when there is neither inline help text nor a
						// complete file-and-topic pair; a help file without a topic counts as
						// nothing.
						if (String.IsNullOrEmpty(HelpText) && (String.IsNullOrEmpty(HelpFilePath) || String.IsNullOrEmpty(HelpTopic)))
						{
							oneButton.Visible = false;
						}
						else
						{
							oneButton.Click += new EventHandler(OnHelpButton);
						}
						break;
					case DataEntryButtonType.Back:
						// Back is shown only in a sequence of two or more forms and is disabled on
						// the first one. Example: sequence [A, B] on form A gives visible but
						// disabled.
						if (Engine.FormSequence != null && Engine.FormSequence.Count > 0)
						{
							oneButton.Visible = (Engine.FormSequence.Count > 1);
							oneButton.Enabled = (FormName != Engine.FormSequence[0]);
						}
						break;
					case DataEntryButtonType.Reset:
						oneButton.Click += new EventHandler(OnResetButton);
						break;
					case DataEntryButtonType.Clear:
						oneButton.Click += new EventHandler(OnClearButton);
						break;
				}
			}

			UpdateEnables();

			foreach(Control oneControl in this.DataEntryControls)
			{
				IAutoSizableDataEntryControl autoSizableControl = oneControl as IAutoSizableDataEntryControl;
				if (autoSizableControl != null)
				{
					autoSizableControl.UpdateSize();
				}

				// Applies the configured default to every control before the snapshot below, so
				// Reset returns to these defaults, not to empty controls.
				SetSpecifiedControlValue(oneControl);
			}
			_initialControlValues.Clear();
			_controlBindingMapper.VariablesOut(_initialControlValues);

			if (this.WindowState == System.Windows.Forms.FormWindowState.Normal && RememberPosition)
			{
				try
				{
					using (RegistryKey key = RegistryUtility.CreateKey(RegistryRoot, "UserRoot:Positions"))
					using (RegistryKey windowKey = key.OpenSubKey(FormKeyName))
					{
						int locationX = this.Location.X, locationY = this.Location.Y;
						if (RegistryUtility.LoadInt(windowKey, "Location.X", ref locationX) && RegistryUtility.LoadInt(windowKey, "Location.Y", ref locationY))
						{
							System.Drawing.Rectangle area = Screen.PrimaryScreen.WorkingArea;
							// The saved position is clamped to the primary screen's working area.
							// Example: area 0..1920, form width 600, saved X 1800 gives min(1800,
							// 1320) = 1320; saved X -50 gives max(0, -50) = 0.
							locationX = Math.Max(area.Left, Math.Min(locationX, area.Right - this.Width));
							locationY = Math.Max(area.Top, Math.Min(locationY, area.Bottom - this.Height));
							Location = new System.Drawing.Point(locationX, locationY);
						}
					}
				}
				catch (Exception exc)
				{
				}
			}

			UpdatePreviewOfLabelImage();

			// With query prompts but no results yet, the first timer tick runs the database query.
			if (QueryPrompts.Count > 0 && !State.HasQueryResults)
			{
				_databaseQueryUpdateNeeded = true;
			}

			// Briefly making the form topmost raises it above other windows without leaving it
			// pinned on top.
			this.TopMost = true;      
			this.BringToFront();     
			this.TopMost = false;

			_loaded = true;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			if (_firstTime)
			{
				_firstTime = false;

				foreach(Control oneControl in DataEntryControls)
				{
					// Radio button groups are set again here; when no specified default applies,
					// the value the engine holds for the control's binding ID is used.
					if (oneControl is RadioButtonGroup)
					{
						if (SetSpecifiedControlValue(oneControl) == false)
						{
							Guid bindingID = _controlBindingMapper.GetBindingID(oneControl);
							if (Engine.CurrentVariables.ContainsKey(bindingID))
							{
								string variableName = Engine.CurrentVariables[bindingID];
								(oneControl as IDataEntrySingleBinding).BoundValue = variableName;
							}
						}
					}

					if (oneControl is IRecordPicker)
					{
						string recordSelection = (oneControl as IRecordPicker).RecordSelection;
						// A record picker whose selection differs from the engine's pushes it to
						// the engine and queues a selected-records update.
						if (Engine.SelectedRecords != recordSelection)
						{
							Engine.SelectedRecords = recordSelection;
							_selectedRecordsUpdateNeeded = true;
						}
					}
				}
			}

			DataEntryButton cancel = this.CancelButton as DataEntryButton;
			DataEntryButton accept = this.AcceptButton as DataEntryButton;
		    // If the dialog opens with focus on Cancel, focus moves to the accept button.
		    if (cancel.Focused)
		    {
               accept.Focus();
		    }
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{

			// Clearing the preview flag first and then running the update handler directly sends
			// any pending query or record update to the engine before closing, but skips the
			// preview refresh.
			_previewOfLabelUpdateNeeded = false;
			OnUpdateTimer();

			base.OnFormClosing(e);

			// A cancelled dialog keeps none of its state: views, remembered values, previous items
			// and position are not saved, and the controls are not disconnected.
			if (this.DialogResult == DialogResult.Cancel) return;

			foreach (IPersistentViewControl oneControl in DataEntryControls.OfType<IPersistentViewControl>())
			{
				oneControl.SaveView();
			}

			foreach (IDataEntryIOControl oneControl in DataEntryControls.OfType<IDataEntryIOControl>())
			{
				oneControl.Disconnect();
			}

			foreach(Control oneControl in DataEntryControls)
			{
				string controlName = _dataEntryControls.GetControlName(oneControl);
				if (string.IsNullOrEmpty(controlName)) continue;

				if (!(oneControl is IDataEntrySingleBinding)) continue;

				IDataEntrySingleBinding oneBindableControl = oneControl as IDataEntrySingleBinding;

				string newValue = oneBindableControl.BoundValue;
				// Remembered values are written as "DefaultOptionValue", which
				// SetSpecifiedControlValue reads back next time.
				if (ControlProperties.GetRememberValue(controlName))
				{
					try
					{
						using (RegistryKey key = RegistryUtility.CreateKey(RegistryRoot, "UserRoot:Controls"))
						using (RegistryKey formKey = key.CreateSubKey(FormKeyName))
						using (RegistryKey controlKey = formKey.CreateSubKey(controlName))
						{
							RegistryUtility.SaveString(controlKey, "DefaultOptionValue", newValue);
						}

					}
					catch (Exception exc)
					{
					}
				}

				if (ControlProperties.GetProperty(controlName, "GetPreviousItemsFromRegistry") == "True")
				{
					try
					{
						using (RegistryKey key = RegistryUtility.CreateKey(RegistryRoot, "UserRoot:Controls"))
						using (RegistryKey formKey = key.CreateSubKey(FormKeyName))
						using (RegistryKey controlKey = formKey.CreateSubKey(controlName))
						{
							List<string> previousValues = new List<string>();   // load the existing list
							DataEntryForm.LoadPreviousItemsFromRegistry(FormKeyName, controlName, ref previousValues);
							// New values are appended once and duplicates are not written.
							// Example: saved [A, B] with value B leaves the registry alone; value
							// C saves [A, B, C].
							if (!previousValues.Contains(newValue))
							{
								previousValues.Add(newValue);

								RegistryUtility.SaveStringArray(controlKey, "PreviousValues", previousValues.ToArray());
							}
						}
					}
					catch (Exception exc)
					{
					}
				}

			}

			// Position is kept only for a normal window; with RememberPosition off, the form's
			// saved position key is removed, and a missing key does not throw.
			if (WindowState == System.Windows.Forms.FormWindowState.Normal)
			{
					using (RegistryKey key = RegistryUtility.CreateKey(RegistryRoot, "UserRoot:Positions"))
					{
						if (RememberPosition)
						{
							using (RegistryKey windowKey = key.CreateSubKey(FormKeyName))
							{
								RegistryUtility.SaveInt(windowKey, "Location.X", this.Location.X);
								RegistryUtility.SaveInt(windowKey, "Location.Y", this.Location.Y);
							}
						}
						else
						{
							key.DeleteSubKeyTree(FormKeyName, false);
						}
					}
			}
		}

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// While maximized with no maximize box, dragging the caption and the Move command are
			// swallowed so the window cannot be moved.
			if (!this.MaximizeBox && this.WindowState == FormWindowState.Maximized)
			{
				if (m.Msg == WM_NCLBUTTONDOWN)
				{
					IntPtr nResult = m.WParam;
					if (nResult.ToInt32() == HTCAPTION)
						return;
				}
				if (m.Msg == WM_SYSCOMMAND)
				{
					IntPtr nResult = m.WParam;
					if (nResult.ToInt32() == SC_MOVE)
						return;
				}
			}

			// Without a maximize box, double-clicking the caption and the Restore command are
			// swallowed, so the window keeps its current state.
			if (!this.MaximizeBox)
			{
				if (m.Msg == WM_NCLBUTTONDBLCLK)
				{
					IntPtr nResult = m.WParam;
					if (nResult.ToInt32() == HTCAPTION)
						return;
				}
				if (m.Msg == WM_SYSCOMMAND)
				{
					if (m.WParam.ToInt32() == SC_RESTORE)
					{
						return;
					}
				}
			}
			base.WndProc(ref m);
		}

		#endregion

		#region Properties

		public ControlBindingMapper ControlBindings
		{
			get
			{
				return _controlBindingMapper;
			}
		}

		public Panel ContentPanel
		{
			get { return _contentPanel; }
		}

		public Panel SeparatorPanel
		{
			get { return _separatorPanel; }
		}

		public FlowLayoutPanel ButtonPanel
		{
			get { return _buttonPanel; }
		}

		/// <summary>
		/// The form ID in upper case, used as the per-form subkey name under both the controls key
		/// and the positions key.
		/// </summary>
		public string FormKeyName
		{
			get
			{
				return this.ID.ToString().ToUpper();
			}
		}

		public string FormName
		{
			get;
			set;
		}

		public Guid ID
		{
			get;
			set;
		}

		public bool RememberPosition
		{
			get;
			set;
		}

		public string HelpText
		{
			get;
			set;
		}

		public string HelpFilePath
		{
			get;
			set;
		}

		public string HelpTopic
		{
			get;
			set;
		}

		public IRecordPicker RecordPicker
		{
			get;
			set;
		}

		public DataEntryControlProperties ControlProperties
		{
			get;
			set;
		}

		/// <summary>
		/// Reads or writes the accept button's text; with no accept button the exception is
		/// swallowed, so the getter returns null and the setter does nothing.
		/// </summary>
		public string FinishButtonText
		{
			get
			{
				try
				{
					return (this.AcceptButton as Control).Text;
				}
				catch (Exception exc)
				{
				}
				return null;
			}
			set
			{
				try
				{
					(this.AcceptButton as Control).Text = value;
				}
				catch (Exception exc)
				{
				}
			}
		}

		public DataEntryControlCollection DataEntryControls
		{
			get { return _dataEntryControls; }
		}

		public EventHandler DataChangedEventHandler
		{
			get { return _dataChangedEventHandler; }
		}

		public EventHandler RecordSelectionChangedEventHandler
		{
			get { return _recordSelectionChangedEventHandler; }
		}



		public PrintJobState State
		{
			get;
			set;
		}
		public DataEntryEngine Engine
		{
			get;
			set;
		}

		public bool HasPreviewOfLabel
		{
			get;
			set;
		}

		public List<Control> QueryPrompts
		{
			get;
			private set;
		}

		#endregion

		#region Event Handlers

		protected override void OnHelpRequested(HelpEventArgs e)
		{
			DoHelp(e, false);
		}

		/// <summary>
		/// Shows help without checking key bindings, because the click did not come from F1.
		/// </summary>
		protected void OnHelpButton(object sender, EventArgs e)
		{
			DoHelp(new HelpEventArgs(Control.MousePosition), true);
		}

		protected void OnResetButton(object sender, EventArgs e)
		{
			// Restores the control values captured at the end of OnLoad, then returns each record
			// picker to the initial selection, raising the selection-changed logic only for
			// pickers that actually change.
			_controlBindingMapper.VariablesIn(_initialControlValues);
			foreach (Control oneControl in DataEntryControls)
			{
				if (oneControl is IRecordPicker)
				{
					IRecordPicker recordPicker = oneControl as IRecordPicker;
					if (recordPicker.RecordSelection != this.InitialRecordSelection)
					{
						recordPicker.RecordSelection = InitialRecordSelection;
						OnRecordSelectionChanged(oneControl, new EventArgs());
					}
				}
			}
		}

		protected void OnClearButton(object sender, EventArgs e)
		{
			// Unlike Reset, Clear sets the bindings to the mapper's defaults and empties every
			// record picker.
			_controlBindingMapper.ResetToDefaults();

			foreach (Control oneControl in DataEntryControls)
			{
				if (oneControl is IRecordPicker)
				{
					IRecordPicker recordPicker = oneControl as IRecordPicker;
					recordPicker.Clear();
				}
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{

			// A bound key moves focus to its target control and is marked handled; the event still
			// reaches the base handler.
			KeyBinding keyBinding = FindKeyBinding(e);
			if (keyBinding != null)
			{
				keyBinding.Control.Focus();
				e.Handled = true;
			}

			base.OnKeyDown(e);
		}

		#endregion

		#region Private Event Handlers

		private void OnRecordSelectionChanged(object sender, EventArgs e)
		{
			// Selection changes are acted on only after loading has finished and only at the start
			// of a job.
			if (!_loaded) return;
			if (!State.StartOfJob) return;
			// The event may come from a child inside the picker, so the sender's parent chain is
			// walked up to the first record picker.
			for (Control control = sender as Control; control != null; control = control.Parent)
			{
				IRecordPicker recordPicker = control as IRecordPicker;
				if (recordPicker != null)
				{
					_selectedRecordsUpdateNeeded = true;
					UpdatePreviewOfLabelImage();
					Engine.SelectedRecords = recordPicker.RecordSelection;
					return;
				}
			}
		}

		private void OnDataChanged(object sender, EventArgs e)
		{
			// Every data change queues a preview refresh; a change inside a query prompt at the
			// start of a job also queues a query.
			UpdatePreviewOfLabelImage();

			for (Control control = sender as Control; control != null; control = control.Parent)
			{
				if (State.StartOfJob && QueryPrompts.Contains(control))
				{
					_databaseQueryUpdateNeeded = true;
					return;
				}
			}
		}

		private void OnUpdateTimer(object state)
		{
			if (this.Created)
			{
				try
				{
					// Runs on a thread-pool thread, so the real work is posted to the UI thread;
					// if the handle is destroyed between the check and the call, the
					// InvalidOperationException is ignored.
					this.BeginInvoke(new Action(OnUpdateTimer));
				}
				catch (InvalidOperationException)
				{
				}
			}
		}

		public void RecordPickerRefreshDataEvent(object sender, System.EventArgs e) 
		{
			// Only senders of the concrete RecordPicker class are passed to the engine; other
			// senders are ignored.
			RecordPicker recordPicker = sender as RecordPicker;
			if (recordPicker == null) return;
			this.Engine.OnRefreshDataConnection(recordPicker);
		}

		/// <summary>
		/// Runs on the UI thread and handles the query first, then selected records, then the
		/// preview; each flag is cleared before its engine call.
		/// </summary>
		private void OnUpdateTimer()
		{
			if (_databaseQueryUpdateNeeded)
			{
				_databaseQueryUpdateNeeded = false;
				Engine.UpdateDatabaseQuery(this);
			}

			if (_selectedRecordsUpdateNeeded)
			{
				_selectedRecordsUpdateNeeded = false;
				Engine.UpdateSelectedRecords(this);
			}

			if (_previewOfLabelUpdateNeeded)
			{
				_previewOfLabelUpdateNeeded = false;
				Engine.UpdatePreviewsOfLabel(this);
			}
		}

		private void UpdatePreviewOfLabelImage()
		{
			// Without a label preview no refresh is ever queued.
			if (this.HasPreviewOfLabel == true)
			{
				_previewOfLabelUpdateNeeded = true;
			}
		}

		#endregion

		private void DoHelp(HelpEventArgs e,bool ignoreKeyBindings)
		{
            // When a help file and topic are both set, that help is shown and nothing else runs.
            if (!string.IsNullOrEmpty(this.HelpFilePath) && !string.IsNullOrEmpty(this.HelpTopic))
            {
				string localizedHelpFilePath = HelpUtility.GetLocalizedHelpFilePath(this.HelpFilePath);
                UiHelper.ShowHelpFileWithTopic(this, localizedHelpFilePath, this.HelpTopic);
                return;
            }

			e.Handled = true;

			// On F1, a key binding on F1 with the same Shift state takes precedence, and help is
			// suppressed.
			if (!ignoreKeyBindings)
			{
				foreach (KeyBinding keyBinding in _keyBindings)
				{
					bool shift = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
					if ((keyBinding.Key == Keys.F1) && (keyBinding.Shift == shift))
					{
						e.Handled = true;
						return;
					}
				}
			}
            // Raises the HelpRequested event before the inline help text is shown.
            base.OnHelpRequested(e);

            if (String.IsNullOrEmpty(this.HelpText))
            {
                return;
            }

			bool helpAlreadyOpen = false;
			// ShowDialog(this) makes the help form owned by this form, so an open one shows up in
			// OwnedForms and is not opened twice.
			foreach (Form oneForm in this.OwnedForms)
			{
				if (oneForm is HelpForm)
				{
					helpAlreadyOpen = true;
				}
			}
			if (!helpAlreadyOpen)
			{


				HelpForm helpForm = new HelpForm();
				helpForm.HelpText = this.HelpText;
				helpForm.Font = this.Font;
				helpForm.ShowDialog(this);
			}
		}

		private KeyBinding FindKeyBinding(KeyEventArgs e)
		{
			foreach (KeyBinding keyBinding in _keyBindings)
			{
				if ((keyBinding.Key == e.KeyCode) && (keyBinding.Shift == e.Shift))
				{
					return keyBinding;
				}
			}
			return null;
		}

		/// <summary>
		/// Enables each bound control or record picker according to its frequency setting and the
		/// job state, then applies the same result to the labels linked to it.
		/// </summary>
		public void UpdateEnables()
		{
			foreach (Control oneControl in DataEntryControls)
			{
				string controlName = DataEntryControls.GetControlName(oneControl);

				bool isBindingControl = (oneControl is IDataEntrySingleBinding || oneControl is IDataEntryMultiBinding);
				bool isRecordPicker = oneControl is IRecordPicker;

				if (isBindingControl || isRecordPicker)
				{

					bool enabled = true;
					// A binding control with no binding is always disabled, whatever its
					// frequency.
					if (isBindingControl && !(_controlBindingMapper.IsControlBound(oneControl)))
					{
						enabled = false;
					}
					else
					{
						// The control is enabled only when the state flag for its frequency is
						// set; WhenDataChanges and unlisted frequencies leave it enabled.
						switch (ControlProperties.GetFrequency(controlName))
						{
							case ControlFrequency.StartOfJob:
								if (!State.StartOfJob) enabled = false;
								break;
							case ControlFrequency.EveryRecord:
								if (!State.NewRecord) { enabled = false; }
								break;
							case ControlFrequency.EverySerialNumber:
								if (!State.NewSerialNumber) { enabled = false; }
								break;
							case ControlFrequency.EveryCopy:
								if (!State.NewCopy) { enabled = false; }
								break;
							case ControlFrequency.EveryPage:
								if (!State.NewPage) { enabled = false; }
								break;
							case ControlFrequency.WhenDataChanges:
								enabled = true; 
								break;
						}
					}
					// Everything except query prompts, record pickers and labels also needs query
					// results. Example: an every-record control with NewRecord set but no results
					// is disabled.
					if (!QueryPrompts.Contains(oneControl) && !(oneControl is IRecordPicker) && !(oneControl is Label))
					{
						enabled = enabled && State.HasQueryResults;
					}
					oneControl.Enabled = enabled;

					foreach (DataEntryLabel oneLabel in DataEntryControls.OfType<DataEntryLabel>())
					{
						if (oneLabel.LinkedControlName == controlName)
						{
							oneLabel.Enabled = enabled;
						}
					}

				}

			}

			DataEntryButton accept = this.AcceptButton as DataEntryButton;
			// Accept stays usable unless label data is being generated and no query results exist
			// yet.
			accept.Enabled = State.HasQueryResults || !State.IsGeneratingLabelData;
		}

		/// <summary>
		/// Returns true only when a value was pushed into the control; callers use false to fall
		/// back to another source.
		/// </summary>
		private bool SetSpecifiedControlValue(Control control)
		{
			string controlName = _dataEntryControls.GetControlName(control);
			if (string.IsNullOrEmpty(controlName)) return false;

			// Only controls configured to use a specified value are handled here.
			if (ControlProperties.GetDefaultValueSource(controlName) != ControlDefaultValueSource.UseSpecifiedValue) return false;

			bool shouldSetValue = false;
			// Same frequency rules as UpdateEnables: the value is set only when the job state
			// marks that frequency as due.
			switch (ControlProperties.GetFrequency(controlName))
			{
				case ControlFrequency.StartOfJob:
					shouldSetValue = State.StartOfJob;
					break;
				case ControlFrequency.EveryRecord:
					shouldSetValue = State.NewRecord;
					break;
				case ControlFrequency.EverySerialNumber:
					shouldSetValue = State.NewSerialNumber;
					break;
				case ControlFrequency.EveryCopy:
					shouldSetValue = State.NewCopy;
					break;
				case ControlFrequency.EveryPage:
					shouldSetValue = State.NewPage;
					break;
				case ControlFrequency.WhenDataChanges:
					shouldSetValue = true;
					break;
			}

			if (!shouldSetValue) return false;

			string value = ControlProperties.GetDefaultValue(controlName);
			// When the value is remembered, the value saved in the registry is read over the
			// configured default; a missing key throws, and the catch keeps the default.
			if (ControlProperties.GetRememberValue(controlName))
			{
				try
				{
					using (RegistryKey key = RegistryUtility.CreateKey(RegistryRoot, "UserRoot:Controls"))
					using (RegistryKey formKey = key.OpenSubKey(FormKeyName))
					using (RegistryKey controlKey = formKey.OpenSubKey(controlName))
					{
						RegistryUtility.LoadString(controlKey, "DefaultOptionValue", ref value);
					}
				}
				catch (Exception exc)
				{
				}
			}

			_controlBindingMapper.VariableIn(control, value);

			return true;
		}
	}
}
