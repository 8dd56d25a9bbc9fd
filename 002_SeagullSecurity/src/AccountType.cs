/*
 * Enumerates three account kinds: group, user and computer.
 */
namespace Seagull.Security
{
    public enum AccountType
     {
         Group,
         User,
         Computer
     }
}
