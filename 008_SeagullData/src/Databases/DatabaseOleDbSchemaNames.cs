namespace Seagull.Data.Databases
{
    /// <summary>
    /// The names of the OLE DB / ODBC schema collections read for the table list.
    /// </summary>
    public static class DatabaseOleDbSchemaNames
    {
        public const string Tables = "Tables";
        public const string Views = "Views";
    }
}
