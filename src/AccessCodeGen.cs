/*
 * Builds a random access code from 16 cryptographically random bytes, written as 32 uppercase hex
 * digits in eight dash-separated groups of four.
 */
namespace SeldaTia
{
    using System;
    using System.Security.Cryptography;

    internal static class AccessCodeGen
    {
        internal static string GenerateAccessCode()
        {
            RNGCryptoServiceProvider crypto = new RNGCryptoServiceProvider();
            byte[] bits = new byte[128 / 8]; // 128 bits are converted 16 bytes
            crypto.GetBytes(bits);
            crypto.Dispose();
            // Each Insert lengthens the string by one, so the positions step by 5 rather than 4,
            // giving XXXX-XXXX-XXXX-XXXX-XXXX-XXXX-XXXX-XXXX, 39 characters long.
            return BitConverter.ToString(bits).Replace("-", String.Empty).
                Insert(4, "-").
                Insert(9, "-").
                Insert(14, "-").
                Insert(19, "-").
                Insert(24, "-").
                Insert(29, "-").
                Insert(34, "-");
        }
    }
}
