using Seagull.BtSystem.Support;

namespace Seagull.Security
{
    /// <summary>
    /// This class provides utility methods for determining whether a feature is licensed.
    /// </summary>
    public static class SecurityFeatureLicensing
    {
        #region Nested enums

        public enum SecurityFeature
        {
            ConfigAndEnforcement,
            Logging,
            DigitalSignatures,
            Encryption
        }

        #endregion

        /// <summary>
        /// This method returns true if a feature is licensed.
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        public static bool IsFeatureLicensed(SecurityFeature feature)
        {
            // Uses the installed edition and trial state from BarTenderLicensingRegistryInfo.
            return IsFeatureLicensed
            (
                feature, 
                BarTenderLicensingRegistryInfo.Edition,
                BarTenderLicensingRegistryInfo.ValidTrial
            );
        }

        /// <summary>
        /// This method returns true if a feature is licensed.
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="edition"></param>
        /// <param name="isTrial"></param>
        /// <returns></returns>
        public static bool IsFeatureLicensed(SecurityFeature feature, BtEdition edition, bool isTrial)
        {
            // Runs first, so an expired trial becomes BtEdition.None without a trial before any
            // feature check.
            AdjustEditionAndTrial(ref edition, ref isTrial);

            // the editions values are in ascending order from worst to best
            // the assumption is that BtEdition.None is the lowest value and hence the default
            if (edition == BtEdition.None)
            {
                // With no edition the trial flag is dropped, so None never licenses any feature.
                isTrial = false;
            }

            bool isLicensed = false;
            switch (feature)
            {
                case SecurityFeature.ConfigAndEnforcement:
                    if (edition == BtEdition.Enterprise
                        || edition == BtEdition.Automation
                        || isTrial)
                    {
                        isLicensed = true;
                    }
                    break;

                case SecurityFeature.Logging:
                case SecurityFeature.DigitalSignatures:
                    // Unlike configuration and enforcement, Automation does not qualify here, but
                    // a valid trial does.
                    if (edition == BtEdition.Enterprise
                        || isTrial)
                    {
                        isLicensed = true;
                    }
                    break;

                case SecurityFeature.Encryption:
                    if (edition == BtEdition.Enterprise
                        || edition == BtEdition.Automation)
                    {
                        // Trials are excluded even on Enterprise or Automation, so encryption is
                        // the one feature a trial never grants.
                        if (!isTrial)
                        {
                            isLicensed = true;
                        }
                    }
                    break;
            }

            // Feature values not listed in the switch fall through and return false.
            return isLicensed;
        }

        #region Support

        private static void AdjustEditionAndTrial(ref BtEdition edition, ref bool isTrial)
        {
            // The registry is checked even when the caller passes edition and trial explicitly.
            if (BarTenderLicensingRegistryInfo.IsExpiredTrial)
            {
                // treat as an unlicensed edition
                edition = BtEdition.None;
                isTrial = false;
            }
        }

        #endregion
    }
}
