using System.Data;

namespace Seagull.Framework.Extensions
{
    public static partial class DataSetExtensions
    {
        /// <summary>True when there is no data set or it holds no table.</summary>
        public static bool IsNullOrEmpty(this DataSet dataSet)
        {
            return dataSet == null || dataSet.Tables.Count == 0;
        }
    }
}
