namespace Seagull.Security.SecurityCenter.Licensing
{
    using System;

    /// <summary>
    /// The BarTender editions as flags, from worst to best.
    /// </summary>
    [Flags]
    public enum BarTenderEditions
    {
        None = 0,
        Trial = 0x1,
        ExpiredTrial = 0x2,
        UltraLite = 0x4,
        Basic = 0x8,
        Pro = 0x10,
        AutomationEdition = 0x20,
        EnterpriseAutomationEdition = 0x40
    }
}
