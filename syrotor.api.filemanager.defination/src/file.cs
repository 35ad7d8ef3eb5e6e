/*
 * Carries one file's folder, name, raw bytes and creation time. Unset data and creation time are
 * skipped when serialized, and GetSHA1BytesHash turns the bytes into a lowercase hex SHA-1
 * fingerprint.
 */
using System;
using System.Security.Cryptography;

namespace syrotor.api.filemanager.defination
{
    public class File
    {
        public File()
        {

        }
        
        public string folder { get; set; }
        public string name { get; set; }
        public byte[] data { get; set; }
        public DateTime created { get; set; }

        /*
         * Methods
         */

        public bool ShouldSerializecreated()
        {
            // An unassigned DateTime equals MinValue, so a created value that was never set is not
            // written.
            return (created > DateTime.MinValue);
        }

        public bool ShouldSerializedata()
        {
            return (data != null && data.Length > 0);
        }

        public string GetSHA1BytesHash()
        {
            // Null or empty data gives an empty string, not the hash of zero bytes.
            if (!ShouldSerializedata()) return "";

            String computeSHA1HashStr = string.Empty;
            using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
            {
                foreach (byte hashByte in sha1.ComputeHash(data))
                {
                    // Each byte becomes two lowercase hex digits, e.g. 0x0A gives "0a", so the
                    // 20-byte digest yields 40 characters.
                    computeSHA1HashStr += hashByte.ToString("x2");
                }
            }
            return computeSHA1HashStr;
        }
    }
}
