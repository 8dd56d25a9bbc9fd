using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Seagull.Forms.Controls;

namespace Seagull.Forms
{
    /// <summary>
    /// Creates DataEntryForm objects from XML data.
    /// </summary>
    internal sealed class DataEntryFormFactory
    {
        /// <summary>
        /// volatile together with the second null check below means another thread never sees a
        /// partly built instance.
        /// </summary>
        private static volatile DataEntryFormFactory _instance;
        private static object _syncRoot = new object();
        /// <summary>
        /// Gets the singleton instance of the DataEntryFormFactory class.
        /// </summary>
        public static DataEntryFormFactory Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new DataEntryFormFactory();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain the factory.
        /// </summary>
        private DataEntryFormFactory()
        {
        }

        /// <summary>
        /// Creates a new form from the specified XML element.
        /// </summary>
        public DataEntryForm CreateForm(XElement formElement)
        {
            // Create the form.
            DataEntryForm form = new DataEntryForm();
            form.ID = formElement.AttributeAsGuid("ID");
            form.FormName = formElement.AttributeAsString("Name");
            form.RightToLeft = formElement.AttributeAsRightToLeft("ReadingOrder");
            form.SizeGripStyle = SizeGripStyle.Hide;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            // RememberPosition defaults to true when the attribute is absent.
            form.RememberPosition = formElement.AttributeAsBool("RememberPosition", true);
            form.AutoValidate = AutoValidate.EnableAllowFocusChange;

            // Set the title.
            if (formElement.AttributeAsBool("UseDefaultTitle"))
                form.Text = Properties.Resources.DefaultFormName;
            else
                form.Text = formElement.AttributeAsString("Title", Properties.Resources.DefaultFormName);

            // Set the background image.
            string fillImage = formElement.AttributeAsString("FillImage");
            if (!string.IsNullOrEmpty(fillImage))
            {
                // The MemoryStream is left open because a Bitmap built from a stream needs that
                // stream for its whole lifetime.
                byte[] bytes = DataEntryControlFactory.Instance.XArchive.ExtractBytes(fillImage);
                form.BackgroundImage = new Bitmap(new MemoryStream(bytes));
                form.BackgroundImageLayout = ImageLayout.Stretch;
            }
            else
            {
                // The background colour is applied only when there is no fill image.
                form.BackColor = formElement.AttributeAsColor("BackgroundColor");
            }

            // Set the default font for the form.
            XElement fontElement = formElement.Element("Font");
            if (fontElement != null)
                DataEntryControlFactory.Instance.ApplyFont(form, fontElement);

            // Inject the form object that is needed by the resources.
            DataEntryControlFactory.Instance.Form = form;

            // Create the form controls.
            List<Control> controls = new List<Control>();
            // The XML lists controls back to front. Reversing puts the last element first, and
            // index 0 of a ControlCollection is frontmost. A missing Controls element throws here.
            foreach (XElement controlElement in formElement.Element("Controls").Elements().Reverse())
            {
                Control control = DataEntryControlFactory.Instance.CreateControl(controlElement);

                // Force automatically resizeable controls to resize themselves. This must be done first, because the
                // control positioning may depend on the control size (i.e., when the control is right or bottom aligned).
                IAutoSizableDataEntryControl autoSizableControl = control as IAutoSizableDataEntryControl;
                if (autoSizableControl != null)
                    autoSizableControl.UpdateSize();

                // Position the control.
                switch (controlElement.Name.ToString())
                {
                    case "SeparatorControl":
                        // This is a special control used to fill the separator panel.
                        control.Dock = DockStyle.Fill;
                        // Separator and button controls never enter the controls list, so they are
                        // not positioned from XML or reordered below.
                        form.SeparatorPanel.Controls.Add(control);
                        break;
                    case "ButtonControl":
                        // This is a special control used to fill the button panel.
                        form.ButtonPanel.Controls.Add(control);
                        control.Margin = new Padding(9, 3, 3, 3);
                        break;
                    default:
                        // This is a normal document control.
                        PositionControl(control, controlElement, formElement);
                        controls.Add(control);
                        break;
                }

                // Build a collection of controls that are query prompt eligible.
                Guid bindingID = form.ControlBindings.GetBindingID(control);
                DataSourceInfo dataSource = DataEntryControlFactory.Instance.DataSources[bindingID];
                // Controls without a data source are skipped. An IsQueryPrompt of null counts as
                // false.
                if (dataSource != null)
                {
                    if (dataSource.IsQueryPrompt == true)
                        form.QueryPrompts.Add(control);
                }
            }

            // Fix the zorder of the group box controls.
            for (int i = 1; i < controls.Count; i++)
            {
                // A group box that fully contains a later control is moved just behind it. For
                // example, [G, T] with T inside G becomes [T, G], so T is drawn over G.
                Control c1 = controls[i];
                for (int j = 0; j < i; j++)
                {
                    DataEntryGroupBox gb = controls[j] as DataEntryGroupBox;
                    if (gb != null)
                    {
                        // Two group boxes with equal bounds each contain the other, so they are
                        // excluded to stop them swapping forever.
                        if (gb.Bounds.Contains(c1.Bounds) && !(c1 is DataEntryGroupBox && c1.Bounds == gb.Bounds))
                        {
                            // Removing at j shifts c1 down to i - 1; inserting at i puts gb
                            // directly after c1.
                            controls.RemoveAt(j);
                            controls.Insert(i, gb);
                            // With the loop's i++, the same index is revisited. It now holds gb,
                            // which may itself sit inside an earlier group box.
                            i--;
                            break;
                        }
                    }
                }
            }

            // Add the controls to the form.
            form.ContentPanel.Controls.AddRange(controls.ToArray());

            // Set the form help properties.
            XElement helpTextElement = formElement.Element("HelpText");
            // HelpText is shown only when its Show attribute is absent or true.
            if (helpTextElement != null && helpTextElement.AttributeAsBool("Show", true))
                form.HelpText = helpTextElement.Value;
            form.HelpFilePath = formElement.AttributeAsString("HelpFilePath", string.Empty);
            form.HelpTopic = formElement.AttributeAsString("HelpTopic", string.Empty);

            // Position the form. We do this after the controls have been added because they may influence the size
            // and placement of the form on the screen.
            PositionForm(form, formElement);

            // link the data entry labels to their specified control
            foreach (Control control in form.ContentPanel.Controls)
            {
                // Labels are linked only to names found in DataEntryControls; unknown names leave
                // LinkedControl unset. Linking must precede AdjustTabOrder, which places linked
                // labels by LinkedControl.
                DataEntryLabel label = control as DataEntryLabel;
                if (label != null && !string.IsNullOrEmpty(label.LinkedControlName))
                {
                    Control linkedControl;
                    if (form.DataEntryControls.TryGetValue(label.LinkedControlName, out linkedControl))
                        label.LinkedControl = linkedControl;
                }

                // get reference to the record picker
                IRecordPicker ip = control as IRecordPicker;
                if (ip != null)
                {
                    // If several record pickers exist, the last one in ContentPanel order wins.
                    form.RecordPicker = ip;
                }
            }

            // The XML file specifies the tab order style.
            string tabOrderStyle = formElement.AttributeAsString("TabOrderStyle", "LeftToRightTopToBottom");
            AdjustTabOrder(form.ContentPanel.Controls, tabOrderStyle);
            // The button panel is ordered with the same style as the content.
            AdjustTabOrder(form.ButtonPanel.Controls, tabOrderStyle);

            return form;
        }

