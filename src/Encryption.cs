/*
 * Encrypts and decrypts strings with AES, taking the key and IV from a SHA-512 hash of a constant,
 * the processor id and the baseboard serial number. A value encrypted on one machine therefore
 * decrypts only where the same hardware values are reported. Encrypt returns Base64 text; Decrypt
 * reverses it and returns null when the text is not Base64 or does not decrypt with this machine's
 * key.
 */
namespace SeldaTia
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    using System.Management;

    // AES needs only to adequately protect storing the Web Access code on the client.
    // A hardware ID feeds the SHA hashing algorithm, which yields the AES IV & Key.
    internal static class Encryption
    {
        /// <summary>
        /// Mixed into the hashed identity ahead of the hardware values.
        /// </summary>
        private const string privateKey = "PLACEHOLDER_PRIVATE_KEY";

        internal static string Encrypt(string input)
        {
            // A fresh AES object comes from getHardwareKey on every call and is disposed here.
            using (AesManaged providerAes = getHardwareKey())
            {
                byte[] cypherInput = Encoding.UTF8.GetBytes(input);
                byte[] cypherOutput = providerAes.CreateEncryptor().TransformFinalBlock(cypherInput, 0, cypherInput.Length);
                return Convert.ToBase64String(cypherOutput); // Base64 is 33% overhead but UTF8 is inappropriate
            }
        }

        /// <summary>
        /// A changed processor id or board serial gives a different key, which normally surfaces as
        /// a CryptographicException on padding and so as a null result.
        /// </summary>
        internal static string Decrypt(string input)
        {
            try
            {
                using (AesManaged providerAes = getHardwareKey())
                {
                    byte[] cypherInput = Convert.FromBase64String(input);
                    byte[] cypherOutput = providerAes.CreateDecryptor().TransformFinalBlock(cypherInput, 0, cypherInput.Length);
                    return Encoding.UTF8.GetString(cypherOutput);
                }
            }
            catch (System.FormatException ex)
            {
                Logging.Entry(ex.ToString());
                return null;
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                Logging.Entry(ex.ToString());
                return null;
            }
        }

        private static AesManaged getHardwareKey()
        {
            // A lookup that returns null adds nothing to the string, so the key is still built,
            // just from fewer values.
            string identity = privateKey + "  " + GetManagementInfo("Win32_processor", "ProcessorId") + "  " + GetManagementInfo("Win32_BaseBoard", "SerialNumber");
            using (SHA512Managed provider = new SHA512Managed())
            {
                byte[] i = Encoding.UTF8.GetBytes(identity);
                // SHA-512 gives 64 bytes. With AesManaged defaults, bytes 0 to 15 become the
                // 16-byte IV and bytes 16 to 47 the 32-byte key, and the last 16 bytes are unused.
                byte[] hash = provider.ComputeHash(i);

                AesManaged providerAes = new AesManaged();
                byte[] iv = new byte[providerAes.IV.Length];
                Buffer.BlockCopy(hash, 0, iv, 0, providerAes.IV.Length);
                providerAes.IV = iv;
                byte[] key = new byte[providerAes.Key.Length];
                Buffer.BlockCopy(hash, providerAes.IV.Length, key, 0, providerAes.Key.Length);
                providerAes.Key = key;
                return providerAes;
            }
        }

        /// <summary>
        /// Runs a WMI query and returns the field of the first instance found as text, or null when
        /// there is no instance or any error occurs, including a null field value.
        /// </summary>
        private static string GetManagementInfo(string table, string field)
        {
            try
            {
                using (ManagementObjectSearcher query = new ManagementObjectSearcher("Select " + field + " From " + table))
                {
                    using (ManagementObjectCollection queryCollection = query.Get())
                    {
                        foreach (ManagementObject mo in queryCollection)
                        {
                            return mo[field].ToString();
                        }

                        return null; // Not found
                    }
                }
            }
            catch (Exception)
            {
                return null; // Unable to process request
            }
        }
    }
}
