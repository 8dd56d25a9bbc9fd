/*
 * Declares Excel sources as file-based OLE DB with DISTINCT, SupportsInBetween and TOP n row
 * limits, reusing OleDbBaseDatabase for everything else.
 */
namespace Seagull.Data.Core.DataAccess
{
   public class ExcelDatabase : OleDbBaseDatabase
   {
      #region Constructors and Destructor

      public ExcelDatabase(ConnectionType connectionType) : base(connectionType) { }

      #endregion

      #region Public properties

      public override bool IsDistinctKeywordSupported => true;

      public override LimitStyle RowLimitStyle => LimitStyle.TopN;

      public override bool IsFileBased => true;

      public override bool SupportsInBetween => true;

      #endregion
   }
}
