namespace Seagull.Forms.Controls
{
    using System;
    using System.Drawing;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;

    /// <summary>
    /// Static utilities used by our user controls to enhance the tab-key and tool-tip-help user interfaces.
    /// </summary>
    public class DataEntryControlUtility
    {
        /// <summary>
        /// Filled by the first GetDisplayDPI call and never refreshed afterwards, so the value
        /// stays the same for the life of the process.
        /// </summary>
        private static int? _displayDPI = null;
        /// <summary>
        /// The receiving window procedure must test for this exact message number. wParam carries
        /// the dialog control identifier and lParam is always 0.
        /// </summary>
        private const int BTM_CONTROL_VALUE_CHANGED = 0x812E;

        /// <summary>
        /// Used to display the width of drop-down arrow buttons on selection controls.
        /// </summary>
        public const int ArrowButtonWidth = 18;

        /// <summary>
        /// Sends a managed Windows Message the specified window and calls to the window procudure for the window and does
        /// not return until the window procedure has processed the message
        /// </summary>
        /// <param name="hWnd">A handle to the window whose window procedure will receive the message. If this parameter is HWND_BROADCAST, the message is sent to all top-level windows in the system, including disabled or invisible unowned windows, overlapped windows, and pop-up windows; but the message is not sent to child windows.</param>
        /// <param name="msg">The message to be sent.</param>
        /// <param name="wParam">Additional message-specific information.</param>
        /// <param name="lParam">Additional message-specific information.</param>
        /// <returns>The return value specifies the result of the message processing; it depends on the message sent.</returns>
        /// <remarks>
        /// This method sends the Message directly to the window procedure and waits until it has been processed. If you do not want your application to be blocked until the window procedure which was sent the message is finished, use the PostMessage method instead.
        /// </remarks>
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// Sends a managed Windows Message to a thread's message queue and returns immediately. You can use this function to post a message to a thread's message queue when you do not need to know when the thread processes the message.
        /// </summary>
        /// <param name="hWnd">A handle to the window whose window procedure is to receive the message. The following values have special meanings: HWND_BROADCAST = 0xffff Sends the message to all top-level windows in the system, including disabled or invisible unowned windows, overlapped windows, and pop-up windows. But the message does not sent to child windows.</param>
        /// <param name="msg">The message to be posted.</param>
        /// <param name="wParam">Additional message-specific information.</param>
        /// <param name="lParam">Additional message-specific information.</param>
        /// <returns>Nonzero if the message was posted; otherwise zero.</returns>
        /// <remarks>
        /// The function returns without waiting for a thread to process the message and without having to yield control to other processes. This function places a message at the end of the message queue and then returns without waiting for the corresponding thread to process the message.
        ///
        /// The PostMessage method fails if the calling thread's message queue is full. An application must process its message queue when it is running in order to prevent the queue from becoming full.
        ///
        /// The system collapses successive pairs of mouse messages if they are not removed from the message queue. A pair of mouse messages is a mouse move message and a left-, right-, or middle-button up or down message, or it is a pair of identical button-up or button-down messages. The combined mouse move messages include only the key state flags and the most recent cursor position. The combined button-up messages include only the key state flags and the most recent cursor position. The combined button-down messages include the key state flags and the most recent cursor position, and it specifies if the message is a double-click message.
        /// </remarks>
        [DllImport("user32.dll")]
        private static extern int PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// The OnControlValueChanged method sends a BTM_CONTROL_VALUE_CHANGED manage windows message to the specified control
        /// </summary>
        /// <param name="hWnd">The window handle of the control to which the message will be sent</param>
        public static void OnControlValueChanged(IntPtr hWnd)
        {
            // Zero is sent as the dialog control identifier when the caller has none.
            OnControlValueChanged(hWnd, 0);
        }

        /// <summary>
        /// The OnControlValueChanged method sends a BTM_CONTROL_VALUE_CHANGED manage windows message to the specified control
        /// </summary>
        /// <param name="hWnd">The window handle of the control to which the message will be sent</param>
        /// <param name="dlgCtrlId">The dialog control identifier passed with the message</param>
        public static void OnControlValueChanged(IntPtr hWnd, int dlgCtrlId)
        {
            // A zero handle skips the call entirely, so calling this before a window handle exists
            // does nothing.
            if (hWnd != IntPtr.Zero)
            {
                // Blocks until the target window procedure has handled the message, so its handler
                // runs before this method returns. The result is discarded.
                SendMessage(hWnd, BTM_CONTROL_VALUE_CHANGED, dlgCtrlId, 0);
            }
        }

