/*
 * Renders InsertButton menu items by drawing each item's Tag text over the background and skipping
 * item images. This leaves the widened blank image column as space for the text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Seagull.Forms.Controls
{
    internal class InsertButtonMenuRenderer : ToolStripProfessionalRenderer
    {
        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            base.OnRenderMenuItemBackground(e);

            var text = e.Item.Tag as string;
            // TextRenderer reads a single "&" as a mnemonic prefix, so a lone ampersand is doubled
            // to display it.
            if (text == "&") // handle Ampersand character
            {
                text += '&';
            }

            if (!string.IsNullOrEmpty(text))
            {
                var flags = TextFormatFlags.VerticalCenter;
                var bounds = new Rectangle(8, 0, e.Item.Width - 8, e.Item.Height - 2);
                TextRenderer.DrawText(e.Graphics, text, e.Item.Font, bounds, e.Item.ForeColor, flags);
            }
        }

        /// <summary>
        /// Images are suppressed, including the blank spacer bitmap, so only the text drawn above
        /// is visible.
        /// </summary>
        protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
        {
            // Do nothing.
        }
    }
}
