/*
 * Keeps an in-memory, process-wide map from connection strings to credential strings, reached
 * through the lazily created Instance. Keys are the hash code of the lower-cased connection
 * string, so strings that differ only in letter case share one entry. ConcurrentDictionary lets
 * several threads read, set and remove entries. CopyCredentials copies an existing entry to a
 * second connection string.
 */
using System;
using System.Collections.Concurrent;
using Seagull.Framework.Logging;

namespace Seagull.Data.Core
{
   public sealed class DatabaseCredentialCacheSingleton
   {
      #region Public properties

      public static DatabaseCredentialCacheSingleton Instance => _lazyInstance.Value;

      #endregion

      #region Public methods

      /// <summary>
      /// Returns false with null credentials for a blank string or an unknown key. True means an
      /// entry exists, though its stored value may itself be null, because SetCredentials accepts
      /// null.
      /// </summary>
      public bool GetCredentials(string connectionString, out string credentials)
      {
         if (string.IsNullOrWhiteSpace(connectionString)) {
            credentials = null;
            return false;
         }

         string foundCredentials;
         if (_cache.TryGetValue(connectionString.ToLower().GetHashCode(), out foundCredentials)) {
            credentials = foundCredentials;
            return true;
         }
         credentials = null;
         return false;
      }

      public void Remove(string connectionString)
      {
         string foundCredentials;
         _cache.TryRemove(connectionString.ToLower().GetHashCode(), out foundCredentials);
      }

      public void SetCredentials(string connectionString, string credentials)
      {
         if (string.IsNullOrWhiteSpace(connectionString)) {
            Log log = new Log();
            log.Assert("empty connection string");
            return;
         }

         // Adds or replaces the entry, so the latest call for a string, in any letter case, wins.
         _cache[connectionString.ToLower().GetHashCode()] = credentials;
      }

      public void CopyCredentials(string oldConnectionString, string newConnectionString)
      {
         if (string.IsNullOrWhiteSpace(oldConnectionString) || string.IsNullOrWhiteSpace(newConnectionString)) {
            Log log = new Log();
            log.Assert("empty connection string");
            return;
         }
         string credentials;
         // If the old string has no entry, any entry already stored for the new string is left
         // unchanged.
         bool found = GetCredentials(oldConnectionString, out credentials);
         if (found) {
            SetCredentials(newConnectionString, credentials);
         }
      }

      #endregion

      #region Private Constants and Fields

      /// <summary>
      /// Lazy&lt;T&gt; builds the single instance on first access to Instance; its default
      /// thread-safety mode lets only one thread run the factory.
      /// </summary>
      static private readonly Lazy<DatabaseCredentialCacheSingleton> _lazyInstance = new Lazy<DatabaseCredentialCacheSingleton>(() => new DatabaseCredentialCacheSingleton());

      private ConcurrentDictionary<int, string> _cache = new ConcurrentDictionary<int, string>();
      #endregion

      #region Private methods

      static DatabaseCredentialCacheSingleton() { }
      private DatabaseCredentialCacheSingleton() { }

      #endregion
   }
}