        /// <summary>
        /// The PostControlValueChanged method posts a BTM_CONTROL_VALUE_CHANGED manage windows message to the specified control
        /// </summary>
        /// <param name="hWnd">The window handle of the control to which the message will be sent</param>
        public static void PostControlValueChanged(IntPtr hWnd)
        {
            PostControlValueChanged(hWnd, 0);
        }

        /// <summary>
        /// The PostControlValueChanged method posts a BTM_CONTROL_VALUE_CHANGED manage windows message to the specified control
        /// </summary>
        /// <param name="hWnd">The window handle of the control to which the message will be sent</param>
        /// <param name="dlgCtrlId">The dialog control identifier passed with the message</param>
        public static void PostControlValueChanged(IntPtr hWnd, int dlgCtrlId)
        {
            if (hWnd != IntPtr.Zero)
            {
                // Returns at once, and the handler runs later from the message loop. The result is
                // discarded, so a post that fails is not reported.
                PostMessage(hWnd, BTM_CONTROL_VALUE_CHANGED, dlgCtrlId, 0);
            }
        }

        /// <summary>
        /// Gets the DPI of the attached display
        /// </summary>
        /// <returns>Returns the displayed DPI</returns>
        public static int GetDisplayDPI()
        {
            if (!_displayDPI.HasValue)
            {
                // A Graphics built from a zero window handle belongs to the desktop, so this is
                // the screen DPI rather than that of any particular control.
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    // Only the horizontal DPI is kept, and any fraction is truncated, e.g. 96.0
                    // becomes 96.
                    _displayDPI = (int)graphics.DpiX;
                }
            }

            return _displayDPI.Value;
        }

        /// <summary>
        /// Returns the minimum width of the input portion of dropdown style control
        /// </summary>
        /// <param name="control">The completely implemented control</param>
        /// <param name="includeArrowButtons">A value determining inclusion of the drop down buttons</param>
        /// <returns>Minimum width of the controls text box only</returns>
        /// <remarks>The width of the arrow drop down is fixed to 18 pixels</remarks>
        public static int GetInputControlMinimumWidth(Control control, bool includeArrowButtons)
        {
            var dropDownButtonWidth = includeArrowButtons ? ArrowButtonWidth : 0;
            // A single "0" sets the minimum. For example, if "0" measures 7 pixels and arrows are
            // included, the result is 7 + 2 + 2 + 18 = 29.
            return GetInputControlMinimumWidth(control, "0", dropDownButtonWidth /*width of drop down button*/);
        }

        /// <summary>
        /// Returns the minimum width of the input portion of dropdown style control
        /// </summary>
        /// <param name="control">The completely implemented control</param>
        /// <param name="text">The text to measure</param>
        /// <param name="extraWidth">The width of the buttons if visible, otherwise, Zero</param>
        /// <returns>Text width of the controls text box only</returns>
        public static int GetInputControlMinimumWidth(Control control, string text, int extraWidth)
        {
            // A null control gives 0 rather than throwing, so a caller that grows a width to this
            // minimum leaves it unchanged.
            if (control == null)
            {
                return 0;
            }

            // int.MaxValue as the layout width keeps the text from wrapping, so the width is that
            // of a single line.
            SizeF textSize = MeasureText(control, text, int.MaxValue);

            // 2 for read-only/disabled state control borders, and 2 for control insets
            // Note: This consumes the requests for space for the 2 control borders and two for the control insets
            int minimumTextSize = (int)textSize.Width + 2 + 2 + extraWidth;

            // The measured width is truncated before the fixed pixels are added, e.g. 7.6 pixels
            // of text with 18 extra gives 7 + 4 + 18 = 29.
            return minimumTextSize;
        }

