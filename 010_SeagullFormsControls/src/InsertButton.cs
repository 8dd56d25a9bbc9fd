using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

namespace Seagull.Forms.Controls
{
    /// <summary>
    /// Represents a selectable button control that can have a context menu.
    /// </summary>
    public class InsertButton : CheckBox
    {
        /// <summary>
        /// Occurs when a menu item is clicked.
        /// </summary>
        public event InsertEventHandler Insert;

        private ContextMenuStrip _menu;

        public InsertButton()
        {
            this.Text = "";
            // A narrow toggle-style button. Its Checked state shows as pressed while the menu is
            // open.
            this.Size = new Size(18, 23);
            this.Appearance = Appearance.Button;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the menu is open.
        /// </summary>
        protected bool IsMenuOpen { get; set; }

        /// <summary>
        /// Gets or sets the menu associated with the control.
        /// </summary>
        public ContextMenuStrip Menu
        {
            get { return _menu; }
            set
            {
                if (_menu != value)
                {
                    // Handlers and the renderer are attached only outside design mode. Detaching
                    // from the old menu mirrors the attach step.
                    if (_menu != null && !this.DesignMode)
                    {
                        _menu.Opening -= Menu_Opening;
                        _menu.ItemClicked -= Menu_ItemClicked;
                        _menu.Closing -= Menu_Closing;
                        _menu.Renderer = null;
                    }

                    _menu = value;

                    if (_menu != null && !this.DesignMode)
                    {
                        _menu.Opening += Menu_Opening;
                        _menu.ItemClicked += Menu_ItemClicked;
                        _menu.Closing += Menu_Closing;
                        _menu.Renderer = new InsertButtonMenuRenderer();
                    }
                }
            }
        }

        /// <summary>
        /// Raises the click event.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        protected override void OnClick(EventArgs e)
        {
            // Let the base method do its thing first.
            base.OnClick(e);

            if (this.Menu != null)
            {
                // A second click while the menu is open closes it instead of reopening it.
                // Menu_Closing then resets the flag and Checked.
                if (IsMenuOpen)
                {
                    this.Menu.Close();
                    return;
                }

                this.IsMenuOpen = true;
                // The menu opens at the button's right edge, aligned with its top.
                this.Menu.Show(this, new Point(this.Width, 0));
            }
        }

        /// <summary>
        /// Raises the Paint event.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // A right-pointing triangle 4 px wide and 8 px tall, centred. For an 18x23 client area
            // the points are (7,15), (7,7) and (11,11).
            var arrowX = this.ClientRectangle.Width / 2 - 2;
            var arrowY = this.ClientRectangle.Height / 2 - 4;

            var arrowBrush = this.Enabled ? SystemBrushes.ControlText : SystemBrushes.ButtonShadow;
            var arrow = new[] {
                new Point(arrowX, arrowY + 8),
                new Point(arrowX, arrowY),
                new Point(arrowX + 4, arrowY + 4)
            };

            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            e.Graphics.FillPolygon(arrowBrush, arrow);
        }

        /// <summary>
        /// An item's string Tag is the text the renderer draws in the image margin. The margin is
        /// widened to the longest such text plus 4 px.
        /// </summary>
        private void Menu_Opening(object sender, CancelEventArgs e)
        {
            // Resize the image width to fit longest menu item text.
            var imageWidth = _menu.ImageScalingSize.Width;

            foreach (ToolStripItem item in _menu.Items)
            {
                var text = item.Tag as string;
                if (text != null)
                {
                    var textSize = TextRenderer.MeasureText(text, item.Font);
                    imageWidth = Math.Max(imageWidth, textSize.Width + 4);
                }
            }

            if (imageWidth > _menu.ImageScalingSize.Width)
            {
                _menu.ImageScalingSize = new Size(imageWidth, 1);
                // Items[0] exists here because the width only grows when some item has a string
                // Tag. The blank unscaled bitmap is what makes the margin actually widen.
                _menu.Items[0].ImageScaling = ToolStripItemImageScaling.None;
                _menu.Items[0].Image = new Bitmap(imageWidth, 1);
            }
        }

        private void Menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Only items whose Tag is a string raise Insert. The item Name is passed along as
            // ItemName.
            if (e.ClickedItem.Tag is string && Insert != null)
            {
                Insert(this, new InsertEventArgs(e.ClickedItem.Name, e.ClickedItem.Tag as string));
            }
        }

        private void Menu_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            // This runs on every close, including a click elsewhere.
            this.IsMenuOpen = false;

            // Completing a selection from the menu should not leave the InsertButton pressed.
            this.Checked = false;
        }
    }

    /// <summary>
    /// Represents a method that handles the Insert event.
    /// </summary>
    public delegate void InsertEventHandler(object sender, InsertEventArgs e);

    /// <summary>
    /// Provides data for the Insert event.
    /// </summary>
    public class InsertEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the text associated with the item that was clicked.
        /// </summary>
        public string InsertText { get; set; }

        /// <summary>
        /// Gets or sets the name associated with the item that was clicked.
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InsertEventArgs"/> class, using the specified item name and insert text.
        /// </summary>
        /// <param name="itemName">The name of the item that was clicked.</param>
        /// <param name="insertText">The insert text.</param>
        public InsertEventArgs(string itemName, string insertText)
        {
            ItemName = itemName;
            InsertText = insertText;
        }
    }
}
