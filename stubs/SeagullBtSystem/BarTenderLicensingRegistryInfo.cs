// Stand-in for Seagull.BtSystem.Support.BarTenderLicensingRegistryInfo (the licence BarTender's activation writes).
// No BarTender licence can be had here: it always reads no edition and no trial, so every licensed feature stays
// refused. There is no key, edition switch or setting that changes this.
namespace Seagull.BtSystem.Support
{
    public static class BarTenderLicensingRegistryInfo
    {
        private static BtEdition _edition;
        private static bool _validTrial;
        private static bool _isExpiredTrial;

        static BarTenderLicensingRegistryInfo()
        {
            Read();
        }

        public static BtEdition Edition { get { return _edition; } }

        public static bool ValidTrial { get { return _validTrial; } }

        public static bool IsExpiredTrial { get { return _isExpiredTrial; } }

        /// <summary>Reads the licence again: no edition, no trial.</summary>
        internal static void Read()
        {
            _edition = BtEdition.None;
            _validTrial = false;
            _isExpiredTrial = false;
        }
    }
}
