using System.Linq;
using System.Text;

namespace JalviRia
{
    static class Validater
    {
        /// <summary>True for a non-empty text of the digits 0-9 alone.</summary>
        internal static bool Numbers(string text)
        {
            return !string.IsNullOrEmpty(text) && text.All(c => c >= '0' && c <= '9');
        }

        /// <summary>True when the text is already an MD5 hash: 32 hex digits.</summary>
        internal static bool MD5(string text)
        {
            return text != null && text.Length == 32 && text.All(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'));
        }

        /// <summary>MD5 of the UTF-8 text as hex.</summary>
        internal static string CalculateMD5Hash(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }
    }
}