        /// <summary>
        /// Positions the specified form (altering its bounds) according to meta attributes in the specified XML element.
        /// </summary>
        public static void PositionForm(DataEntryForm form, XElement formElement)
        {
            // Get the dimensions of the actual printable document, in pixels.
            Size documentSize = new Size(formElement.AttributeAsMeasurement("Width"), formElement.AttributeAsMeasurement("Height"));

            // Set the size of the document. This size is smaller than the form by the height of the separator and
            // control panels in order to accommodate those panels in the form.
            form.ClientSize = documentSize;
            form.ContentPanel.Size = form.ClientSize;
            bool fullScreen = formElement.AttributeAsBool("FullScreen");
            if (fullScreen)
            {
                // Maximizes the window. This causes the form to occupy the entire screen except the task bar.
                form.WindowState = FormWindowState.Maximized;

                // Controls the border; note that the form always has borders unless it is maximized to fill the
                // entire screen.
                bool border = formElement.AttributeAsBool("Border");
                // A border is shown only when both FullScreen and Border are true; otherwise a
                // non-full-screen form always uses FixedDialog.
                form.FormBorderStyle = border ? FormBorderStyle.FixedDialog : FormBorderStyle.None;
            }
            else
            {
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
            }

            // Set the working area for the form.
            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            // Read after ClientSize and the border style are set, so the size includes the window
            // frame.
            int formWidth = form.Width;
            int formHeight = form.Height;
            if (fullScreen)
            {
                // A maximized form cannot be moved, so full-screen placement uses the whole
                // screen. The content is offset with a margin instead. Height adds both panels;
                // e.g. document 600, separator 2, buttons 40 gives 642.
                workingArea = Screen.PrimaryScreen.Bounds;
                formWidth = documentSize.Width;
                formHeight = documentSize.Height + form.SeparatorPanel.Size.Height + form.ButtonPanel.Size.Height;
            }

            // Set the position of the form.
            int x = workingArea.Left;
            int y = workingArea.Top;
            string formPosition = formElement.AttributeAsString("Position");
            // A missing or unrecognised Position leaves x and y at the working area's top-left.
            switch (formPosition)
            {
                case "TopLeft":
                case "CenterLeft":
                case "BottomLeft":
                    break;
                case "TopCenter":
                case "Center":
                case "BottomCenter":
                    // E.g. area width 1920 and form width 800 gives x = 560. A form wider than the
                    // area gives a negative x.
                    x = (workingArea.Width - formWidth) / 2;
                    break;
                case "TopRight":
                case "CenterRight":
                case "BottomRight":
                    x = workingArea.Width - formWidth;
                    break;
            }
            switch (formPosition)
            {
                case "TopLeft":
                case "TopCenter":
                case "TopRight":
                    break;
                case "CenterLeft":
                case "Center":
                case "CenterRight":
                    y = (workingArea.Height - formHeight) / 2;
                    break;
                case "BottomLeft":
                case "BottomCenter":
                case "BottomRight":
                    y = workingArea.Height - formHeight;
                    break;
            }

            // Move the form
            if (fullScreen)
            {
                // We are able to position borderless forms.
                form.ContentPanel.Margin = new Padding(x, y, 0,0);
            }
            else
            {
                // Forms with borders are positioned by altering their location.
                form.StartPosition = FormStartPosition.Manual;
                // Location is honoured at show time only with FormStartPosition.Manual, so that
                // assignment comes first.
                form.Location = new Point(x, y);
            }
        }

