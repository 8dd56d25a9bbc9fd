/*
 * Enumerates the encryption algorithms; AES is the only member.
 */
namespace Seagull.Security
{
    public enum EncryptionAlgorithm
     {
         AES
     }
}
