using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml.Serialization;
using Seagull.Framework.Utility;

namespace Seagull.Framework.Encryption
{
    /// <summary>
    /// A secret string (e.g. a password) kept encrypted in memory; <see cref="Value"/> gives it in clear.
    /// </summary>
    [Serializable]
    public class EncryptedString
    {
        [NonSerialized]
        private SecureString _secure = new SecureString();

        public EncryptedString()
        {
        }

        public EncryptedString(string value)
        {
            Value = value;
        }

        /// <summary>The secret in clear text (never null).</summary>
        [XmlIgnore]
        public string Value
        {
            get
            {
                if (_secure == null || _secure.Length == 0) return string.Empty;
                IntPtr ptr = Marshal.SecureStringToBSTR(_secure);
                try { return Marshal.PtrToStringBSTR(ptr); }
                finally { Marshal.ZeroFreeBSTR(ptr); }
            }
            set
            {
                var secure = new SecureString();
                foreach (char c in value ?? string.Empty) secure.AppendChar(c);
                secure.MakeReadOnly();
                _secure = secure;
            }
        }

        /// <summary>The secret encrypted (<see cref="Base64Encryptor"/>), as documents keep it.</summary>
        [XmlText]
        public string EncryptedValue
        {
            get { return Value.Length == 0 ? string.Empty : Base64Encryptor.Encrypt(Value); }
            set { Value = string.IsNullOrEmpty(value) ? null : Base64Encryptor.Decrypt(value); }
        }

        /// <summary>The secret as a <see cref="SecureString"/>.</summary>
        [XmlIgnore]
        public SecureString SecureValue
        {
            get { return _secure ?? (_secure = new SecureString()); }
        }
    }
}
