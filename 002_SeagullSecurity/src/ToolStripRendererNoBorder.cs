/*
 * Renders tool strips without a border by overriding the border step with an empty method.
 */
namespace Seagull.Security
{
    using System.Windows.Forms;

    public class ToolStripRendererNoBorder : ToolStripRenderer
    {
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // Do nothing
        }
    }
}
