/*
 * Runs a sequence of modal data-entry dialogs described by XML inside an archive, and keeps an
 * original and a current set of variable values that the dialogs read and write. LoadBTX must run
 * first: it parses the form list and data sources, and it configures the shared
 * DataEntryControlFactory. Execute then walks the forms by name, moving forward on OK and back on
 * Retry. Each form's Load and FormClosing handlers move values between the form and the engine and
 * run host callbacks. Those callbacks receive managed objects as IntPtrs made by
 * GCHandle.ToIntPtr. The static CreateControlFromXML builds a single control outside any session,
 * to measure it or render it to bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Seagull.Data;
using Seagull.Forms.Controls;
using Seagull.Forms.Properties;
using Seagull.Framework.Utility;
using Seagull.IO;

namespace Seagull.Forms
{
    /// <summary>
    /// Owns the loaded archive and the current RecordSet, and releases both in Dispose.
    /// </summary>
    public class DataEntryEngine : IDisposable
    {
        #region Public Events and Types

        /// <summary>
        /// UpdatePreviewsOfLabel raises this with handles to the form ID and CurrentVariables. A
        /// non-zero result is read as a handle to a string path of a preview archive.
        /// </summary>
        public event UpdatingPreviewsEventHandler UpdatingPreviews;
        /// <summary>
        /// UpdateDatabaseQuery raises this. Its bool result becomes State.HasQueryResults.
        /// </summary>
        public event UpdatingDatabaseQueryEventHandler UpdatingDatabaseQuery;
        /// <summary>
        /// Like UpdatingDatabaseQuery, but the SelectedRecords string is also passed, marshalled as
        /// LPTStr.
        /// </summary>
        public event UpdatingSelectedRecordsEventHandler UpdatingSelectedRecords;
        /// <summary>
        /// Raised when a form closes with OK. IntPtr.Zero accepts the values. A non-zero result is
        /// a handle to a control ID string, and the close is cancelled.
        /// </summary>
        public event ValidatingDataEntryValuesHandler Validating;
        /// <summary>
        /// Asked once per visit to a form in Execute. False skips the form in the current direction
        /// of travel.
        /// </summary>
        public event IsFormShownEventHandler IsFormShown;
        /// <summary>
        /// Returning false keeps the form open after its child controls have validated.
        /// </summary>
        public event DataEntryFormClosingEventHandler FormClosing;
        /// <summary>
        /// Raised by ShowForm after an OK result, with handles to the engine and CurrentVariables.
        /// </summary>
        public event UpdatePromptedDataEventHandler UpdatePromptedData;

        /// <summary>
        /// Write-only. The delegate is called when a form with a record picker loads, and in
        /// OnRefreshDataConnection.
        /// </summary>
        public RefreshDataConnectionDelegate RefreshDataConnection
        {
            set { _refreshDataConnection = value; }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Setting this also replaces CurrentVariables with a Copy of the new set, which discards
        /// any edits made so far.
        /// </summary>
        public DataEntryVariables OriginalVariables
        {
            get { return _originalVariables; }
            set
            {
                _originalVariables = value;
                _currentVariables = _originalVariables.Copy();
            }
        }
        public DataEntryVariables CurrentVariables
        {
            get { return _currentVariables; }
        }
        /// <summary>
        /// Builds a new collection on every read. It holds each key of the original set whose
        /// current value differs under !=, paired with its current value. Keys that exist only in
        /// the current set never appear. Example: if only B changed, the result holds B alone.
        /// </summary>
        public DataEntryVariables ChangedVariables
        {
            get
            {
                DataEntryVariables variables = new DataEntryVariables();
                foreach (Guid id in _originalVariables.Keys)
                {
                    if (_originalVariables[id] != _currentVariables[id])
                    {
                        variables[id] = _currentVariables[id];
                    }
                }
                return variables;
            }
        }
        public DataEntryControlProperties ControlProperties
        {
            get { return _controlProperties; }
            set { _controlProperties = value; }
        }
        public DataSourceInfoManager DataSources
        {
            get { return _dataSourceInfoManager; }
        }
        public string FinishButtonText { get; set; }
        public PrintJobState State { get; set; }
        public RecordSet RecordSet { get; set; }
        /// <summary>
        /// Rebuilt by every Execute call from the Name attributes of the DataEntryForm elements, in
        /// document order. Elements without a Name are left out.
        /// </summary>
        public List<string> FormSequence { get; private set; }
        public string SelectedRecords { get; set; }
        public int PrintCopies { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Starts with empty variable sets and properties, so the properties are non-null before
        /// LoadBTX. The forms XML stays null until LoadBTX runs.
        /// </summary>
        public DataEntryEngine()
        {
            _originalVariables = new DataEntryVariables();
            _currentVariables = new DataEntryVariables();
            _controlProperties = new DataEntryControlProperties();
        }

        /// <summary>
        /// Reads DataEntryForms.xml and DataSources.xml from the archive at pathName.
        /// </summary>
        public void LoadBTX(string pathName)
        {
            _xArchive = new XArchive();
            _xArchive.Load(pathName);
            _xFormsXML = XDocument.Parse(_xArchive.ExtractText("DataEntryForms.xml"));
            _dataSourceInfoManager = new DataSourceInfoManager(
                _xArchive.ExtractText("DataSources.xml"));
            // The factory is a shared singleton, and it keeps the objects assigned here. Assigning
            // ControlProperties later changes what later forms receive, but not what the factory
            // holds.
            DataEntryControlFactory.Instance.XArchive = _xArchive;
            DataEntryControlFactory.Instance.DataSources = _dataSourceInfoManager;
            DataEntryControlFactory.Instance.ControlProperties = _controlProperties;
        }

        /// <summary>
        /// Returns false as soon as a form is cancelled, and true once the index runs past the last
        /// form. showedUI becomes true only if at least one form was shown. LoadBTX must have been
        /// called first.
        /// </summary>
        public bool Execute(IWin32Window parentWindow, ref bool showedUI)
        {
            showedUI = false;
            // While this flag is set, CreateControlFromXML leaves the factory's data sources
            // alone. It is cleared after the loop.
            DataEntryControlFactory.Instance.IsInUse = true;
            FormSequence = new List<string>();
            foreach (XElement dataEntryFormElement in _xFormsXML.Descendants("DataEntryForm"))
            {
                XAttribute nameAttribute = dataEntryFormElement.Attribute("Name");
                if (nameAttribute != null)
                {
                    FormSequence.Add(nameAttribute.Value);
                }
            }

            // okPressed records the direction of the last move, so hidden forms are skipped in
            // that same direction.
            int index = 0;
            bool okPressed = true;
            bool completeStatus = true;
            while (index < FormSequence.Count)
            {
                string formName = FormSequence[index];

                if (IsFormShown != null)
                {
                    // The host gets a handle to a freshly built ChangedVariables, so it can decide
                    // from the user's edits whether to show the form.
                    GCHandle changedVariablesHandle = GCHandle.Alloc(ChangedVariables);
                    IntPtr changedVariablesIntPtr = GCHandle.ToIntPtr(changedVariablesHandle);
                    bool displayForm = IsFormShown(formName, changedVariablesIntPtr);
                    if (!displayForm)
                    {
                        // Example with forms A, B and C. Retry on C moves to B. If B is hidden,
                        // okPressed is false and the index is not 0, so the loop moves back to A.
                        // If A is also hidden, index 0 forces forward motion and sets okPressed to
                        // true.
                        if (okPressed || index == 0)
                        {
                            okPressed = true;
                            index++;
                        }
                        else
                        {
                            index--;
                        }
                        continue;
                    }
                }
                // ShowForm reads this flag to choose the finish button text.
                _isLastForm = index == FormSequence.Count - 1;

                showedUI = true;
                // Any result other than Cancel, Retry or OK leaves okPressed unchanged, so the
                // previous direction repeats.
                switch (ShowForm(parentWindow, formName))
                {
                    case DialogResult.Cancel:
                        completeStatus = false;
                        break;
                    case DialogResult.Retry:
                        okPressed = false;
                        break;
                    case DialogResult.OK:
                        okPressed = true;
                        break;
                }
                if (!completeStatus)
                {
                    break;
                }
                if (okPressed)
                {
                    index++;
                }
                else
                {
                    index--;
                }
                // Retry on the first form keeps the index at 0, so that form is shown again.
                if (index < 0)
                {
                    index = 0;
                }
            }
            DataEntryControlFactory.Instance.IsInUse = false;
            return completeStatus;
        }

        /// <summary>
        /// Single throws unless exactly one DataEntryForm has this Name. State must be set before
        /// this is called, because it is read for the button text.
        /// </summary>
        public DialogResult ShowForm(IWin32Window parentWindow, string formName)
        {
            // Find the Data Entry Form Element by its Name Attribute value.
            XElement dataEntryFormElement = _xFormsXML.Descendants("DataEntryForm").Where(element =>
                                                                                          element.AttributeAsString("Name") == formName).Single();
            // Create and Configure the Form.
            DataEntryForm form = DataEntryFormFactory.Instance.CreateForm(dataEntryFormElement);
            form.ControlProperties = _controlProperties;
            form.State = State;
            form.Engine = this;
            form.Load += OnDataEntryFormLoad;
            form.FormClosing +=  OnDataEntryFormClosing;
            // FinishButtonText appears only on the last form, and only when State does not ask for
            // a Next button. Every other form shows the resource Next text.
            form.FinishButtonText = (_isLastForm && !State.ShowingNextButton) ? FinishButtonText : Resources.NextButtonText;
            // Show the Form.
            DialogResult dialogResult = form.ShowDialog(parentWindow);

            // Copies the form's values into CurrentVariables again before the host sees them. This
            // only happens when the result is OK and a handler is attached.
            if (dialogResult == DialogResult.OK && UpdatePromptedData != null)
            {
                GCHandle engine = GCHandle.Alloc(this);
                IntPtr engineIntPtr = GCHandle.ToIntPtr(engine);
                form.VariablesOut(CurrentVariables);
                engine = GCHandle.Alloc(CurrentVariables);
                IntPtr valuesIntPtr = GCHandle.ToIntPtr(engine);
                UpdatePromptedData(engineIntPtr, valuesIntPtr);
            }

            return dialogResult;
        }

        /// <summary>
        /// The steps run in this order: list items are filled, the current values are loaded,
        /// previews are updated, the record set is attached, and finally the enabled states are
        /// recomputed.
        /// </summary>
        private void OnDataEntryFormLoad(object sender, EventArgs e)
        {
            DataEntryForm form = sender as DataEntryForm;
            if (form!=null)
            {
                form.AddListItems();
                form.VariablesIn(_currentVariables);
                if (form.HasPreviewOfLabel)
                {
                    UpdatePreviewsOfLabel(form);
                }
                IRecordPicker recordPicker = form.RecordPicker;
                if (recordPicker != null)
                {
                    // With a refresh delegate, a new RecordSet replaces the engine's one each time
                    // such a form loads. Without a delegate, the existing RecordSet is reused.
                    if (_refreshDataConnection != null)
                    {
                        RecordSet = _refreshDataConnection();
                    }
                    recordPicker.RecordSet = RecordSet;
                    recordPicker.PrintCopies = PrintCopies;
                    // The same selection string goes to the picker and is also kept on the form as
                    // its initial selection.
                    recordPicker.RecordSelection = SelectedRecords;
                    form.InitialRecordSelection = SelectedRecords;
                }
                form.UpdateEnables();
            }
        }

        /// <summary>
        /// Only acts on closes with an OK result. Retry and Cancel closes skip validation and do
        /// not copy values.
        /// </summary>
        private void OnDataEntryFormClosing(object sender, FormClosingEventArgs e)
        {
            DataEntryForm form = sender as DataEntryForm;
            if (form != null && form.DialogResult == DialogResult.OK)
            {
                // If any child control fails validation, the form stays open.
                if (!form.ValidateChildren())
                {
                    e.Cancel = true;
                    return;
                }

                if (FormClosing != null)
                {
                    if (!FormClosing(form.FormName))
                    {
                        e.Cancel = true;
                        return;
                    }
                }


                // With no Validating handler, the form's values are copied straight into the
                // current set and the close goes ahead.
                if (Validating == null)
                {
                    form.VariablesOut(_currentVariables);
                    return;
                }

                // The validator gets a new collection holding only this form's values, not the
                // full current set.
                DataEntryVariables formVariables = new DataEntryVariables();
                form.VariablesOut(formVariables);

                GCHandle gcHandle = GCHandle.Alloc(formVariables);
                IntPtr formVariablesIntPtr = GCHandle.ToIntPtr(gcHandle);

                try
                {
                    formVariablesIntPtr = Validating(formVariablesIntPtr);
                }
                catch (SEHException)
                {
                    // If the callback throws an SEHException, the result is switched to Cancel and
                    // the close proceeds, without copying any values.
                    form.DialogResult = DialogResult.Cancel;
                    return;
                }

                if (formVariablesIntPtr == IntPtr.Zero)
                {
                    form.VariablesOut(_currentVariables);
                    return;
                }

                // A non-zero result is a handle to a string. It is read and then freed. The Guid
                // constructor throws if the string is not a valid Guid.
                gcHandle = GCHandle.FromIntPtr(formVariablesIntPtr);
                String controlID = (String)gcHandle.Target;
                gcHandle.Free();

                if (!String.IsNullOrEmpty(controlID))
                {
                    Guid id = new Guid(controlID);
                    Control control = form.ControlBindings.GetControl(id);
                    if (control != null)
                    {
                        control.Focus();
                    }
                }
                // Any non-zero result keeps the form open. This holds even when the string is
                // empty or no bound control matches it.
                e.Cancel = true;
            }


        }

        /// <summary>
        /// Creates one control from its XML, fills its items, applies boundValue and can render it.
        /// It returns the control's size, or Size.Empty when creation fails or the control has zero
        /// width or height. numberOfLines is set only for list boxes and text boxes, and is
        /// otherwise left as passed in.
        /// </summary>
        public static Size CreateControlFromXML(string controlXml, string datasourceXml, string boundValue, string itemList,
                                                CreateControlHints hints,
                                                ref int numberOfLines, List<Bitmap> bitmaps)
        {
            // Outside an Execute session, the factory gets fresh data sources built from
            // datasourceXml. They stay empty when datasourceXml is null or empty.
            if (!DataEntryControlFactory.Instance.IsInUse)
            {
                DataEntryControlFactory.Instance.DataSources = new DataSourceInfoManager();
                if (!String.IsNullOrEmpty(datasourceXml))
                {
                    DataEntryControlFactory.Instance.DataSources.UpdateDataSources(datasourceXml);
                }
            }
            // The control is disposed on return, but the bitmaps added to the list stay with the
            // caller.
            using (var control = DataEntryControlFactory.Instance.CreateControl(XElement.Parse(controlXml), hints))
            {
                // This zero-size check happens before any autosizing below.
                if ((control == null) || (control.Width == 0) || (control.Height == 0))
                {
                    return Size.Empty;
                }

                IDataEntryListControl listControl = control as IDataEntryListControl;
                if (listControl != null)
                {
                    List<DataEntryListItem> items = new List<DataEntryListItem>();
                    // Each key and value pair parsed from itemList becomes one list item, in the
                    // dictionary's enumeration order.
                    Dictionary<string, string> itemsDictionary = DataEntryControlProperties.ItemListToDictionary(itemList);

                    foreach (var item in itemsDictionary)
                    {
                        items.Add(new DataEntryListItem(item.Key, item.Value));
                    }
                    listControl.SetItems(items);
                }

                // Autosizing runs before the size is used for bitmaps and for the return value.
                if (control is IAutoSizableDataEntryControl)
                {
                    ((IAutoSizableDataEntryControl)control).UpdateSize();
                }

                if (control is DataEntryListBox)
                {
                    numberOfLines = ((DataEntryListBox)control).NumberOfVisibleLines;
                }
                if (control is DataEntryTextBox)
                {
                    numberOfLines = ((DataEntryTextBox)control).NumberOfLines;
                }
                if (boundValue != null)
                {
                    IDataEntrySingleBinding control2 = control as IDataEntrySingleBinding;
                    if (control2 != null)
                    {
                        try
                        {
                            // Any exception from setting the bound value is ignored, so measuring
                            // and rendering still go ahead.
                            control2.BoundValue = boundValue;
                        }
                        catch { }
                    }
                }

                if (bitmaps != null)
                {
                    control.MakeAcceleratorsVisible(true);
                    // A transparent control is drawn twice, on white and then on black, which adds
                    // two bitmaps. Every other control adds one.
                    if (control is ITransparentControl && control.BackColor == Color.Transparent)
                    {
                        var bmpWhite = new Bitmap(control.Width, control.Height);
                        control.BackColor = Color.White;
                        control.DrawToBitmap(bmpWhite, new Rectangle(0, 0, control.Width, control.Height));
                        bitmaps.Add(bmpWhite);
                        var bmpBlack = new Bitmap(control.Width, control.Height);
                        control.BackColor = Color.Black;
                        control.DrawToBitmap(bmpBlack, new Rectangle(0, 0, control.Width, control.Height));
                        bitmaps.Add(bmpBlack);
                    }
                    else
                    {
                        var bmp = new Bitmap(control.Width, control.Height);
                        control.DrawToBitmap(bmp, new Rectangle(0, 0, control.Width, control.Height));
                        bitmaps.Add(bmp);
                    }
                }

                // A record picker closes its record set here, before the control is disposed.
                if (control is IRecordPicker)
                {
                    ((IRecordPicker) control).CloseRecordSet();
                }

                return control.Size;
            }
        }

        /// <summary>
        /// Disposes the archive and closes the record set, then sets RecordSet to null.
        /// </summary>
        public void Dispose()
        {
            if (_xArchive != null)
            {
                _xArchive.Dispose();
            }

            if (RecordSet != null)
            {
                RecordSet.Close();
                RecordSet = null;
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing without an UpdatingPreviews handler. Any exception is swallowed, so a
        /// failed preview leaves the form usable with its existing images.
        /// </summary>
        public void UpdatePreviewsOfLabel(DataEntryForm form)
        {
            if (UpdatingPreviews==null)
            {
                return;
            }
            try
            {
                GCHandle gcHandle = GCHandle.Alloc(form.ID);
                IntPtr idIntPtr = GCHandle.ToIntPtr(gcHandle);
                // The form's values are copied into CurrentVariables first, so the host builds the
                // preview from what is on screen.
                form.VariablesOut(CurrentVariables);
                gcHandle = GCHandle.Alloc(CurrentVariables);
                IntPtr variablesIntPtr = GCHandle.ToIntPtr(gcHandle);
                var pathIntPtr = UpdatingPreviews(idIntPtr, variablesIntPtr);
                if (pathIntPtr==IntPtr.Zero)
                {
                    return;
                }
                
                gcHandle = GCHandle.FromIntPtr(pathIntPtr);
                String path = (String)gcHandle.Target;
                gcHandle.Free();

                XArchive previewOfLabel = new XArchive();
                previewOfLabel.Load(path);

                XDocument xDocument = XDocument.Parse(previewOfLabel.ExtractText("PreviewOfLabel.xml"));
                // Only DynamicImage elements with SourceType PreviewOfLabel are used. Each one's
                // Name must match a DataEntryDynamicImage on the form. Its image is loaded from
                // the archive entry named by the Image attribute, and the control's bounds are
                // repainted.
                foreach (XElement imageElement in xDocument.Descendants("DynamicImage"))
                {
                    String sourceType = imageElement.AttributeAsString("SourceType");
                    if (sourceType != "PreviewOfLabel")
                    {
                        continue;
                    }
                    String name = imageElement.AttributeAsString("Name");
                    Control control;
                    if (form.DataEntryControls.TryGetValue(name,out control))
                    {
                        DataEntryDynamicImage image = control as DataEntryDynamicImage;
                        if (image!=null)
                        {
                            string key = imageElement.AttributeAsString("Image");
                            byte[] imageBytes = previewOfLabel.ExtractBytes(key);
                            image.Image = new Bitmap(new MemoryStream(imageBytes));
                            form.Invalidate(image.Bounds, true);
                        }
                    }
                }
            }
            catch
            {
                // Don't care
            }
        }

        /// <summary>
        /// Does nothing without a handler, and any exception is swallowed. Each ID that has
        /// differed from its original is added once to _userModifiedVariables. All of those IDs are
        /// then sent with their current values. Example: B changed in an earlier call and A changes
        /// now, so the handler receives A and B.
        /// </summary>
        public void UpdateDatabaseQuery(DataEntryForm form)
        {
            if (UpdatingDatabaseQuery==null)
            {
                return;
            }
            try
            {
                form.VariablesOut(CurrentVariables);
                DataEntryVariables userModifiedVariables = ChangedVariables;
                foreach (Guid id in userModifiedVariables.Keys)
                {
                    if (!_userModifiedVariables.Contains(id))
                    {
                        _userModifiedVariables.Add(id);
                    }
                }
                DataEntryVariables variables = new DataEntryVariables();
                foreach (Guid id in _userModifiedVariables)
                {
                    variables[id] = _currentVariables[id];
                }
                GCHandle gcHandle = GCHandle.Alloc(this);
                IntPtr dataEntryEngineIntPtr = GCHandle.ToIntPtr(gcHandle);
                gcHandle = GCHandle.Alloc(variables);
                IntPtr variablesIntPtr = GCHandle.ToIntPtr(gcHandle);
                State.HasQueryResults = UpdatingDatabaseQuery(dataEntryEngineIntPtr, variablesIntPtr);
                // The form is reloaded from a copy of the original values with every sent ID
                // removed. Only variables the user has never changed are pushed back in. With
                // originals A, B and C where A and B were sent, only C is loaded.
                DataEntryVariables vars = OriginalVariables.Copy();
                foreach (var variable in variables)
                {
                    if (vars.ContainsKey(variable.Key))
                    {
                        vars.Remove(variable.Key);
                    }
                }
                form.VariablesIn(vars);
                // The engine's current RecordSet is handed to the picker before the enabled states
                // are recomputed.
                if (form.RecordPicker != null)
                {
                    form.RecordPicker.RecordSet = RecordSet;
                }
                form.State.HasQueryResults = State.HasQueryResults;
                form.UpdateEnables();
            }
            catch
            {
                // Don't care
            }
        }

        /// <summary>
        /// Follows the same accumulate, send and reload steps as UpdateDatabaseQuery. It also
        /// passes SelectedRecords and does not touch the record picker.
        /// </summary>
        public void UpdateSelectedRecords(DataEntryForm form)
        {
            if (UpdatingSelectedRecords == null)
            {
                return;
            }
            try
            {
                form.VariablesOut(CurrentVariables);
                DataEntryVariables userModifiedVariables = ChangedVariables;
                foreach (Guid id in userModifiedVariables.Keys)
                {
                    if (!_userModifiedVariables.Contains(id))
                    {
                        _userModifiedVariables.Add(id);
                    }
                }
                DataEntryVariables variables = new DataEntryVariables();
                foreach (Guid id in _userModifiedVariables)
                {
                    variables[id] = _currentVariables[id];
                }
                GCHandle gcHandle = GCHandle.Alloc(this);
                IntPtr dataEntryEngineIntPtr = GCHandle.ToIntPtr(gcHandle);
                gcHandle = GCHandle.Alloc(variables);
                IntPtr variablesIntPtr = GCHandle.ToIntPtr(gcHandle);
                State.HasQueryResults = UpdatingSelectedRecords(dataEntryEngineIntPtr, variablesIntPtr, SelectedRecords);
                DataEntryVariables vars = OriginalVariables.Copy();
                foreach (var variable in variables)
                {
                    if (vars.ContainsKey(variable.Key))
                    {
                        vars.Remove(variable.Key);
                    }
                }
                form.VariablesIn(vars);
                form.State.HasQueryResults = State.HasQueryResults;
                form.UpdateEnables();
            }
            catch
            {
                // Don't care
            }
        }

        /// <summary>
        /// Returns early when there is no picker or no refresh delegate. If the new RecordSet
        /// reports an error, the engine and the picker keep their current sets.
        /// </summary>
        public void OnRefreshDataConnection(RecordPicker recordPicker)
        {
            if (recordPicker == null)
            {
                return;
            }
            if (_refreshDataConnection == null)
            {
                return;
            }
            RecordSet recordSet = _refreshDataConnection();
            if (!recordSet.HasError)
            {
                RecordSet = recordSet;
                // The selection string is read before the swap and assigned back after it. The
                // picker is cleared to null before the new set is attached.
                string selection = recordPicker.RecordSelection;
                recordPicker.RecordSet = null;
                recordPicker.RecordSet = recordSet;
                recordPicker.RecordSelection = selection;
            }
        }

        #endregion

        #region Private Fields

        private RefreshDataConnectionDelegate _refreshDataConnection;
        private XArchive _xArchive;
        private XDocument _xFormsXML;
        private DataEntryVariables _originalVariables;
        private DataEntryVariables _currentVariables;
        private DataEntryControlProperties _controlProperties;
        private DataSourceInfoManager _dataSourceInfoManager;
        private bool _isLastForm;
        /// <summary>
        /// IDs gathered across query and selection updates, with no duplicates. The engine only
        /// ever adds to this list.
        /// </summary>
        private List<Guid> _userModifiedVariables = new List<Guid>();

        #endregion

        #region Public Types

        /// <summary>
        /// Every IntPtr parameter and result in these delegates is a GCHandle value. The receiver
        /// gets the object back with GCHandle.FromIntPtr.
        /// </summary>
        public delegate IntPtr UpdatingPreviewsEventHandler(IntPtr formID, IntPtr dataEntryValues);

        public delegate bool UpdatingDatabaseQueryEventHandler(IntPtr dataEntryEngine, IntPtr dataEntryValues);
        public delegate bool UpdatingSelectedRecordsEventHandler(IntPtr dataEntryEngine, IntPtr dataEntryValues, 
            [MarshalAs(UnmanagedType.LPTStr)] string selectedRecords);

        /// <summary>
        /// IntPtr.Zero accepts the values. Any other value must be a handle to a control ID string.
        /// </summary>
        public delegate IntPtr ValidatingDataEntryValuesHandler(IntPtr dataEntryValues);

        public delegate bool IsFormShownEventHandler([MarshalAs(UnmanagedType.LPTStr)] string formName, IntPtr dataEntryValues);

        public delegate bool DataEntryFormClosingEventHandler([MarshalAs(UnmanagedType.LPTStr)] string formName);

        public delegate bool UpdatePromptedDataEventHandler(IntPtr dataEntryEngine, IntPtr dataEntryValues);

        /// <summary>
        /// Returns a new RecordSet. Its HasError flag is checked in OnRefreshDataConnection but not
        /// when a form loads.
        /// </summary>
        public delegate RecordSet RefreshDataConnectionDelegate();

        #endregion
    }
}
