/*
 * Returns Joins when it has entries, else wraps the single Join in a one-item list, else null,
 * which includes an empty Joins with a null Join.
 */
using System.Collections.Generic;
using System.Linq;

namespace Seagull.Data.XmlSerialization.XmlSerializationUtility
{
	public static class MultiRecordSetDataExtensions
	{

		//Return List of JoinData. Using for backwards compatibility
		public static List<JoinData> GetJoinDatas(this MultiRecordSetData multiRecordSetData)
		{
			if (multiRecordSetData.Joins != null && multiRecordSetData.Joins.Any())
			{
				return multiRecordSetData.Joins;
			}
			else if (multiRecordSetData.Join != null)
			{
				return new List<JoinData> {multiRecordSetData.Join};
			}

			return null;
		}
	}
}
