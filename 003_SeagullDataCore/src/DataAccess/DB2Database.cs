/*
 * Specializes IBMDatabase with FETCH FIRST n row limits and a post-parse step that changes how
 * parsed field names are read.
 */
using System.Collections.Generic;

namespace Seagull.Data.Core.DataAccess
{
   public class DB2Database : IBMDatabase
   {
      #region Constructors and Destructor

      public DB2Database(ConnectionType connectionType) : base(connectionType) { }

      #endregion

      #region Public properties

      public override LimitStyle RowLimitStyle => LimitStyle.FetchFirstN;

      #endregion

      #region Public methods

      /// <summary>
      /// Changes each FieldName in place: RecordSetName moves to SchemaName and RecordSetName is
      /// cleared. For example, RecordSetName "X" ends as SchemaName "X" with RecordSetName "".
      /// </summary>
      public override void PostParseFieldNames(List<FieldName> fieldNames)
      {
         foreach (FieldName curName in fieldNames) {
            curName.SchemaName = curName.RecordSetName;
            curName.RecordSetName = "";
         }
      }

      #endregion
   }
}
