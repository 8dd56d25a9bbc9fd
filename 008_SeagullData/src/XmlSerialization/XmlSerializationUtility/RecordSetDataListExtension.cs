namespace Seagull.Data.XmlSerialization.XmlSerializationUtility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides extension methods to the RecordSetDataList class.
    /// </summary>
    public static class RecordSetDataListExtension
    {
        #region Public Methods

        /// <summary>
        /// Flats the list.
        /// </summary>
        /// <param name="originalList">The original list.</param>
        /// <returns></returns>
        public static List<RecordSetData> FlatList(this List<RecordSetData> originalList)
        {
            if (originalList == null)
            {
                // Null in, null out.
                return null;
            }

            List<RecordSetData> flatList = new List<RecordSetData>();

            // Keeps only leaf record sets, in depth-first order. For example, [A, M{B, C}, D]
            // gives [A, B, C, D], and M itself is left out.
            BuildFlatListRecursive(originalList, flatList);

            return flatList;
        }

        /// <summary>
        /// Finds the recordset.
        /// </summary>
        /// <param name="list">The list of recordsets.</param>
        /// <param name="predicate">The predicate.</param>
        /// <returns>The recordset or null.</returns>
        public static RecordSetData FindRecordSet(this List<RecordSetData> list, Func<RecordSetData, bool> predicate)
        {
            // The flat list holds no multi record sets, so the predicate never returns one. The
            // list must not be null, because FirstOrDefault throws on a null source.
            List<RecordSetData> flatList = list.FlatList();
            RecordSetData foundRecordSet = flatList.FirstOrDefault(predicate);
            return foundRecordSet;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the flat list recursive.
        /// </summary>
        /// <param name="originalList">The original list.</param>
        /// <param name="flatList">The flat list.</param>
        private static void BuildFlatListRecursive(List<RecordSetData> originalList, List<RecordSetData> flatList)
        {
            foreach (RecordSetData recordSetData in originalList)
            {
                MultiRecordSetData multiRecordSetData = recordSetData as MultiRecordSetData;
                if (multiRecordSetData == null)
                {
                    // Not a MultiRecordSetData.
                    flatList.Add(recordSetData);
                }
                else
                {
                    // A multi record set with a null child list adds nothing.
                    if (multiRecordSetData.RecordSets != null)
                    {
                        BuildFlatListRecursive(multiRecordSetData.RecordSets, flatList);
                    }
                }
            }
        }

        #endregion
    }
}
