/*
 * Draws a form's caption bar, left, right and bottom frame and close button into a supplied
 * Graphics. Paint takes the themed path when EnableVisualStyles is set and the application renders
 * with visual styles, and otherwise a classic path built from system metrics, a raised 3D border
 * and a gradient fill. Both paths first compute every rectangle, then mirror the close button and
 * caption text when RightToLeft is set, then paint. When GhostedButtons is set they also lay a
 * half-transparent copy of the caption background over the caption, and they draw the text last.
 * The properties are read on each Paint call, so set them before calling it.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Seagull.Forms
{
	/// <summary>
	/// Renders a main form border and caption bar and is capable of COLOR THEME SUPPORT!
	/// </summary>
	public class FormPainter
	{
		/// <summary>
		/// Enable visual styles
		/// </summary>
		public bool EnableVisualStyles { get; set; }
		/// <summary>
		/// Get/set the form active status
		/// </summary>
		public bool Active { get; set; }
		/// <summary>
		/// Get/set the caption
		/// </summary>
		public string Caption { get; set; }
		/// <summary>
		/// Gets/sets RightToLeft property
		/// </summary>
		public bool RightToLeft { get; set; }
		/// <summary>
		/// Enable ghosted buttons
		/// </summary>
		public bool GhostedButtons { get; set; }
		/// <summary>
		/// Initialize a new instance of FormPainter
		/// </summary>
		public FormPainter()
		{
			// Visual styles are on by default, and Active starts false, so a new painter uses
			// inactive colors until Active is set.
			EnableVisualStyles = true;
			Active = false;
		}
		/// <summary>
		/// Paint the form dimension
		/// </summary>
		/// <param name="g">Graphics object to paint into</param>
		/// <param name="rect">Rectangle describing the form bounds</param>
		public void Paint(Graphics g, Rectangle rect)
		{
			// Both the property and Application.RenderWithVisualStyles must be true; otherwise the
			// classic branch runs.
			if (EnableVisualStyles && (Application.RenderWithVisualStyles))
			{
				VisualStyleRenderer captionRenderer = new VisualStyleRenderer(
					(Active ? VisualStyleElement.Window.Caption.Active : VisualStyleElement.Window.Caption.Inactive));
				VisualStyleRenderer bottomFrameRenderer = new VisualStyleRenderer(
					(Active ? VisualStyleElement.Window.FrameBottom.Active : VisualStyleElement.Window.FrameBottom.Inactive));
				VisualStyleRenderer leftFrameRenderer = new VisualStyleRenderer(
					(Active ? VisualStyleElement.Window.FrameLeft.Active : VisualStyleElement.Window.FrameLeft.Inactive));
				VisualStyleRenderer rightFrameRenderer = new VisualStyleRenderer(
					(Active ? VisualStyleElement.Window.FrameRight.Active : VisualStyleElement.Window.FrameRight.Inactive));
				VisualStyleRenderer closeButtonRenderer = new VisualStyleRenderer(
					VisualStyleElement.Window.CloseButton.Normal);

				Size captionSize = captionRenderer.GetPartSize(g, ThemeSizeType.True);
				Point buttonOffset = closeButtonRenderer.GetPoint(PointProperty.Offset);
				Size frameSize = leftFrameRenderer.GetPartSize(g, ThemeSizeType.True);
				Size borderSize = rightFrameRenderer.GetPartSize(g, ThemeSizeType.True);
				// The left frame's width is used as the thickness of all three frame strips.
				int border = frameSize.Width;
				Size buttonSize = closeButtonRenderer.GetPartSize(g, ThemeSizeType.True);
				// The button keeps the theme's height but takes the width of the system caption
				// button.
				buttonSize.Width = SystemInformation.CaptionButtonSize.Width;

				Rectangle captionRect = new Rectangle(rect.Left, rect.Top, rect.Width, captionSize.Height);
				Rectangle bottomFrameRect = new Rectangle(
					rect.Left, 
					rect.Top + rect.Height - border,
					rect.Width,
					border);
				// The side frames start below the caption and stop above the bottom frame: with a
				// height of 300, a caption of 30 and a border of 8, each is 262 high.
				Rectangle leftFrameRect = new Rectangle(rect.Left, captionRect.Bottom, border, rect.Height - captionSize.Height - border);
				Rectangle rightFrameRect = new Rectangle(rect.Left + rect.Width - border, captionRect.Bottom, border, rect.Height - captionSize.Height - border);
				// The button is right-aligned inside the right frame and centered vertically in
				// the caption: with a caption of 30 and a button of 21 high, the integer division
				// gives a top offset of 4.
				Rectangle closeButtonRect = new Rectangle(
					rect.Left + rect.Width - border - buttonSize.Width,
					rect.Top + (captionRect.Height - buttonSize.Height)/2,
					buttonSize.Width, buttonSize.Height);

				// Determine some positions
				SizeF textSize = g.MeasureString(Caption, SystemFonts.CaptionFont);
				PointF textPt = new PointF(
					rect.Left + border,
					rect.Top + (captionSize.Height - textSize.Height)/2);
				// In right-to-left mode the button moves to the left edge and the text point moves
				// toward the right side, where CaptionStringFormat lays the text out right to
				// left.
				if (RightToLeft)
				{
					// Mirror for RightToLeft
					closeButtonRect.Location = new Point(rect.Left + border, closeButtonRect.Top);
					textPt.X = rect.Left + captionRect.Right - border;
				}

				// Paint
				captionRenderer.DrawBackground(g, captionRect);
				leftFrameRenderer.DrawBackground(g, leftFrameRect);
				rightFrameRenderer.DrawBackground(g, rightFrameRect);
				bottomFrameRenderer.DrawBackground(g, bottomFrameRect);
				closeButtonRenderer.DrawBackground(g, closeButtonRect);

				// The caption background is rendered into an off-screen bitmap and blended at 50%
				// over the caption. That covers the close button drawn just before it, so the
				// button appears faded.
				if (GhostedButtons)
				{
					using (Image img = new Bitmap(captionRect.Width, captionRect.Height))
					{
						using (Graphics gImg = Graphics.FromImage(img))
						{
							captionRenderer.DrawBackground(gImg, new Rectangle(0, 0, captionRect.Width, captionRect.Height));
						}
						DrawImageWithAlpha(g, img, captionRect, 0.5F);
					}
				}

				// The text is drawn after the overlay so it stays at full strength.
				g.DrawString(Caption, CaptionFont, CaptionTextBrush, textPt, CaptionStringFormat);
			}
			else
			{
				Size borderSize = SystemInformation.Border3DSize;
				// The caption is inset by the 3D border plus one pixel on each side, and its
				// height is one less than the system caption height.
				Rectangle captionRect = new Rectangle(
					rect.Left + borderSize.Width + 1,
					rect.Top + borderSize.Height + 1,
					rect.Width - borderSize.Width * 2 - 2, 
					SystemInformation.CaptionHeight - 1);
				// The button size comes from the caption height: a caption 18 high gives a 16 by
				// 14 button.
				Size buttonSize = new Size(captionRect.Height - 2, captionRect.Height - 4);
				Rectangle closeButtonRect = new Rectangle(
					rect.Left + rect.Width - borderSize.Width - 3 - buttonSize.Width, 
					rect.Top + borderSize.Height + 3,
					buttonSize.Width, buttonSize.Height);
				
				// Determine some positions
				SizeF textSize = g.MeasureString(Caption, SystemFonts.CaptionFont);
				PointF textPt = new PointF(
					captionRect.Left,
					captionRect.Top + (captionRect.Height - textSize.Height)/2);
				if (RightToLeft)
				{
					// Mirror for RightToLeft
					closeButtonRect.Location = new Point(rect.Left + borderSize.Width + 3, closeButtonRect.Top);
					textPt.X = captionRect.Right;
				}

				// Paint
				ControlPaint.DrawBorder3D(g, rect, Border3DStyle.Raised);
				Color color1 = Active ? SystemColors.ActiveCaption : SystemColors.InactiveCaption;
				Color color2 = color1;
				// Without title bar gradients, color2 stays equal to color1, so
				// FillHorizontalGradient does a solid fill.
				if (SystemInformation.IsTitleBarGradientEnabled)
				{
					color2 = Active ? SystemColors.GradientActiveCaption : SystemColors.GradientInactiveCaption;
				}
				FillHorizontalGradient(g, captionRect, color1, color2);
				ControlPaint.DrawCaptionButton(g, closeButtonRect, CaptionButton.Close, ButtonState.Normal);

				if (GhostedButtons)
				{
					using (Image img = new Bitmap(captionRect.Width, captionRect.Height))
					{
						using (Graphics gImg = Graphics.FromImage(img))
						{
							FillHorizontalGradient(gImg,
								new Rectangle(0, 0, captionRect.Width, captionRect.Height),
								color1, color2);
						}
						DrawImageWithAlpha(g, img, captionRect, 0.5F);
					}
				}

				g.DrawString(Caption, CaptionFont, CaptionTextBrush, textPt, CaptionStringFormat);
			}
		}
		#region Private helper methods
		private Brush CaptionTextBrush
		{
			get
			{
				// A new brush is created on every get.
				return new SolidBrush(Active ? SystemColors.ActiveCaptionText : SystemColors.InactiveCaptionText);
			}
		}
		private Font CaptionFont
		{
			get
			{
				return SystemFonts.CaptionFont;
			}
		}
		/// <summary>
		/// A new StringFormat is created on each access; the right-to-left flag is added only when
		/// RightToLeft is set.
		/// </summary>
		private StringFormat CaptionStringFormat
		{
			get
			{
				// Set the layout object
				StringFormat format = new StringFormat();
				// Set the text direction
				if (RightToLeft)
				{
					format.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
				}
				return format;
			}
		}
		private void DrawImageWithAlpha(Graphics g, Image image, Rectangle destRect, float alpha)
		{
			ColorMatrix cm = new ColorMatrix();
			// A new ColorMatrix is the identity, and Matrix33 scales the alpha channel, so 0.5
			// halves the opacity of every pixel.
			cm.Matrix33 = alpha;
			ImageAttributes ia = new ImageAttributes();
			ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
			// The whole source image is drawn into destRect; the callers size the bitmap to match,
			// so it maps one to one.
			g.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, ia);
		}
		private void FillHorizontalGradient(Graphics g, Rectangle destRect, Color color1, Color color2)
		{
			// Equal colors get a solid fill. Otherwise a horizontal linear gradient runs from
			// color1 to color2, and its start flips to the right edge in right-to-left mode.
			if (color1 != color2)
			{
				Brush b;
				if (RightToLeft)
				{
					b = new LinearGradientBrush(
						new Point(destRect.Right, 0), 
						new Point(destRect.Left, 0), 
						color1, color2);
				}
				else
				{
					b = new LinearGradientBrush(
						new Point(destRect.Left, 0), 
						new Point(destRect.Right, 0), 
						color1, color2);
				}
				g.FillRectangle(b, destRect);
			}
			else
			{
				using (Brush b = new SolidBrush(color1))
				{
					g.FillRectangle(b, destRect);
				}
			}
		}
		#endregion
	}
}
