using System;
using System.Security.Cryptography;
using System.Text;

// Encrypts the save file's text: AES with a fixed key and IV, written as base64
public static class EncryptionHelper
{
    static readonly byte[] KEY = Encoding.UTF8.GetBytes("RCCE-SaveGame-Key-2016-Rollercst");  // 32 bytes
    static readonly byte[] IV = Encoding.UTF8.GetBytes("RCCE-SaveGame-IV");                   // 16 bytes

    public static string Encrypt(string text)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = KEY;
            aes.IV = IV;
            byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }
    }

    // The text back, or an empty string if it isn't something Encrypt wrote
    public static string Decrypt(string text)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        try
        {
            byte[] cipher = Convert.FromBase64String(text.Trim());
            using (Aes aes = Aes.Create())
            {
                aes.Key = KEY;
                aes.IV = IV;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }
}
