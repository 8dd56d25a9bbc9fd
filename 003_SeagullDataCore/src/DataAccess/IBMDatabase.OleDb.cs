/*
 * OLE DB base for IBM sources that adds only a constructor; DB2Database builds on it.
 */
namespace Seagull.Data.Core.DataAccess
{
   public class IBMDatabase : OleDbBaseDatabase
   {
      #region Constructors and Destructor

      public IBMDatabase(ConnectionType connectionType) : base(connectionType) { }

      #endregion
   }
}
