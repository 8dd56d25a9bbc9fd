/*
 * Checks the display names of applications and permissions, how a permission packs an application
 * together with a bit, the default permissions and the permissions that administering implies.
 */
using System.Linq;
using Seagull.Security;
using Xunit;

namespace Seagull.Tests.Security
{
    public class PermissionMetadataTests
    {
        [Fact]
        public void Names_ComeFromTheResources()
        {
            Assert.Equal("BarTender", SecurityManager.ApplicationNames[SecurityApplication.BarTender]);
            Assert.Equal("File States", SecurityManager.SecurityApplicationText(SecurityApplication.Librarian_FileStates));
            // None has no entry in the name table, so lookups must not expect one.
            Assert.False(SecurityManager.ApplicationNames.ContainsKey(SecurityApplication.None));
            Assert.Equal("Run BTXML Script", SecurityManager.PermissionNames[SecurityPermission.BarTender_RunXMLScript]);
            Assert.Equal("Run", SecurityManager.SecurityPermissionText(SecurityPermission.HistoryExplorer_Run));
            Assert.Equal("Print Unpublished Documents", SecurityManager.SecurityPermissionText(SecurityPermission.ViewArchive));
            // Given a permission, SecurityApplicationText returns the name of the application that
            // owns it.
            Assert.Equal("History Explorer", SecurityManager.SecurityApplicationText(SecurityPermission.HistoryExplorer_Reprint));
        }

        [Fact]
        public void Permissions_PackApplicationAndBit()
        {
            SecurityPermission[] adminConsole = SecurityManager.GetAllPermissionsForApplication(SecurityApplication.AdminConsole);
            Assert.Equal(5, adminConsole.Length);
            // The five bits OR to 31 = 0b11111, so each of bits 1, 2, 4, 8 and 16 is used exactly
            // once.
            Assert.Equal(31u, adminConsole.Aggregate(0u, (bits, permission) => bits | SecurityManager.GetPermissionBit(permission)));
            Assert.Equal(SecurityApplication.AdminConsole, SecurityManager.GetSecurityApplication(SecurityPermission.AdminConsole_AdministerIntegrations));
            Assert.Equal(SecurityPermission.AdminConsole_AdministerIntegrations, SecurityManager.GetSecurityPermission(SecurityApplication.AdminConsole, 4));
            // NoPermission belongs to no application.
            Assert.Equal(SecurityApplication.None, SecurityManager.GetSecurityApplication(SecurityPermission.NoPermission));
        }

        [Fact]
        public void Defaults_GrantAllButAdministering_AndAdministerImpliesTheRest()
        {
            // AdminConsole's default is 1: only its lowest bit is granted.
            Assert.Equal(1u, SecurityManager.GetDefaultApplicationPermissions(SecurityApplication.AdminConsole));
            uint bartender = SecurityManager.GetDefaultApplicationPermissions(SecurityApplication.BarTender);
            // The administer bit is held back from the defaults while other permissions such as
            // ModifyGlobalDataFields are granted.
            Assert.Equal(0u, bartender & SecurityManager.GetPermissionBit(SecurityPermission.BarTender_Administer));
            Assert.NotEqual(0u, bartender & SecurityManager.GetPermissionBit(SecurityPermission.BarTender_ModifyGlobalDataFields));

            SecurityPermission[] implied = SecurityManager.ImpliedPermissions(SecurityPermission.Librarian_Administer);
            Assert.Equal(5, implied.Length);
            Assert.Contains(SecurityPermission.Librarian_FullFileControl, implied);
            // A permission that implies nothing gives null, not an empty array.
            Assert.Null(SecurityManager.ImpliedPermissions(SecurityPermission.Librarian_Run));
        }
    }
}
