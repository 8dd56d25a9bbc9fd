// Stand-in for SecureBlackbox's SBSSHKeyStorage and SBSSHCommon (SSH keys, key storages, host key validation), used by
// the SFTP client stand-in that hands on to SSH.NET.
using System;
using System.Collections.Generic;
using System.IO;

namespace SBSSHKeyStorage
{
    /// <summary>An SSH key: a private key loaded from a file, or a server's host key.</summary>
    public class TElSSHKey
    {
        internal Renci.SshNet.PrivateKeyFile PrivateKey { get; private set; }

        /// <summary>Loads an OpenSSH/PEM private key; 0 on success, else an error code.</summary>
        public int LoadPrivateKey(string fileName, string passphrase)
        {
            if (!File.Exists(fileName)) return 1;
            try
            {
                PrivateKey = string.IsNullOrEmpty(passphrase) ? new Renci.SshNet.PrivateKeyFile(fileName) : new Renci.SshNet.PrivateKeyFile(fileName, passphrase);
                return 0;
            }
            catch (Exception)
            {
                return 2;
            }
        }
    }

    public class TElSSHCustomKeyStorage
    {
        internal readonly List<TElSSHKey> Keys = new List<TElSSHKey>();

        public int Add(TElSSHKey key)
        {
            Keys.Add(key);
            return Keys.Count - 1;
        }
    }

    public class TElSSHMemoryKeyStorage : TElSSHCustomKeyStorage
    {
    }
}

namespace SBSSHCommon
{
    /// <summary>Asks whether the server's host key is to be trusted.</summary>
    public delegate void TSSHKeyValidateEvent(object Sender, SBSSHKeyStorage.TElSSHKey ServerKey, ref bool Validate);
}
