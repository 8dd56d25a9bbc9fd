using System.Data;

namespace Seagull.Framework.Extensions
{
    public static partial class DataTableExtensions
    {
        /// <summary>True when the table holds at least one row.</summary>
        public static bool HasData(this DataTable dataTable)
        {
            return dataTable.Rows.Count > 0;
        }

        /// <summary>True when there is no table or it holds no row.</summary>
        public static bool IsNullOrEmpty(this DataTable dataTable)
        {
            return dataTable == null || dataTable.Rows.Count == 0;
        }
    }
}
