namespace Seagull.Data.Core.DataAccess
{
    /// <summary>
    /// database class for Informix.
    /// </summary>
    public class InformixDatabase : IBMDatabase
    {
        #region Constructor
        /// <summary>
        /// Constructor for InformixDatabase
        /// </summary>
        /// <param name="connectionType"></param>
        public InformixDatabase(ConnectionType connectionType) : base(connectionType) { }
        #endregion

        /// <summary>
        /// Informix supports row limits via LIMIT N.
        /// </summary>
        public override LimitStyle RowLimitStyle
        {
            // Row limits are written as LIMIT N. All other behaviour, including delimiter lookup,
            // comes from IBMDatabase.
            get { return LimitStyle.LimitN; }
        }
    }
}
