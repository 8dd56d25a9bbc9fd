using Seagull.Framework.Extensions;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;

namespace Seagull.Data.Core
{
    /// <summary>
    /// Singleton for the <c>DataTable</c> characterizing provider restrictions.
    /// </summary>
    public sealed class ProviderRestrictionsSingleton
    {
        #region Singleton Implementation
        /// <summary>
        /// Constructs an instance of <c>ProviderRestrictions</c>.
        /// </summary>
        private ProviderRestrictionsSingleton()
        {
            // One cache is keyed by connection type and the other by connection string, mirroring
            // ProviderDataSourceInformationSingleton. These are instance fields, and the Lazy
            // instance creates them once.
            _restrictionsDictionary = new ConcurrentDictionary<ConnectionType, DataTable>();
            _restrictionsDictionaryByConnectionString = new ConcurrentDictionary<string, DataTable>();
        }

        /// <summary>
        /// Gets the single instance of the <c>ProviderRestrictionsSingleton</c> class.
        /// </summary>
        public static ProviderRestrictionsSingleton Instance
        {
            // The default Lazy mode is thread-safe, so concurrent first accesses still build
            // exactly one instance.
            get { return _lazyInstance.Value; }
        }
        #endregion

        /// <summary>
        /// This is the single instance of the singleton.
        /// </summary>
        private static readonly Lazy<ProviderRestrictionsSingleton> _lazyInstance = new Lazy< ProviderRestrictionsSingleton>(() => { return new ProviderRestrictionsSingleton(); });

        /// <summary>
        /// collection of sets of restrictions.
        /// </summary>
        private ConcurrentDictionary<ConnectionType, DataTable> _restrictionsDictionary;

        /// <summary>
        /// collection of sets of restrictions.
        /// </summary>
        private ConcurrentDictionary<string, DataTable> _restrictionsDictionaryByConnectionString;
    }
}
