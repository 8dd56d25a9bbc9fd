/*
 * Holds one parsed join condition between two record sets, as built and reordered by the join data
 * converter.
 */
namespace Seagull.Data
{
    using System.Data;

    using Seagull.Data.Core;

    internal class MultiDatabaseJoinRowInfo
    {
        #region Public Properties

        public DatabaseRecordSet LeftRecordSet { get; set; }

        public DatabaseRecordSet RightRecordSet { get; set; }

        public int LeftFieldNumber { get; set; }

        public int RightFieldNumber { get; set; }

        public DbOperator Operator { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// One-based position of the join in the configured list. It is kept for error messages
        /// after the list has been reordered.
        /// </summary>
        public int OriginalRowNumber;

        public DbType LeftDbType;

        public DbType RightDbType;
        #endregion
    }
}
