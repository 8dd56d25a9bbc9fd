/*
 * Converts licensing editions into BarTenderEditions values and builds combined edition masks
 * relative to a given edition.
 */
namespace Seagull.Security.SecurityCenter
{
    using System;
    using System.Linq;
    using BtSystem.Support;
    using Licensing;

    public static class LicensingExtensionMethods
    {
        /// <summary>
        /// ORs together every declared BarTenderEditions value numerically greater than edition.
        /// Aggregate has no seed, so at least one such value must exist or it throws
        /// InvalidOperationException.
        /// </summary>
        public static BarTenderEditions Above(this BarTenderEditions edition)
        {
            return Enum.GetValues(edition.GetType()).Cast<BarTenderEditions>().Where(e => e > edition).Aggregate((total, current) => total | current);
        }
        /// <summary>
        /// The mask of edition itself plus everything above it.
        /// </summary>
        public static BarTenderEditions OrAbove(this BarTenderEditions edition)
        {
            return edition | edition.Above();
        }
        /// <summary>
        /// Same as Above but for the values below edition, with the same need for at least one
        /// match.
        /// </summary>
        public static BarTenderEditions Below(this BarTenderEditions edition)
        {
            return Enum.GetValues(edition.GetType()).Cast<BarTenderEditions>().Where(e => e < edition).Aggregate((total, current) => total | current);
        }
        public static BarTenderEditions OrBelow(this BarTenderEditions edition)
        {
            return edition | edition.Below();
        }
        /// <summary>
        /// isTrial overrides edition and gives Trial. Otherwise each listed BtEdition maps to its
        /// counterpart, with ExpiredDemo becoming ExpiredTrial, and any unlisted edition leaves
        /// None.
        /// </summary>
        public static BarTenderEditions BtEditionToBarTenderEditions(this BtEdition edition, bool isTrial = false)
        {
            BarTenderEditions result = BarTenderEditions.None;

            if (isTrial)
            {
                result = BarTenderEditions.Trial;
            }
            else
            {
                switch (edition)
                {
                    case BtEdition.AutomationEdition:
                        result = BarTenderEditions.AutomationEdition;
                        break;
                    case BtEdition.Basic:
                        result = BarTenderEditions.Basic;
                        break;
                    case BtEdition.EnterpriseAutomation:
                        result = BarTenderEditions.EnterpriseAutomationEdition;
                        break;
                    case BtEdition.ExpiredDemo:
                        result = BarTenderEditions.ExpiredTrial;
                        break;
                    case BtEdition.Professional:
                        result = BarTenderEditions.Pro;
                        break;
                    case BtEdition.UltraLite:
                        result = BarTenderEditions.UltraLite;
                        break;
                }
            }
 
            return result;
        }
    }
}