        /// <summary>
        /// Measures the text provided and calculates the width and height of the measured region
        /// </summary>
        /// <param name="control">The control to make the measurement from</param>
        /// <param name="text">The text strnig to measure</param>
        /// <param name="maximumTextWidth">The width of the text needed to display the provided string</param>
        /// <returns>A pair of floats representing the width and height needed to display the provided string</returns>
        public static SizeF MeasureText(Control control, string text, int maximumTextWidth)
        {
            SizeF textSize;

            // A null control yields an empty size instead of an exception.
            if (control == null)
            {
                textSize = new SizeF(0f, 0f);
                return textSize;
            }

            using (var graphics = control.CreateGraphics())
            {
                var textFormat = new StringFormat();
                // With the prefix hidden, an '&' is not drawn, so "&Save" is measured without the
                // ampersand.
                textFormat.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Hide;

                // Pixels make the result directly addable to pixel widths such as
                // ArrowButtonWidth.
                graphics.PageUnit = GraphicsUnit.Pixel;

                // Gets the text's width and height
                textSize = graphics.MeasureString(text, control.Font, maximumTextWidth, textFormat);
            }

            return textSize;
        }

        /// <summary>
        /// Draws the siblings on background.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="graphics">The graphics.</param>
        public static void DrawSiblingsOnBackground(Control control, Graphics graphics)
        {
            // Higher child indexes are lower in the z-order, so the loop walks the siblings behind
            // this control from the back-most forward. Each sibling is painted over the previous
            // one.
            if (control.Parent != null)
            {
                int ctrlIndex = control.Parent.Controls.GetChildIndex(control);
                for (int i = control.Parent.Controls.Count - 1; i > ctrlIndex; i--)
                {
                    Control sibling = control.Parent.Controls[i];
                    if (sibling.Visible)
                    {
                        // Both rectangles are in parent coordinates, so only siblings that
                        // actually overlap the control are drawn.
                        if (sibling.Bounds.IntersectsWith(control.Bounds))
                        {
                            using (Bitmap bmp = new Bitmap(sibling.Width, sibling.Height, graphics))
                            {
                                sibling.DrawToBitmap(bmp, sibling.ClientRectangle);
                                // Moves the origin to the sibling's offset from the control. A
                                // sibling at (10,20) under a control at (30,25) is drawn at
                                // (-20,-5).
                                graphics.TranslateTransform(sibling.Left - control.Left, sibling.Top - control.Top);
                                graphics.DrawImageUnscaled(bmp, Point.Empty);
                                // Undoes the shift so the next sibling and the caller see the
                                // original transform.
                                graphics.TranslateTransform(control.Left - sibling.Left, control.Top - sibling.Top);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Paints the form background.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="e">The paint event arguments.</param>
        public static void PaintFormBackground(Control control, PaintEventArgs e)
        {
            Form form = control.FindForm();
            if (form != null)
            {
                // InvokePaintBackground is a non-public Control member reached by reflection. If
                // the lookup returns null, nothing is painted.
                MethodInfo mi = typeof(Control).GetMethod("InvokePaintBackground", BindingFlags.Instance | BindingFlags.NonPublic);
                if (mi != null)
                {
                    // Convert control location to form client coordinates
                    var formPoint = form.PointToClient(control.Parent.PointToScreen(control.Location));
                    // Moves the origin so the form paints its background as if the control's area
                    // were its own. A control at (50,40) in form client coordinates moves the
                    // origin to (-50,-40).
                    e.Graphics.TranslateTransform(-formPoint.X, -formPoint.Y);
                    // The clip rectangle is moved into form coordinates. In the same example, a
                    // clip of (0,0,100,20) becomes (50,40,100,20).
                    mi.Invoke(form, new object[] { form, new PaintEventArgs(e.Graphics, new Rectangle(e.ClipRectangle.X + formPoint.X, e.ClipRectangle.Y + formPoint.Y, e.ClipRectangle.Width, e.ClipRectangle.Height)) });
                    // Restores the transform for the rest of the control's own painting.
                    e.Graphics.TranslateTransform(formPoint.X, formPoint.Y);
                }
            }
        }

        /// <summary>
        /// Convert the text name of an alignmnt to its enumeration value.
        /// </summary>
        /// <param name="align">Enunmeration as a string - can be 'Left', 'Right', 'Center' or 'Auto' (or any other value for Auto)</param>
        /// <returns><see cref="T:DataEntryControlAlignment"/> enumeration</returns>
        public static DataEntryControlAlignment AlignmentFromText(string align)
        {
            // Matching is exact and case-sensitive. Null, "left" or any other value gives Auto.
            switch (align)
            {
                case "Auto":
                    return DataEntryControlAlignment.Auto;

                case "Left":
                    return DataEntryControlAlignment.Left;

                case "Right":
                    return DataEntryControlAlignment.Right;

                case "Center":
                    return DataEntryControlAlignment.Center;

                default:
                    return DataEntryControlAlignment.Auto;
            }
        }

        /// <summary>
        /// Converts the enumeration <see cref="T:DevExpress.Utils.HorzAlignment"/> to <see cref="T:DataEntryControlAlignment"/>
        /// </summary>
        /// <param name="align">The <see cref="T:DevExpress.Utils.HorzAlignment"/> enumeration to convert</param>
        /// <param name="rightToLeft">The right to left property of the control [Default is LeftToRight]</param>
        /// <returns>The converted enum conforming to <see cref="T:DataEntryControlAlignment"/></returns>
        public static DataEntryControlAlignment AlignmentFromDX(HorzAlignment align, RightToLeft rightToLeft)
        {
            switch (align)
            {
                case HorzAlignment.Default: //Auto-detect the alignment, based on the data type in the current row cell. Editors for numeric values, date-time values and checkboxes are right aligned.
                    return DataEntryControlAlignment.Auto;

                case HorzAlignment.Near: //Align content to the left in left-to-right layouts; otherwise, to the right.
                    // In right-to-left layouts Near is the right edge, so Near maps to Right and
                    // Far maps to Left.
                    return (rightToLeft != RightToLeft.Yes) ? DataEntryControlAlignment.Left : DataEntryControlAlignment.Right;

                case HorzAlignment.Far: //Align content to the right in left-to-right layouts; otherwise, to the left.
                    return (rightToLeft != RightToLeft.Yes) ? DataEntryControlAlignment.Right : DataEntryControlAlignment.Left;

                case HorzAlignment.Center: //Align content to the center.
                    return DataEntryControlAlignment.Center;

                default:
                    return DataEntryControlAlignment.Auto;
            }
        }

        /// <summary>
        /// Converts the enumeration <see cref="T:DataEntryControlAlignment"/> to <see cref="T:HorzAlignment"/>
        /// </summary>
        /// <param name="align"> The <see cref="T:DataEntryControlAlignment"/> to convert</param>
        /// <param name="rightToLeft">The right to left property of the control</param>
        /// <returns> The converted enum conforming to <see cref="T:HorzAlignment"/>. If <see cref="T:DataEntryControlAlignment"/>
        /// is defined as Auto - returns <see cref="T:HorzAlignment.Near"/></returns>
        public static HorzAlignment AlignmentToDX(DataEntryControlAlignment align, RightToLeft rightToLeft)
        {
            switch (align)
            {
                case DataEntryControlAlignment.Auto:
                    // Auto becomes Near, and AlignmentFromDX turns Near back into Left or Right,
                    // not Auto. A round trip therefore does not preserve Auto.
                    return HorzAlignment.Near;

                case DataEntryControlAlignment.Left:
                    return (rightToLeft != RightToLeft.Yes) ? HorzAlignment.Near : HorzAlignment.Far;

                case DataEntryControlAlignment.Right:
                    return (rightToLeft != RightToLeft.Yes) ? HorzAlignment.Far : HorzAlignment.Near;

                case DataEntryControlAlignment.Center:
                    return HorzAlignment.Center;

                default:
                    // Only values outside the defined enumeration reach this branch.
                    return HorzAlignment.Default;
            }
        }

        /// <summary>
        /// The FindControl method finds a contained control of the specified type - can also search contained controls.
        /// </summary>
        /// <param name="controls">A reference to container's child collection</param>
        /// <param name="type">The type of control to search</param>
        /// <param name="searchSubControls">A flag which inicates whether to search contained controls (and their childen) recursively or not</param>
        public static Control FindControl(Control.ControlCollection controls, Type type, bool searchSubControls)
        {
            // Depth-first search, and the first match wins. Types are compared exactly, so
            // instances of derived types do not match.
            foreach (Control control in controls)
            {
                if (control.GetType() == type)
                {
                    return control;
                }

                if (searchSubControls && control.Controls.Count > 0)
                {
                    var found = FindControl(control.Controls, type, searchSubControls);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same depth-first, first-match search, comparing Name with ordinal, case-sensitive
        /// equality.
        /// </summary>
        public static Control FindControl(Control.ControlCollection controls, string controlName, bool searchSubControls)
        {
            foreach (Control control in controls)
            {
                if (control.Name == controlName)
                {
                    return control;
                }

                if (searchSubControls && control.Controls.Count > 0)
                {
                    var found = FindControl(control.Controls, controlName, searchSubControls);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }
    }
}
