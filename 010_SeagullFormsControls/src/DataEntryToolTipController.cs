namespace Seagull.Forms.Controls
{
    /// <summary>
    /// The tool-tip controller that shows the help text of the data entry controls.
    /// </summary>
    public class DataEntryToolTipController : DevExpress.Utils.ToolTipController
    {
    }
}
