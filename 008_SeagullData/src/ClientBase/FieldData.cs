namespace Seagull.Data.ClientBase
{
    /// <summary>
    /// A field of a file based data source as the last known schema names it: its name and its short type name.
    /// </summary>
    public class FieldData
    {
        public string Name { get; set; }

        public string ShortTypeName { get; set; }
    }
}
