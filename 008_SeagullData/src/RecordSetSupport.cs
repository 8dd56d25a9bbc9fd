/*
 * Retries loading a RecordSet after asking for credentials, but only when every failing database
 * record set failed for missing or incorrect credentials. A first pass returns the record set
 * unchanged if any other error code is present; a second pass prompts once per credential failure
 * through a newly created database interface.
 */
using Seagull.Data.Core;
using Seagull.Data.Databases;

namespace Seagull.Data
{
    public class RecordSetSupport
    {
        public static RecordSet PromptForCredentialsIfNeeded(RecordSet recordSet, string databaseConfigurationXML, RecordSetOptions recordSetOptions)
        {
            if (!recordSet.HasError)
            {
                return recordSet;
            }

            //
            // First see if there is any error that isn't a "MissingCredentials".  If any exist,
            // just return
            //

            int index = 0;

            DatabaseRecordSet databaseRecordSet;

            // Iteration stops at the first index for which GetDatabaseRecordSet returns null.
            while ((databaseRecordSet = recordSet.GetDatabaseRecordSet(index)) != null)
            {
                if (databaseRecordSet.ErrorCode != DatabaseErrorCode.None
                    && databaseRecordSet.ErrorCode != DatabaseErrorCode.MissingOrIncorrectCredentials)
                {
                    return recordSet;
                }

                index++;
            }

            index = 0;

            bool hasMissingCredentials = false;

            while (
                (databaseRecordSet = recordSet.GetDatabaseRecordSet(index++)) != null)
            {
                if (databaseRecordSet.ErrorCode == DatabaseErrorCode.MissingOrIncorrectCredentials)
                {
                    DatabaseInterface databaseInterface = DatabaseInterfaceFactory.CreateDatabaseInterface(databaseRecordSet.ConnectionType, databaseRecordSet.ConnectionStringWithoutCredentials, null);

                    // now prompt, calling the UI
                    if (databaseInterface.PromptForCredentials())
                    {
                        hasMissingCredentials = true;
                    }
                    else
                    {
                        // A declined prompt returns the original record set, even if earlier
                        // prompts succeeded.
                        return recordSet;
                    }
                }
            }

            // if credentials were set, re-create that record set
            if (hasMissingCredentials)
            {
                // At least one prompt succeeded and none was declined, so the record set is
                // rebuilt from the same configuration XML and options.
                return new RecordSet(databaseConfigurationXML, recordSetOptions);
            }

            return recordSet;
        }

    }
}
