/*
 * Paints a horizontal etched line through the vertical middle of the control and breaks it around
 * the text when there is any. Resizing and text changes trigger a repaint. Auto alignment resolves
 * to right for right-to-left layouts and to left otherwise.
 */
namespace Seagull.Forms.Controls
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// An etched line across a data entry form, with its text set in the line at its alignment.
    /// </summary>
    public class DividerLineControl : Control, ITransparentControl
    {
        public DividerLineControl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            TabStop = false;
        }

        public DataEntryControlAlignment Alignment { get; set; }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Size textSize = string.IsNullOrEmpty(Text) ? Size.Empty : TextRenderer.MeasureText(Text, Font);
            int y = Height / 2;
            DataEntryControlAlignment alignment = Alignment;
            if (alignment == DataEntryControlAlignment.Auto)
                alignment = RightToLeft == RightToLeft.Yes ? DataEntryControlAlignment.Right : DataEntryControlAlignment.Left;
            // Left alignment starts the text at 0, Right ends it at the right edge, and Center
            // splits the spare width; e.g. a 200-pixel control with 60-pixel text places it at x =
            // 70.
            int x = alignment == DataEntryControlAlignment.Center ? (Width - textSize.Width) / 2
                : alignment == DataEntryControlAlignment.Right ? Width - textSize.Width : 0;
            if (textSize.Width > 0)
            {
                TextRenderer.DrawText(e.Graphics, Text, Font, new Point(x, y - textSize.Height / 2), ForeColor);
                // Each line piece is 2 pixels high, centred on the middle, and keeps a 2-pixel gap
                // from the text; with text at x = 70 and 60 pixels wide on a 200-pixel control,
                // the pieces cover 0 to 68 and 132 to 200.
                ControlPaint.DrawBorder3D(e.Graphics, new Rectangle(0, y - 1, x - 2, 2), Border3DStyle.Etched, Border3DSide.Top);
                ControlPaint.DrawBorder3D(e.Graphics, new Rectangle(x + textSize.Width + 2, y - 1, Width - x - textSize.Width - 2, 2), Border3DStyle.Etched, Border3DSide.Top);
            }
            else
            {
                ControlPaint.DrawBorder3D(e.Graphics, new Rectangle(0, y - 1, Width, 2), Border3DStyle.Etched, Border3DSide.Top);
            }
        }
    }
}