        /// <summary>
        /// Positions the specified control (by changing its location and size) according to meta attributes in the
        /// specified XML element. Also makes the control visible.
        /// </summary>
        public static void PositionControl(Control control, XElement controlElement, XElement formElement)
        {
            // Get the physical location of the control as specified by the UI design.
            Point uiControlLocation = new Point(controlElement.AttributeAsMeasurement("Position.X"), controlElement.AttributeAsMeasurement("Position.Y"));

            // Get the size of the control.
            Size controlSize = new Size(controlElement.AttributeAsMeasurement("Width"), controlElement.AttributeAsMeasurement("Height"));

            // Get the size of the form so we can do relative positioning on the controls.
            Size documentSize = new Size(formElement.AttributeAsMeasurement("Width"), formElement.AttributeAsMeasurement("Height"));

            // Adjust the control position for horizontal alignment.
            string horizontalAlignment = controlElement.AttributeAsString("HorizontalAlignment", "Left");
            // Center offsets Position.X from the document centre; Right measures it from the right
            // edge. With width 800 and X 100, Center gives 500 and Right gives 700. Other values
            // act as Left.
            switch (horizontalAlignment)
            {
                case "Left":
                    break;
                case "Center":
                    uiControlLocation.X += documentSize.Width / 2;
                    break;
                case "Right":
                    uiControlLocation.X = documentSize.Width - uiControlLocation.X;
                    break;
            }

            // Adjust the control position for vertical alignment.
            string verticalAlignment = controlElement.AttributeAsString("VerticalAlignment", "Top");
            // Same rule vertically: Center offsets from the middle, Bottom measures up from the
            // bottom edge, and other values act as Top.
            switch (verticalAlignment)
            {
                case "Top":
                    break;
                case "Center":
                    uiControlLocation.Y += documentSize.Height / 2;
                    break;
                case "Bottom":
                    uiControlLocation.Y = documentSize.Height - uiControlLocation.Y;
                    break;
            }

            // Set a default control reference point (the normal "origin" of a rectangle).
            Point objectReferencePoint = new Point(0, 0);

            // Adjust the control reference point for horizontal alignment.
            string referencePoint = controlElement.AttributeAsString("ReferencePoint", "TopLeft");
            // The reference point is the spot inside the control that lands on the aligned
            // location. E.g. width 120 with TopCenter gives X offset 60.
            switch (referencePoint)
            {
                case "TopLeft":
                case "CenterLeft":
                case "BottomLeft":
                    break;
                case "TopCenter":
                case "Center":
                case "BottomCenter":
                    objectReferencePoint.X = controlSize.Width / 2;
                    break;
                case "TopRight":
                case "CenterRight":
                case "BottomRight":
                    objectReferencePoint.X = controlSize.Width;
                    break;
            }

            // Adjust the control reference point for vertical alignment.
            switch (referencePoint)
            {
                case "TopLeft":
                case "TopCenter":
                case "TopRight":
                    break;
                case "CenterLeft":
                case "Center":
                case "CenterRight":
                    objectReferencePoint.Y = controlSize.Height / 2;
                    break;
                case "BottomLeft":
                case "BottomCenter":
                case "BottomRight":
                    objectReferencePoint.Y = controlSize.Height;
                    break;
            }

            // If the control is rotatable and it has a rotation angle...
            IRotatableDataEntryControl rotControl = control as IRotatableDataEntryControl;
            // Rotation is handled only for a non-zero angle. The constant is pi/180, converting
            // degrees to radians.
            if (rotControl != null && rotControl.RotationAngle != 0)
            {
                // Compute the coordinates of each corner of the physical and unrotated control.
                Rectangle unrotatedRect = new Rectangle(0, 0, controlSize.Width, controlSize.Height);

                // Convert degrees to radians.
                double rotationAngle = rotControl.RotationAngle * 0.017453292519943295;

                // Flip the rotation angle to align with fonts and barcodes.
                rotationAngle *= -1;

                // Compute rotated corner positions using a rotation transformation.
                Point[] rotatedCoordinates = new Point[4];
                // Corners are rotated about the reference point, so that point stays fixed and the
                // box grows around it.
                rotatedCoordinates[0] = RotateCoordinates(unrotatedRect.Left, unrotatedRect.Top, rotationAngle, objectReferencePoint);
                rotatedCoordinates[1] = RotateCoordinates(unrotatedRect.Right, unrotatedRect.Top, rotationAngle, objectReferencePoint);
                rotatedCoordinates[2] = RotateCoordinates(unrotatedRect.Right, unrotatedRect.Bottom, rotationAngle, objectReferencePoint);
                rotatedCoordinates[3] = RotateCoordinates(unrotatedRect.Left, unrotatedRect.Bottom, rotationAngle, objectReferencePoint);

                // Find extremities of rotated control.
                int minX = rotatedCoordinates[0].X;
                int minY = rotatedCoordinates[0].Y;
                int maxX = rotatedCoordinates[0].X;
                int maxY = rotatedCoordinates[0].Y;
                for (int i = 1; i < 4; i++)
                {
                    Point p = rotatedCoordinates[i];
                    if (p.X < minX) minX = p.X;
                    if (p.X > maxX) maxX = p.X;
                    if (p.Y < minY) minY = p.Y;
                    if (p.Y > maxY) maxY = p.Y;
                }

                // Now we have all the information necessary to position this correctly during printing.
                Rectangle rotatedRect = new Rectangle(minX, minY, maxX - minX, maxY - minY);
                // Converts to bounding-box coordinates. E.g. 100x20 at 90 degrees about (0,0)
                // gives a 20x100 box at (0,-100), UnrotatedRectangle (0,100,100,20) and reference
                // point (0,100).
                rotControl.UnrotatedRectangle = new Rectangle(-rotatedRect.Left, -rotatedRect.Top, controlSize.Width, controlSize.Height);
                objectReferencePoint.X -= rotatedRect.Left;
                objectReferencePoint.Y -= rotatedRect.Top;

                // Store info
                rotControl.ObjectReferencePoint = objectReferencePoint;

                // Set the control position and size.
                controlSize = rotatedRect.Size;
            }

            // Position the control.
            uiControlLocation.X -= objectReferencePoint.X;
            uiControlLocation.Y -= objectReferencePoint.Y;
            // Subtracting the reference offset places the reference point, not the top-left
            // corner, at the aligned location.
            control.Location = uiControlLocation;
            control.Size = controlSize;
            control.Visible = true;
        }

