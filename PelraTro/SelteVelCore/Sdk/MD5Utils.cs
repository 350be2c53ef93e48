/*
 * Hashes UTF-8 text: MD5 is returned as Base64, and SHA-256 as raw bytes or as an uppercase hex
 * string.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace PelraTro.SelteVelCore.Sdk {
    public class MD5Utils {

        public static string GetHash(string input)
        {
            // Use input string to calculate MD5 hash
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
            // MD5 yields 16 bytes, which Base64 turns into a 24-character string ending in two
            // padding signs.
            byte[] hashBytes = md5.ComputeHash(inputBytes);


            return Convert.ToBase64String(hashBytes); // Return the Base64 string
        }

        public static byte[] GetHashSHA256(string inputString)
        {
            using (HashAlgorithm algorithm = SHA256.Create())
                return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }

        public static string GetHashSHA256String(string inputString) {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in GetHashSHA256(inputString)) {
                // Each byte becomes two uppercase hex digits (10 gives 0A), so the 32-byte hash
                // gives 64 characters.
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
