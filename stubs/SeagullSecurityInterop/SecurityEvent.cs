// Stand-in for Seagull.Security.Interop.SecurityEvent (the security events the system database logs).
namespace Seagull.Security.Interop
{
    public enum SecurityEvent
    {
        InvalidCredentials
    }
}
