namespace Seagull.Forms.Controls
{
    /// <summary>
    /// An item of a data entry list: the value it stands for and the caption shown.
    /// </summary>
    public class DataEntryListItem
    {
        public DataEntryListItem(string value, string caption)
        {
            Value = value;
            Caption = caption;
        }

        public string Value { get; private set; }

        public string Caption { get; private set; }

        public override string ToString()
        {
            return Caption;
        }
    }
}
