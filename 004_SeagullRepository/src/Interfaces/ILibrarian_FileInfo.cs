/*
 * Read-only contract for a file's Librarian details: current and head revisions, lock state and
 * lock user, comment, several forms of the user's identity, computer, deletion, draft and publish
 * flags, transaction data, item ID, action, state and connection string, with a Supported flag.
 */
using System;

namespace Seagull.Repository.Interfaces
{
    public interface ILibrarian_FileInfo
    {
        bool Supported { get; }
        /// <summary>
        /// Revision and HeadRevision are separate members, so a caller can compare a file's
        /// revision with the head.
        /// </summary>
        int    Revision          { get; }
        int    HeadRevision      { get; }
        bool   Locked            { get; }
        string Comment           { get; }
        string DomainUserName    { get; }
        string UserName          { get; }
        string UserDiplayName    { get; }
        string UserPrincpalName  { get; }
        string Computer          { get; }
        bool   IsDeleted         { get; }
        string State             { get; }
        string LockUser          { get; }
        int    Transaction       { get; }
        int    TransactionID     { get; }
        string TransactionPath   { get; }
        string Action            { get; }
        bool   IsPublished       { get; }
        int    ItemID            { get; }
        bool   IsInDraft         { get; }
        string ConnectionString  { get; }
    }
}
