/*
 * Two masks select the high and low 16 bits of a 32-bit value.
 */
namespace Seagull.Security
{
    static class SecurityMask
    {
        public static readonly uint Application = 0xFFFF0000;
        public static readonly uint Permission = 0x0000FFFF;
    }
}
