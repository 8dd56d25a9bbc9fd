// Stand-in for Seagull.Security.CLRImpersonate (tells whether the thread already runs under an outside
// impersonation). No thread here carries an impersonation token, so a second impersonation never fails.
namespace Seagull.Security
{
    public static class CLRImpersonate
    {
        public static bool WillFailToDoubleImpersonate()
        {
            return false;
        }

        public static void ForceDiscardExternalImpersonation()
        {
        }
    }
}
