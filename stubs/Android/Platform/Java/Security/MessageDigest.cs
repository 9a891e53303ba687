// Stand-in: java.security.MessageDigest with a real SHA-256 digest.
using System.Security.Cryptography;

namespace Java.Security
{
    public sealed class MessageDigest : Java.Lang.Object
    {
        private readonly IncrementalHash _hash;

        private MessageDigest(HashAlgorithmName algorithm)
        {
            _hash = IncrementalHash.CreateHash(algorithm);
        }

        public static MessageDigest GetInstance(string algorithm) => algorithm.ToUpperInvariant() switch
        {
            "SHA-256" => new MessageDigest(HashAlgorithmName.SHA256),
            _ => throw new NoSuchAlgorithmException($"{algorithm} MessageDigest not available"),
        };

        /// <summary>
        /// This stub ignores a null input, whereas Java's MessageDigest throws
        /// NullPointerException.
        /// </summary>
        public void Update(byte[]? input)
        {
            if (input is not null)
            {
                _hash.AppendData(input);
            }
        }

        /// <summary>The digest of all updates; the digest starts over.</summary>
        public byte[] Digest() => _hash.GetHashAndReset();
    }

    public class NoSuchAlgorithmException : Java.Lang.Exception
    {
        public NoSuchAlgorithmException(string? message) : base(message)
        {
        }
    }
}
