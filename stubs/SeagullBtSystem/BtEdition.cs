// Stand-in for Seagull.BtSystem.Support.BtEdition (the BarTender editions, worst to best).
namespace Seagull.BtSystem.Support
{
    public enum BtEdition
    {
        None,
        ExpiredDemo,
        UltraLite,
        Basic,
        Professional,
        Automation,
        AutomationEdition,
        Enterprise,
        EnterpriseAutomation
    }
}
