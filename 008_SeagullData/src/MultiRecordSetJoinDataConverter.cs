/*
 * Validates the join conditions of a multi record set setup and turns them into a list of join
 * rows, each holding the left and right record set, field number, column type and comparison
 * operator. ConvertJoinData builds the rows from the join data, runs a fixed chain of checks, and
 * stops at the first one that fails. A failing step sets errorCode and usually replaces
 * additionalErrorText with the values the message needs. The caller's list is shared by every
 * step: it is filled first, then reordered, and some rows have their sides swapped before the last
 * check reads that order.
 */
namespace Seagull.Data
{
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Seagull.Data.Core;
    using Seagull.Data.XmlSerialization;
    using Seagull.Data.XmlSerialization.XmlSerializationUtility;
    using Seagull.Framework.Logging;

    internal static class MultiRecordSetJoinDataConverter
    {
        #region Static Fields

        /// <summary>
        /// Shared logger; its asserts flag a missing MultiRecordSetData and a sort that finds no
        /// connected row.
        /// </summary>
        private static readonly Log _log = new Log();

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// On success multiDatabaseJoinRowInfoList holds one row per join, ordered so each row
        /// after the first shares a record set with an earlier one, and errorCode is left as it was
        /// passed in. On failure the list may hold rows built before the error, including one only
        /// partly filled.
        /// </summary>
        public static void ConvertJoinData(DatabaseSetupData databaseSetupData, List<DatabaseRecordSet> databaseRecordSets, ref List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList, ref DatabaseErrorCode errorCode, List<string> additionalErrorText)
        {
            // Building comes first because every later check compares the LeftRecordSet and
            // RightRecordSet values it fills in.
            if (!JoinRowInfoCreate(
                    databaseSetupData: databaseSetupData,
                    databaseRecordSets: databaseRecordSets,
                    multiDatabaseJoinRowInfoList: ref multiDatabaseJoinRowInfoList,
                    errorCode: ref errorCode,
                    additionalErrorText: additionalErrorText))
            {
                return;
            }

            if (!JoinRowInfoTestAllDatabasesUsed(
                    databaseRecordSets: databaseRecordSets,
                    multiDatabaseJoinRowInfoList: multiDatabaseJoinRowInfoList,
                    errorCode: ref errorCode,
                    additionalErrorText: additionalErrorText))
            {
                return;
            }

            if (!JoinRowInfoTestSameDatabase(multiDatabaseJoinRowInfoList: multiDatabaseJoinRowInfoList, errorCode: ref errorCode, additionalErrorText: additionalErrorText))
            {
                return;
            }

            if (!JoinRowInfoTestDuplicates(multiDatabaseJoinRowInfoList: multiDatabaseJoinRowInfoList, errorCode: ref errorCode, additionalErrorText: additionalErrorText))
            {
                return;
            }

            if (!JoinRowInfoTestUnlinked(multiDatabaseJoinRowInfoList: multiDatabaseJoinRowInfoList, errorCode: ref errorCode, additionalErrorText: additionalErrorText))
            {
                return;
            }

            if (!JoinRowInfoTestTypes(multiDatabaseJoinRowInfoList: multiDatabaseJoinRowInfoList, errorCode: ref errorCode, additionalErrorText: additionalErrorText))
            {
                return;
            }

            // Sorting can still fail after the pairwise link test passes, because that test only
            // needs each row to touch some other row. For example, A-B, B-C, D-E and E-F all pass
            // it, yet no later row joins the A, B, C group to D, E or F.
            if (!JoinRowInfoSortByUsage(multiDatabaseJoinRowInfoList: multiDatabaseJoinRowInfoList))
            {
                errorCode = DatabaseErrorCode.JoinUnlinkedRow;
                additionalErrorText.Clear();
                // Reports the original number of whichever row ended up last in the partly sorted
                // list.
                additionalErrorText.Add(multiDatabaseJoinRowInfoList[multiDatabaseJoinRowInfoList.Count - 1].OriginalRowNumber.ToString());
                return;
            }

            // Must run after sorting, because the cycle test only looks at rows placed earlier in
            // the list. Its result is not checked here; errorCode and additionalErrorText carry
            // any failure.
            JoinRowInfoTestCircularReferences(multiDatabaseJoinRowInfoList: multiDatabaseJoinRowInfoList, errorCode: ref errorCode, additionalErrorText: additionalErrorText);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Matches by Name with ==, takes the first match, and yields null when no record set has
        /// that name.
        /// </summary>
        private static DatabaseRecordSet FindRecordSet(string recordSetName, List<DatabaseRecordSet> databaseRecordSets)
        {
            return databaseRecordSets.FirstOrDefault(rs => rs.Name == recordSetName);
        }

        private static bool JoinRowInfoCreate(DatabaseSetupData databaseSetupData, List<DatabaseRecordSet> databaseRecordSets, ref List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList,
                                              ref DatabaseErrorCode errorCode, List<string> additionalErrorText)
        {

            // A null list is replaced through the ref parameter; an existing list is emptied so
            // rows from an earlier call cannot remain.
            if (multiDatabaseJoinRowInfoList == null)
            {
                multiDatabaseJoinRowInfoList = new List<MultiDatabaseJoinRowInfo>();
            }
            else
            {
                multiDatabaseJoinRowInfoList.Clear();
            }

            MultiRecordSetData multiRecordSetData = databaseSetupData.GetPrimaryRecordSetData() as MultiRecordSetData;
            _log.Assert(multiRecordSetData != null, "Missing MultiRecordSetData");
            // Returns false without changing errorCode or additionalErrorText.
            if (multiRecordSetData == null)
            {
                return false;
            }

            List<JoinData> joinDatas = multiRecordSetData.GetJoinDatas();

            // No join data counts as success with an empty list. Any record set present will then
            // fail the all-used check.
            if (joinDatas == null)
            {
                return true;
            }

            // Numbering starts at 1 and follows the order of the join data, so OriginalRowNumber
            // still names the row after sorting has moved it.
            int rowNumber = 1;
            foreach (var join in joinDatas)
            {
                var multiDatabaseJoinRowInfo = new MultiDatabaseJoinRowInfo();
                // The row is added before it is checked, so an early return leaves this partly
                // filled row at the end of the list.
                multiDatabaseJoinRowInfoList.Add(multiDatabaseJoinRowInfo);
                multiDatabaseJoinRowInfo.OriginalRowNumber = rowNumber;
                // Equal is the value passed in by reference to the parser before each parse.
                DbOperator dbOperator = Seagull.Data.Core.DbOperator.Equal;
                FieldName joinFieldName1;
                FieldName joinFieldName2;
                // Field names are written in square brackets; the first name becomes the left side
                // and the second the right side.
                if (!DatabaseParser.ParseJoinCondition(join.Condition, '[', ']', out joinFieldName1, out joinFieldName2, ref dbOperator))
                {
                    // Only this failure leaves additionalErrorText untouched.
                    errorCode = DatabaseErrorCode.InvalidJoinFormat;
                    return false;
                }

                multiDatabaseJoinRowInfo.Operator = dbOperator;

                multiDatabaseJoinRowInfo.LeftRecordSet = FindRecordSet(joinFieldName1.RecordSetName, databaseRecordSets);
                if (multiDatabaseJoinRowInfo.LeftRecordSet == null)
                {
                    errorCode = DatabaseErrorCode.JoinRecordSetNotFound;
                    additionalErrorText.Clear();
                    additionalErrorText.Add(joinFieldName1.RecordSetName);
                    return false;
                }

                multiDatabaseJoinRowInfo.RightRecordSet = FindRecordSet(joinFieldName2.RecordSetName, databaseRecordSets);
                if (multiDatabaseJoinRowInfo.RightRecordSet == null)
                {
                    errorCode = DatabaseErrorCode.JoinRecordSetNotFound;
                    additionalErrorText.Clear();
                    additionalErrorText.Add(joinFieldName2.RecordSetName);
                    return false;
                }

                int fieldNumber;
                // FindField gives the column position in that record set; the position is then
                // used to read the column type here and the name and type for messages later.
                if (!multiDatabaseJoinRowInfo.LeftRecordSet.FindField(joinFieldName1, out fieldNumber))
                {
                    errorCode = DatabaseErrorCode.JoinFieldNotFound;
                    additionalErrorText.Clear();
                    additionalErrorText.Add(joinFieldName1.TableName + "." + joinFieldName1.ColumnName);
                    return false;
                }

                multiDatabaseJoinRowInfo.LeftFieldNumber = fieldNumber;
                multiDatabaseJoinRowInfo.LeftDbType = multiDatabaseJoinRowInfo.LeftRecordSet.GetColumnType(fieldNumber);

                if (!multiDatabaseJoinRowInfo.RightRecordSet.FindField(joinFieldName2, out fieldNumber))
                {
                    errorCode = DatabaseErrorCode.JoinFieldNotFound;
                    additionalErrorText.Clear();
                    additionalErrorText.Add(joinFieldName2.TableName + "." + joinFieldName2.ColumnName);
                    return false;
                }

                multiDatabaseJoinRowInfo.RightFieldNumber = fieldNumber;
                multiDatabaseJoinRowInfo.RightDbType = multiDatabaseJoinRowInfo.RightRecordSet.GetColumnType(fieldNumber);

                ++rowNumber;
            }

            return true;
        }

        /// <summary>
        /// Greedy ordering: for each position, the first later row that shares a record set with
        /// any row at or before that position is moved right after it. When the shared set is on
        /// the row's right side, the row is mirrored so the shared set is on its left. Example:
        /// A-B, C-D, D-B. At position 0, D-B shares B, becomes B-D and moves to position 1. At
        /// position 1, C-D shares D and becomes D-C. The result is A-B, B-D, D-C. Lists of 0 or 1
        /// rows return true without changes.
        /// </summary>
        private static bool JoinRowInfoSortByUsage(List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList)
        {
            // move join rows in order of usage
            for (int index = 0; index < multiDatabaseJoinRowInfoList.Count - 1; ++index)
            {
                bool found = false;
                for (int nextIndex = index + 1; nextIndex < multiDatabaseJoinRowInfoList.Count; ++nextIndex)
                {
                    for (int oldIndex = 0; oldIndex <= index; ++oldIndex)
                    {
                        // test left-left
                        if (multiDatabaseJoinRowInfoList[nextIndex].LeftRecordSet == multiDatabaseJoinRowInfoList[oldIndex].LeftRecordSet
                            || multiDatabaseJoinRowInfoList[nextIndex].LeftRecordSet == multiDatabaseJoinRowInfoList[oldIndex].RightRecordSet)
                        {
                            // swap left
                            MultiDatabaseJoinRowInfo multiDatabaseJoinRowInfo = multiDatabaseJoinRowInfoList[nextIndex];
                            multiDatabaseJoinRowInfoList.RemoveAt(nextIndex);
                            // Inserting at index + 1 while nextIndex is greater than index keeps
                            // the rows already placed in order.
                            multiDatabaseJoinRowInfoList.Insert(index + 1, multiDatabaseJoinRowInfo);
                            found = true;
                            break;
                        }

                        // test right-left
                        if (multiDatabaseJoinRowInfoList[nextIndex].RightRecordSet == multiDatabaseJoinRowInfoList[oldIndex].LeftRecordSet
                            || multiDatabaseJoinRowInfoList[nextIndex].RightRecordSet == multiDatabaseJoinRowInfoList[oldIndex].RightRecordSet)
                        {
                            // swap right with left
                            MultiDatabaseJoinRowInfo multiDatabaseJoinRowInfo = multiDatabaseJoinRowInfoList[nextIndex];
                            // Record set, field number and type are swapped together so each
                            // side's field number and type still describe its own record set.
                            DatabaseRecordSet checkRs = multiDatabaseJoinRowInfo.LeftRecordSet;
                            multiDatabaseJoinRowInfo.LeftRecordSet = multiDatabaseJoinRowInfo.RightRecordSet;
                            multiDatabaseJoinRowInfo.RightRecordSet = checkRs;

                            int checkVal = multiDatabaseJoinRowInfo.LeftFieldNumber;
                            multiDatabaseJoinRowInfo.LeftFieldNumber = multiDatabaseJoinRowInfo.RightFieldNumber;
                            multiDatabaseJoinRowInfo.RightFieldNumber = checkVal;

                            DbType checkType = multiDatabaseJoinRowInfo.LeftDbType;
                            multiDatabaseJoinRowInfo.LeftDbType = multiDatabaseJoinRowInfo.RightDbType;
                            multiDatabaseJoinRowInfo.RightDbType = checkType;

                            // the values change sides, so a comparison turns round (a < b is b > a): the pairs
                            // LessThan/GreaterThan and LessThanOrEqual/GreaterThanOrEqual differ in the lowest bit
                            if (multiDatabaseJoinRowInfo.Operator >= DbOperator.LessThan && multiDatabaseJoinRowInfo.Operator <= DbOperator.GreaterThanOrEqual)
                            {
                                multiDatabaseJoinRowInfo.Operator ^= (DbOperator)1;
                            }

                            multiDatabaseJoinRowInfoList.RemoveAt(nextIndex);
                            multiDatabaseJoinRowInfoList.Insert(index + 1, multiDatabaseJoinRowInfo);
                            found = true;
                            break;
                        }
                    }

                    // Only one row is placed per position; the outer loop then moves on and
                    // searches again from the next position.
                    if (found)
                    {
                        break;
                    }

                }

                // No remaining row touches the placed group, so the joins split into separate
                // groups.
                if (!found)
                {
                    _log.Assert("next not found");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Every record set must appear on at least one side of some join row, compared with ==.
        /// The first record set that appears in no row is reported by name.
        /// </summary>
        private static bool JoinRowInfoTestAllDatabasesUsed(List<DatabaseRecordSet> databaseRecordSets, List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList, ref DatabaseErrorCode errorCode, List<string> additionalErrorText)
        {
            foreach (var databaseRecordSet in databaseRecordSets)
            {
                bool found = false;
                foreach (var multiDatabaseJoinRowInfo in multiDatabaseJoinRowInfoList)
                {
                    if (databaseRecordSet == multiDatabaseJoinRowInfo.LeftRecordSet || databaseRecordSet == multiDatabaseJoinRowInfo.RightRecordSet)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    errorCode = DatabaseErrorCode.JoinRecordSetNotUsed;
                    additionalErrorText.Clear();
                    additionalErrorText.Add(databaseRecordSet.Name);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Walks the sorted list from the end. foundLeft and foundRight are not reset per earlier
        /// row, so the check fails as soon as both record sets of a row already appear anywhere
        /// among the rows before it, meaning the two were already linked. Example: sorted A-B, B-C,
        /// A-C. For row 2, row 1 supplies C on the right and row 0 supplies A on the left, which is
        /// a cycle.
        /// </summary>
        private static bool JoinRowInfoTestCircularReferences(List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList, ref DatabaseErrorCode errorCode, List<string> additionalErrorText)
        {
            for (int index = multiDatabaseJoinRowInfoList.Count - 1; index >= 0; --index)
            {
                int i = index - 1;
                bool foundLeft = false;
                bool foundRight = false;
                for (; i >= 0; --i)
                {
                    // test left-left
                    if (multiDatabaseJoinRowInfoList[index].LeftRecordSet == multiDatabaseJoinRowInfoList[i].LeftRecordSet || multiDatabaseJoinRowInfoList[index].LeftRecordSet == multiDatabaseJoinRowInfoList[i].RightRecordSet)
                    {
                        foundLeft = true;
                    }

                    // test right-left
                    if (multiDatabaseJoinRowInfoList[index].RightRecordSet == multiDatabaseJoinRowInfoList[i].LeftRecordSet || multiDatabaseJoinRowInfoList[index].RightRecordSet == multiDatabaseJoinRowInfoList[i].RightRecordSet)
                    {
                        foundRight = true;
                    }

                    if (foundLeft && foundRight)
                    {
                        errorCode = DatabaseErrorCode.JoinCircularReference;
                        additionalErrorText.Clear();
                        // These are zero-based positions in the sorted list, not
                        // OriginalRowNumber. In the example above the values are 2 and 0.
                        additionalErrorText.Add((index).ToString());
                        additionalErrorText.Add((i).ToString());
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Two rows count as duplicates when they join the same pair of record sets in either
        /// direction, whatever the fields or operator. For example, rows 1 A-B and 3 B-A report "1"
        /// and "3".
        /// </summary>
        private static bool JoinRowInfoTestDuplicates(List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList, ref DatabaseErrorCode errorCode, List<string> additionalErrorText)
        {
            for (int index = 0; index < multiDatabaseJoinRowInfoList.Count; ++index)
            {
                for (int nextIndex = index + 1; nextIndex < multiDatabaseJoinRowInfoList.Count; ++nextIndex)
                {
                    if ((multiDatabaseJoinRowInfoList[index].LeftRecordSet == multiDatabaseJoinRowInfoList[nextIndex].LeftRecordSet && multiDatabaseJoinRowInfoList[index].RightRecordSet == multiDatabaseJoinRowInfoList[nextIndex].RightRecordSet)
                        || (multiDatabaseJoinRowInfoList[index].LeftRecordSet == multiDatabaseJoinRowInfoList[nextIndex].RightRecordSet && multiDatabaseJoinRowInfoList[index].RightRecordSet == multiDatabaseJoinRowInfoList[nextIndex].LeftRecordSet))
                    {
                        errorCode = DatabaseErrorCode.JoinDuplicateRows;
                        additionalErrorText.Clear();
                        additionalErrorText.Add(multiDatabaseJoinRowInfoList[index].OriginalRowNumber.ToString());
                        additionalErrorText.Add(multiDatabaseJoinRowInfoList[nextIndex].OriginalRowNumber.ToString());
                        return false;
                    }
                }
            }

            return true;
        }

        private static bool JoinRowInfoTestSameDatabase(List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList, ref DatabaseErrorCode errorCode, List<string> additionalErrorText)
        {
            foreach (var multiDatabaseJoinRowInfo in multiDatabaseJoinRowInfoList)
            {
                // A join whose two field names refer to the same record set is rejected, and its
                // record set name and row number are reported.
                if (multiDatabaseJoinRowInfo.LeftRecordSet == multiDatabaseJoinRowInfo.RightRecordSet)
                {
                    errorCode = DatabaseErrorCode.JoinWithSameRecordSet;
                    additionalErrorText.Clear();
                    additionalErrorText.Add(multiDatabaseJoinRowInfo.LeftRecordSet.Name);
                    additionalErrorText.Add(multiDatabaseJoinRowInfo.OriginalRowNumber.ToString());
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only whether each side is numeric is compared, as decided by IsNumeric on the stored
        /// DbType. Two different numeric types pass, while a numeric column joined to a non-numeric
        /// one fails.
        /// </summary>
        private static bool JoinRowInfoTestTypes(List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList, ref DatabaseErrorCode errorCode, List<string> additionalErrorText)
        {
            foreach (var multiDatabaseJoinRowInfo in multiDatabaseJoinRowInfoList)
            {
                var leftRecordSet = multiDatabaseJoinRowInfo.LeftRecordSet;
                var rightRecordSet = multiDatabaseJoinRowInfo.RightRecordSet;
                _log.Assert(leftRecordSet != null && rightRecordSet != null, "record set not found");
                if (leftRecordSet != null && rightRecordSet != null)
                {
                    if (multiDatabaseJoinRowInfo.LeftDbType.IsNumeric() != multiDatabaseJoinRowInfo.RightDbType.IsNumeric())
                    {
                        errorCode = DatabaseErrorCode.JoinMismatchedTypes;
                        additionalErrorText.Clear();
                        // Five entries in this order: row number, left column name, left type,
                        // right column name, right type. Concatenating with "" turns a null name
                        // into an empty string.
                        additionalErrorText.Add(multiDatabaseJoinRowInfo.OriginalRowNumber.ToString());
                        var columnName = "" + leftRecordSet.GetColumnName(multiDatabaseJoinRowInfo.LeftFieldNumber);
                        additionalErrorText.Add(columnName);
                        additionalErrorText.Add("" + leftRecordSet.GetColumnType(multiDatabaseJoinRowInfo.LeftFieldNumber));

                        columnName = "" + rightRecordSet.GetColumnName(multiDatabaseJoinRowInfo.RightFieldNumber);
                        additionalErrorText.Add(columnName);
                        additionalErrorText.Add("" + rightRecordSet.GetColumnType(multiDatabaseJoinRowInfo.RightFieldNumber));
                        return false;
                    }
                }
            }

            return true;
        }

        private static bool JoinRowInfoTestUnlinked(List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList, ref DatabaseErrorCode errorCode, List<string> additionalErrorText)
        {
            // A single row has no other row to link to, so it passes here.
            if (multiDatabaseJoinRowInfoList.Count <= 1)
            {
                return true;
            }

            // Each row must share a record set with at least one other row, on any side; rows that
            // are separate from one another pairwise are reported by their original number. Links
            // between whole groups are checked later by the sort.
            for (int index = 0; index < multiDatabaseJoinRowInfoList.Count; ++index)
            {
                bool found = false;
                for (int nextIndex = 0; nextIndex < multiDatabaseJoinRowInfoList.Count; ++nextIndex)
                {
                    if (index != nextIndex)
                    {
                        // can match LL, RR, LR, RL
                        if (multiDatabaseJoinRowInfoList[index].LeftRecordSet == multiDatabaseJoinRowInfoList[nextIndex].LeftRecordSet || multiDatabaseJoinRowInfoList[index].RightRecordSet == multiDatabaseJoinRowInfoList[nextIndex].RightRecordSet
                            || multiDatabaseJoinRowInfoList[index].LeftRecordSet == multiDatabaseJoinRowInfoList[nextIndex].RightRecordSet || multiDatabaseJoinRowInfoList[index].RightRecordSet == multiDatabaseJoinRowInfoList[nextIndex].LeftRecordSet)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if (!found)
                {
                    errorCode = DatabaseErrorCode.JoinUnlinkedRow;
                    additionalErrorText.Clear();
                    additionalErrorText.Add(multiDatabaseJoinRowInfoList[index].OriginalRowNumber.ToString());
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
