/*
 * Declares a file-based OLE DB source whose capability flags differ from OleDbBaseDatabase:
 * DISTINCT and SupportsInBetween are on, and row limits use TOP n. Everything else, including the
 * literal-delimiter lookup, comes from the base class.
 */
using Seagull.Framework.Logging;

namespace Seagull.Data.Core.DataAccess
{
   public class AccessDatabase : OleDbBaseDatabase
   {
      #region Constructors and Destructor

      public AccessDatabase(ConnectionType connectionType) : base(connectionType) { }

      #endregion

      #region Public properties

      public override bool IsDistinctKeywordSupported => true;

      public override LimitStyle RowLimitStyle => LimitStyle.TopN;

      public override bool IsFileBased => true;

      public override bool SupportsInBetween => true;

      #endregion

      #region Private Constants and Fields

      private static Log _log = new Log();

      #endregion
   }
}
