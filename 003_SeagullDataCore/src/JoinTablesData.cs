/*
 * Holds one join condition: left and right tables and fields, their comparison operator and the
 * join kind; a new instance has JoinOperator Equal and JoinMethod None.
 */
namespace Seagull.Data.Core
{
    public class JoinTablesData
    {
        #region Properties

        public TableName LeftTable { get; set; }
        public FieldName LeftField { get; set; }
        public TableName RightTable { get; set; }
        public FieldName RightField { get; set; }
        public DbOperator JoinOperator { get; set; }
        public JoinMethod JoinMethod { get; set; }

        #endregion Properties

        #region Constructors

        public JoinTablesData()
        {
        }

        #endregion Constructors
    }
}
