namespace Seagull.Data.Core
{
    /// <summary>
    /// Identifies a field of a record set: the database it comes from and its column there.
    /// </summary>
    public class FieldKey
    {
        public FieldKey(int databaseNumber, int columnNumber)
        {
            DatabaseNumber = databaseNumber;
            ColumnNumber = columnNumber;
        }

        public int DatabaseNumber { get; }

        public int ColumnNumber { get; }
    }
}
