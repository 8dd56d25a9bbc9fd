/*
 * Checks edition-based licensing of the security features, the permission answers given when
 * nothing is licensed, and the mapping and ordering of BarTender editions.
 */
using System;
using System.Collections.Generic;
using Seagull.BtSystem.Support;
using Seagull.Security;
using Seagull.Security.SecurityCenter;
using Seagull.Security.SecurityCenter.Licensing;
using Xunit;
using Feature = Seagull.Security.SecurityFeatureLicensing.SecurityFeature;

namespace Seagull.Tests.Security
{
    public class LicensingTests
    {
        [Fact]
        public void Security_WithTheLicenceRefused_AnswersAsUnlicensed()
        {
            // Reloads the edition data first, so the answers below reflect the current licence
            // state.
            SecurityManager.Instance.RefreshEditionInformation();
            // Every feature of the enum is checked, so any new feature must also come out
            // unlicensed here.
            foreach (Feature feature in Enum.GetValues(typeof(Feature)))
                Assert.False(SecurityFeatureLicensing.IsFeatureLicensed(feature));

            // without a licence SecurityManager enforces nothing: every permission is granted, as the code does
            var permissions = new List<SecurityPermission> { SecurityPermission.BarTender_Run, SecurityPermission.AdminConsole_AdministerSecurity };
            // Every permission asked for comes back granted: the lists are returned whole.
            Assert.True(SecurityManager.Instance.HasPermission(SecurityPermission.BarTender_SaveFormat));
            Assert.Equal(permissions, SecurityManager.Instance.HasPermissions(permissions));
            Assert.Equal(permissions, SecurityManager.Instance.UserHasPermissions("nobody", false, permissions));
            Assert.True(SecurityManager.Instance.HasPotentialPermission(SecurityPermission.ViewArchive, true));
        }

        /// <summary>
        /// For example, Automation licenses only configuration and encryption. Professional gets
        /// nothing unless on trial, and then everything but encryption. None gets nothing even on
        /// trial.
        /// </summary>
        [Theory]
        [InlineData(BtEdition.Enterprise, false, true, true, true, true)]
        [InlineData(BtEdition.Automation, false, true, false, false, true)]
        [InlineData(BtEdition.Professional, false, false, false, false, false)]
        [InlineData(BtEdition.Professional, true, true, true, true, false)]
        [InlineData(BtEdition.None, true, false, false, false, false)]
        public void FeatureLicensing_FollowsTheEditionRules(BtEdition edition, bool trial, bool config, bool logging, bool signatures, bool encryption)
        {
            Assert.Equal(config, SecurityFeatureLicensing.IsFeatureLicensed(Feature.ConfigAndEnforcement, edition, trial));
            Assert.Equal(logging, SecurityFeatureLicensing.IsFeatureLicensed(Feature.Logging, edition, trial));
            Assert.Equal(signatures, SecurityFeatureLicensing.IsFeatureLicensed(Feature.DigitalSignatures, edition, trial));
            Assert.Equal(encryption, SecurityFeatureLicensing.IsFeatureLicensed(Feature.Encryption, edition, trial));
        }

        [Fact]
        public void Editions_MapAndOrderFromWorstToBest()
        {
            // The trial flag maps Enterprise to Trial. Without it Enterprise maps to None, while
            // Professional maps to Pro.
            Assert.Equal(BarTenderEditions.Trial, BtEdition.Enterprise.BtEditionToBarTenderEditions(true));
            Assert.Equal(BarTenderEditions.Pro, BtEdition.Professional.BtEditionToBarTenderEditions());
            Assert.Equal(BarTenderEditions.None, BtEdition.Enterprise.BtEditionToBarTenderEditions());
            // OrAbove combines the flags of Pro and every edition above it.
            Assert.Equal(BarTenderEditions.Pro | BarTenderEditions.AutomationEdition | BarTenderEditions.EnterpriseAutomationEdition,
                BarTenderEditions.Pro.OrAbove());
            // Only None and Trial rank below ExpiredTrial.
            Assert.Equal(BarTenderEditions.None | BarTenderEditions.Trial, BarTenderEditions.ExpiredTrial.Below());
        }
    }
}
