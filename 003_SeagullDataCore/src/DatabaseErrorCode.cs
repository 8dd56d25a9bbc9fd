/*
 * Error codes for configuration, connection, adapter, credential, join and query-prompt failures;
 * None means no error.
 */
namespace Seagull.Data.Core
{
    public enum DatabaseErrorCode
    {
        None = 0,

        /// <summary>
        /// Unknown is 1 and each later member counts up by one, so inserting a member shifts the
        /// values of all that follow.
        /// </summary>
        Unknown = 0 + 1,
        MissingConfiguration,
        PrimaryRecordSetNotFound,
        DatabaseConnectionNotFound,
        DatabaseTypeNotFound,
        CouldNotCreateDataAdapter,
        DataAdapterNotCreated,
        CouldNotCreateDataReader,
        MissingOrIncorrectCredentials,
        InvalidJoinFormat,
        JoinRecordSetNotFound,
        JoinFieldNotFound,
        JoinRecordSetNotUsed,
        JoinWithSameRecordSet,
        JoinDuplicateRows,
        JoinUnlinkedRow,
        JoinMismatchedTypes,
        JoinCircularReference,
        DatabaseConnectionsPathInvalid,
        DatabaseConnectionFileNotFound,
        InvalidQueryPromptValue
    }
}
