/*
 * The licence service's message crypto: AES-CBC (PKCS7) with the key and IV given as text, Base64
 * on the wire, and RSA signature checks against a PEM (SubjectPublicKeyInfo) public key. Keys are
 * the caller's; a key or IV of the wrong length fails, so a check never passes without the real
 * key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace JALVINO.SH.Service.License
{
    public static class SignatureTool
    {
        private static SymmetricAlgorithm CreateAes(string encoding, string key, string iv)
        {
            var enc = Encoding.GetEncoding(encoding);
            var aes = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7, BlockSize = 128 };
            aes.Key = enc.GetBytes(key);
            aes.IV = enc.GetBytes(iv);
            return aes;
        }

        public static string AESEncrypt(string text, string encoding, string key, string iv)
        {
            using (var aes = CreateAes(encoding, key, iv))
            using (var transform = aes.CreateEncryptor())
            {
                var plain = Encoding.GetEncoding(encoding).GetBytes(text ?? string.Empty);
                return Convert.ToBase64String(transform.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static string AESDecrypt(string base64, string encoding, string key, string iv)
        {
            using (var aes = CreateAes(encoding, key, iv))
            using (var transform = aes.CreateDecryptor())
            {
                var cipher = Convert.FromBase64String(base64 ?? string.Empty);
                return Encoding.GetEncoding(encoding).GetString(transform.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        /// <summary>Checks a Base64 RSA signature of content (hash "SHA1", "SHA256", ...).</summary>
        public static bool RSACheckContent(string content, string sign, string publicKeyPem, string encoding, string hashAlgorithm)
        {
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(ReadPublicKey(publicKeyPem));
                    var data = Encoding.GetEncoding(encoding).GetBytes(content ?? string.Empty);
                    return rsa.VerifyData(data, CryptoConfig.MapNameToOID(hashAlgorithm), Convert.FromBase64String(sign ?? string.Empty));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("许可签名校验失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>Modulus and exponent from a PEM SubjectPublicKeyInfo (DER: SEQ{SEQ{oid,null}, BITSTRING{SEQ{INT n, INT e}}}).</summary>
        private static RSAParameters ReadPublicKey(string pem)
        {
            var base64 = pem.Replace("-----BEGIN PUBLIC KEY-----", "").Replace("-----END PUBLIC KEY-----", "")
                .Replace("\r", "").Replace("\n", "").Trim();
            using (var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(base64))))
            {
                ReadHeader(reader, 0x30);                       // SubjectPublicKeyInfo
                reader.ReadBytes(ReadHeader(reader, 0x30));      // AlgorithmIdentifier
                ReadHeader(reader, 0x03);                       // BIT STRING
                reader.ReadByte();                              // unused bits
                ReadHeader(reader, 0x30);                       // RSAPublicKey
                var modulus = TrimZero(reader.ReadBytes(ReadHeader(reader, 0x02)));
                var exponent = TrimZero(reader.ReadBytes(ReadHeader(reader, 0x02)));
                return new RSAParameters { Modulus = modulus, Exponent = exponent };
            }
        }

        private static int ReadHeader(BinaryReader reader, byte tag)
        {
            if (reader.ReadByte() != tag) throw new CryptographicException("公钥格式不正确。");
            int length = reader.ReadByte();
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++) length = (length << 8) | reader.ReadByte();
            }
            return length;
        }

        private static byte[] TrimZero(byte[] value)
        {
            int i = 0;
            while (i < value.Length - 1 && value[i] == 0) i++;
            var result = new byte[value.Length - i];
            Array.Copy(value, i, result, 0, result.Length);
            return result;
        }
    }
}
