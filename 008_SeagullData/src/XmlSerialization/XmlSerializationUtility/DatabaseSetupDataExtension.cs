namespace Seagull.Data.XmlSerialization.XmlSerializationUtility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Seagull.Data.Core;
    using Seagull.Data.Databases;
    using Seagull.Framework.Logging;
    /// <summary>
    /// Provides extension methods to the DatabaseSetupData class.
    /// </summary>
    public static class DatabaseSetupDataExtension
    {
        #region Public Methods

        /// <summary>
        /// Returns the primary recordset of the supplied setup data.
        /// </summary>
        /// <param name="databaseSetupData">The database setup data.</param>
        /// <returns>The primary recordset or null.</returns>
        public static RecordSetData GetPrimaryRecordSetData(this DatabaseSetupData databaseSetupData)
        {
            // Null setup data asserts and returns null.
            if (databaseSetupData == null)
            {
                Log _log = new Log();
                _log.Assert("null parameter");
                return null;
            }

            // Only the top-level list is searched, and the first primary in list order wins.
            // Primaries nested inside multi record sets are not found.
            return databaseSetupData.RecordSets.Find(recordSetData => recordSetData.Primary);
        }

        #region Public Methods

        /// <summary>
        /// Removes unsupported datasources.
        /// </summary>
        /// <param name="databaseSetupData">The database setup data.</param>
        public static void TrimInvalidData(this DatabaseSetupData databaseSetupData)
        {
            // DB2
            databaseSetupData.DatabaseConnections.RemoveAll(item => (item.Type == ConnectionType.DB2 && !DB2DatabaseInterface.IsDB2Installed));
            // Connections are pruned before record sets, because the record set pass checks
            // references against the connections that remain.
            databaseSetupData.DatabaseConnections.RemoveAll(item => (item.Type == ConnectionType.Informix && !InformixDatabaseInterface.IsInformixInstalled));

            // Record sets can refer to data sources, so remove based on database connections.
            RemoveInvalidRecordSets(databaseSetupData, databaseSetupData.RecordSets);
        }

        /// <summary>
        /// Finds the record set with the specified name.
        /// </summary>
        /// <param name="setupData">The setupData.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static RecordSetData FindRecordSet(this DatabaseSetupData setupData, string name)
        {
            // Null setup data or a blank name asserts and returns null.
            if (setupData == null || string.IsNullOrWhiteSpace(name))
            {
                Log _log = new Log();
                _log.Assert("null parameter");
                return null;
            }

            // Also searches inside multi record sets.
            return FindRecordSet(setupData.RecordSets, name);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Removes from the list any recordsets that refer to data sources.
        /// </summary>
        /// <param name="databaseSetupData">The database setup data.</param>
        /// <param name="recordSets">The record sets.</param>
        private static void RemoveInvalidRecordSets(DatabaseSetupData databaseSetupData, List<RecordSetData> recordSets)
        {
            // Walks backwards so that RemoveAt does not shift entries not yet visited.
            for (int i = recordSets.Count - 1; i >= 0; i--)
            {
                RecordSetData recordSetData = recordSets[i];

                // Recurse
                if (recordSets[i] is MultiRecordSetData)
                {
                    // Recurse
                    RemoveInvalidRecordSets(databaseSetupData, ((MultiRecordSetData)recordSetData).RecordSets);
                }
                else
                {
                    // Dereference @data sources.
                    if(recordSetData.Connection[0] == '@')
                    {
                        // A connection beginning with '@' names a database connection. The name
                        // match is exact and case-sensitive. Multi record sets are never removed
                        // themselves, even when left empty.
                        if(databaseSetupData.DatabaseConnections.Find(item => recordSetData.Connection == item.Name) == null)
                        {
                            recordSets.RemoveAt(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the record set with given name.
        /// </summary>
        /// <param name="recordSets">The recordSets.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        private static RecordSetData FindRecordSet(List<RecordSetData> recordSets, string name)
        {
            if (recordSets == null || string.IsNullOrWhiteSpace(name))
            {
                Log _log = new Log();
                _log.Assert("null parameter");
                return null;
            }

            // Do a shallow find first.
            foreach (RecordSetData recordSetData in recordSets)
            {
                // The match is exact and case-sensitive. The list is checked in order and each
                // multi record set is searched depth first before its next sibling, so the first
                // hit in that order wins.
                if (recordSetData.Name == name)
                {
                    return recordSetData;
                }

                MultiRecordSetData multiRecordSetData = recordSetData as MultiRecordSetData;
                if (multiRecordSetData != null)
                {
                    // Deep find.
                    RecordSetData found = FindRecordSet(multiRecordSetData.RecordSets, name);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }
        #endregion

        #endregion
    }
}