        /// <summary>
        /// Standard rotation about rotationCenter. With screen y pointing down, a positive angle
        /// turns clockwise. The int cast truncates toward zero, so 99.9999 becomes 99.
        /// </summary>
        public static Point RotateCoordinates(int x, int y, double radians, Point rotationCenter)
        {
            return new Point()
            {
                X = (int)(Math.Cos(radians) * (x - rotationCenter.X) - Math.Sin(radians) * (y - rotationCenter.Y) + rotationCenter.X),
                Y = (int)(Math.Sin(radians) * (x - rotationCenter.X) + Math.Cos(radians) * (y - rotationCenter.Y) + rotationCenter.Y)
            };
        }

        public void AdjustTabOrder(Control.ControlCollection controls, string tabOrderStyle)
        {
            // ManuallySpecified keeps whatever TabIndex values the controls already have.
            if (tabOrderStyle == "ManuallySpecified")
            {
                // Leave the tab order alone.
                return;
            }

            // Build a list of controls from a specified control collection.
            List<Control> list = new List<Control>();
            List<DataEntryLabel> labelList = new List<DataEntryLabel>();
            foreach (Control control in controls)
            {
                // Controls without TabStop keep their existing TabIndex.
                if (control.TabStop)
                {
                    // Linked labels are kept out of the sort so each can be inserted right before
                    // its control.
                    if (control is DataEntryLabel && ((DataEntryLabel)control).LinkedControl != null)
                        labelList.Add((DataEntryLabel)control);
                    else
                        list.Add(control);
                }
            }

            // Sort the list.
            switch (tabOrderStyle)
            {
                // An unrecognised style leaves the controls in collection order.
                case "LeftToRightTopToBottom":
                    list.Sort(TabOrderLeftToRightTopToBottom);
                    break;
                case "TopToBottomLeftToRight":
                    list.Sort(TabOrderTopToBottomLeftToRight);
                    break;
                case "RightToLeftTopToBottom":
                    list.Sort(TabOrderRightToLeftTopToBottom);
                    break;
                case "TopToBottomRightToLeft":
                    list.Sort(TabOrderTopToBottomRightToLeft);
                    break;
            }

            // Place labels right before their linked controls
            foreach (DataEntryLabel label in labelList)
            {
                // A label whose control is not in the list gets no new index. Several labels for
                // one control stay in labelList order before it.
                int index = list.IndexOf(label.LinkedControl);
                if (index >= 0)
                    list.Insert(index, label);
            }

            // Set the control tab indexes.
            int tabIndex = 1;
            foreach (Control control in list)
            {
                // Numbering starts at 1 and increases in list order.
                control.TabIndex = tabIndex++;
            }
        }

