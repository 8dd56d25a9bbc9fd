/*
 * Holds a named key with its creation date and algorithm as plain settable properties.
 */
namespace Seagull.Security
{
    using System;

    public class EncryptionKey
    {
        public EncryptionKey(string encryptionKeyName, DateTime creationDate, byte[] key,
            EncryptionAlgorithm algorithm)
        {
            EncryptionKeyName = encryptionKeyName;
            CreationDate = creationDate;
            // The caller's array is stored by reference, so later changes to that array show
            // through Key.
            Key = key;
            Algorithm = algorithm;
        }

        private EncryptionAlgorithm _algorithm;
        public EncryptionAlgorithm Algorithm
        {
            get { return _algorithm; }
            set { _algorithm = value; }
        }

        /// <summary>
        /// DateTime.MinValue and an empty name are field defaults, though the constructor
        /// overwrites both.
        /// </summary>
        private DateTime _creationDate =  DateTime.MinValue;
        public DateTime CreationDate
        {
            get { return _creationDate; }
            set { _creationDate = value; }
        }

        private string _encryptionKeyName = string.Empty;
        public string EncryptionKeyName
        {
            get { return _encryptionKeyName; }
            set { _encryptionKeyName = value; }
        }

        private byte[] _encryptionKey;
        public byte [] Key
        {
            get { return _encryptionKey; }
            set { _encryptionKey = value; }
        }

        /// <summary>
        /// Key size in bits, e.g. a 32-byte key gives 256; Key must be non-null.
        /// </summary>
        private int KeyLength
        {
            get { return _encryptionKey.Length*8; }
        }
    }
}
