/*
 * Data source kinds as combinable bit flags; Unknown is zero, and Premium is the union of
 * SqlServer, Informix, Oracle and DB2.
 */
using System;

namespace Seagull.Data.Core
{
    [Flags]
    public enum ConnectionType
    {
        Unknown = 0,
        SqlServer = 0x00_01,
        Access = 0x00_02,
        Excel = 0x00_04,
        Informix = 0x00_08,
        Oracle = 0x00_10,
        TextFile = 0x00_20,
        SAPIDocFile = 0x00_40,
        Azure = 0x00_80,
        MySQL = 0x01_00,
        Firebird = 0x02_00,
        OLEDB = 0x04_00,
        ODBC = 0x08_00,
        DB2 = 0x10_00,
        UDL = 0x20_00,
        PostgreSQL = 0x40_00,
        Premium = (SqlServer | Informix | Oracle | DB2),

        /// <summary>
        /// Sits well above PostgreSQL's bit, leaving the bits between them unused.
        /// </summary>
        DevExpress = 0x08_00_00
    }
}
