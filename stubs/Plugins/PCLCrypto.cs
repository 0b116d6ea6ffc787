// Stand-in for PCLCrypto: the hash algorithm provider StringExtensions opens, computed with System.Security.Cryptography.
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum HashAlgorithm
    {
        Sha256
    }

    public static class WinRTCrypto
    {
        public static HashAlgorithmProviderFactory HashAlgorithmProvider { get; } = new HashAlgorithmProviderFactory();
    }

    public class HashAlgorithmProviderFactory
    {
        // Sha256 is the only algorithm the app opens.
        public HashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm)
        {
            return new HashAlgorithmProvider();
        }
    }

    public class HashAlgorithmProvider
    {
        public byte[] HashData(byte[] data)
        {
            using (var sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(data);
            }
        }
    }
}
