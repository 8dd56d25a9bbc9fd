/*
 * Draws a group box whose etched border and caption are painted by hand, so that a transparent
 * back colour and an optional FillColor work under the caption. GetGroupBounds gives the frame
 * rectangle, and GetTextBounds places the caption inside it. OnPaintBackground fills only the
 * frame area. OnPaint then clips the caption out of the border and draws the text into that gap.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;

namespace Seagull.Forms.Controls
{
    public class DataEntryGroupBox : System.Windows.Forms.GroupBox, ITransparentControl 
    {
        /// <summary>
        /// Auto resolves at paint time to Right under right-to-left layout and to Left otherwise.
        /// </summary>
        private DataEntryControlAlignment _alignment; 

        /// <summary>
        /// Transparent means no fill is painted at all, either behind the frame or behind the
        /// caption.
        /// </summary>
        private Color _fillColor = Color.Transparent; 

        public DataEntryGroupBox()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.Transparent;
        }


        public DataEntryControlAlignment Alignment
        {
            get { return _alignment; }
            set { _alignment = value; }
        }

        

        public Color FillColor
        {
            get { return _fillColor; }
            set { _fillColor = value; }
        }


        /// <summary>
        /// With a caption, the frame starts half a text height down so the border line runs through
        /// the middle of the caption. For example, a text height of 15 gives a top offset of 7.
        /// </summary>
        Rectangle GetGroupBounds(Graphics g)
        {
            if (string.IsNullOrEmpty(this.Text))
              return this.ClientRectangle;

            var textSize = g.MeasureString(this.Text, this.Font);
            int offset = (int)(textSize.Height / 2);
            return new Rectangle(0, offset, this.Width, this.Height - offset);
        }

        /// <summary>
        /// The caption sits 8 pixels in from each side, so it may be at most Width - 16 wide. For
        /// example, with Width 200 and text measuring 50, the maximum is 184 and the width is 51.
        /// Centering moves the caption by (184 - 51) / 2 = 66, to x = 74.
        /// </summary>
        Rectangle GetTextBounds(Graphics g)
        {
            int maxTextWidth = this.Width - 16;

            var textSize = g.MeasureString(this.Text, this.Font);
            int textWidth = Math.Min((int)textSize.Width + 1, maxTextWidth);
            int textHeight = (int)textSize.Height + 1;

            var alignment = this.Alignment;
            if (alignment == DataEntryControlAlignment.Auto)
            {
                alignment = (this.RightToLeft == RightToLeft.Yes) ? DataEntryControlAlignment.Right : DataEntryControlAlignment.Left;
            }

            var textBounds = new Rectangle(8, 0, textWidth, textHeight);
            if (alignment == DataEntryControlAlignment.Center)
                textBounds.Offset((maxTextWidth - textWidth) / 2, 0);
            else if (alignment == DataEntryControlAlignment.Right)
                textBounds.Offset(maxTextWidth - textWidth, 0);

            return textBounds;
        }


        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            // Only the frame area is filled here, so the strip above the border stays transparent.
            // The caption area is filled later in OnPaint.
            if (this.FillColor != Color.Transparent)
            {
                e.Graphics.FillRectangle(new SolidBrush(this.FillColor), GetGroupBounds(e.Graphics));
            }
        }



        protected override void OnPaint(PaintEventArgs e)
        {
            if (string.IsNullOrEmpty(this.Text))
            {
                // GroupBox Hack is not needed if .Text is empty

                ControlPaint.DrawBorder3D(e.Graphics, GetGroupBounds(e.Graphics), Border3DStyle.Etched);
                return;
            }

            // The GroupBox Hack - To paint a transparent text background for GroupBox.

            var textBounds = GetTextBounds(e.Graphics);
            // Widened by one pixel on each side, so the border stops just short of the caption
            // text.
            var excludeBounds = Rectangle.Inflate(textBounds, 1, 0);

            // Compute the old and new clip region.
            var oldClip = e.Graphics.Clip;
            var newClip = (Region)oldClip.Clone();
            newClip.Exclude(excludeBounds);

            // Draw the border with the new clip region.
            e.Graphics.Clip = newClip;
            ControlPaint.DrawBorder3D(e.Graphics, GetGroupBounds(e.Graphics), Border3DStyle.Etched);

            // Now restore the old clip region and fill the excluded area.
            e.Graphics.Clip = oldClip;
            // The clip is restored first so this fill can cover the excluded caption area,
            // including its part above the frame.
            if (this.FillColor != Color.Transparent)
            {
                e.Graphics.FillRectangle(new SolidBrush(this.FillColor), excludeBounds);
            }

            StringFormat format = new StringFormat();
            if (this.RightToLeft == RightToLeft.Yes)
                format.FormatFlags = StringFormatFlags.DirectionRightToLeft;
            e.Graphics.DrawString(this.Text, this.Font, new SolidBrush(this.ForeColor), textBounds, format);
        }
    }
}
