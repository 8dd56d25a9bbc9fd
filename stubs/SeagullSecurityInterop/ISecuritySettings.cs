// Stand-in for Seagull.Security.Interop.ISecuritySettings (the BarTender system service's security contract).
namespace Seagull.Security.Interop
{
    public interface ISecuritySettings
    {
        /// <summary>The effective rights of a user (by name or SID) against an access list from SecurityBase.GetACL2.</summary>
        uint GetEffectiveRightsForUser(string name, bool isSID, string acl);
    }
}
