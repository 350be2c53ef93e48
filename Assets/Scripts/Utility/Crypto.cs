/*
 * Computes MD5 digests as lowercase hexadecimal text from bytes or UTF-8 text, optionally on a
 * thread-pool thread. The text overload and the async overload both end in the byte overload.
 */
using System.Security.Cryptography;
using System.Text;
using UniRx.Async;

namespace Assets.Scripts.Utility
{
    public static class Crypto
    {
        public static string getMD5(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(data);
                // Each of the 16 digest bytes becomes two hex digits, so a non-null result has 32
                // characters.
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }

                return sb.ToString();
            }
        }

        public static string getMD5(string text)
        {
            // Null text is hashed as empty text instead of returning null.
            return getMD5(Encoding.UTF8.GetBytes(text ?? ""));
        }

        public static async UniTask<string> getMD5Async(byte[] data)
        {
            await UniTask.SwitchToThreadPool();
            return getMD5(data);
        }
    }
}
