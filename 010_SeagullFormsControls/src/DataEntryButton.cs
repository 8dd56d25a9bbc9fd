namespace Seagull.Forms.Controls
{
    using System.Windows.Forms;

    /// <summary>
    /// A button of a data entry form; its type says what the form does when it is pressed.
    /// </summary>
    public class DataEntryButton : Button
    {
        public DataEntryButton()
        {
            ButtonType = DataEntryButtonType.Custom;
        }

        public DataEntryButtonType ButtonType { get; set; }
    }
}
