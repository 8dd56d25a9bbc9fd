// Stand-in for Seagull.BtSystem.Licensing (refreshes the licence information; see BarTenderLicensingRegistryInfo).
namespace Seagull.BtSystem
{
    public static class Licensing
    {
        public static void Refresh()
        {
            Support.BarTenderLicensingRegistryInfo.Read();
        }
    }
}
