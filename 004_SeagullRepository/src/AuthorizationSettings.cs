using Seagull.Framework.Encryption;

namespace Seagull.Repository
{
    /// <summary>
    /// The credentials a repository is reached with.
    /// </summary>
    public class AuthorizationSettings
    {
        public string UserName { get; set; }

        public EncryptedString Password { get; set; } = new EncryptedString();

        /// <summary>The private key file of a key authentication (SFTP); Password then unlocks it.</summary>
        public string PublicKeyFile { get; set; }
    }
}
