namespace Seagull.Data.Databases
{
    /// <summary>
    /// The connection string keys read by name.
    /// </summary>
    public static class ConnectionStringParameterName
    {
        public const string InitialCatalog = "Initial Catalog";
    }
}