        /// <summary>
        /// Rows first: Y must match exactly to count as the same row, then X breaks the tie.
        /// List.Sort is unstable, so controls at identical locations may come in either order.
        /// </summary>
        private int TabOrderLeftToRightTopToBottom(Control a, Control b)
        {
            int cmp = a.Location.Y.CompareTo(b.Location.Y);
            if (cmp == 0)
                cmp = a.Location.X.CompareTo(b.Location.X);
            return cmp;
        }

        /// <summary>
        /// Columns first, by X, then Y within a column.
        /// </summary>
        private int TabOrderTopToBottomLeftToRight(Control a, Control b)
        {
            int cmp = a.Location.X.CompareTo(b.Location.X);
            if (cmp == 0)
                cmp = a.Location.Y.CompareTo(b.Location.Y);
            return cmp;
        }

        private int TabOrderRightToLeftTopToBottom(Control a, Control b)
        {
            int cmp = a.Location.Y.CompareTo(b.Location.Y);
            // Negated X puts the rightmost control first within a row.
            if (cmp == 0)
                cmp = -a.Location.X.CompareTo(b.Location.X);
            return cmp;
        }

        private int TabOrderTopToBottomRightToLeft(Control a, Control b)
        {
            // Negated X puts the rightmost column first, then Y within a column.
            int cmp = -a.Location.X.CompareTo(b.Location.X);
            if (cmp == 0)
                cmp = a.Location.Y.CompareTo(b.Location.Y);
            return cmp;
        }
    }
}
