namespace Seagull.Data.Core
{
    /// <summary>
    /// Row-limit syntax per dialect. NoSupport (0) is the default value.
    /// </summary>
    public enum LimitStyle
    {
        NoSupport = 0,
        TopN, // SQL Server
        WhereRowNum, // Oracle
        FetchFirstN, // DB2, Oracle
        FirstN, // Azure Hive
        LimitN // MySQL
    }
}
