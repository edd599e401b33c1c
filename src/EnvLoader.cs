/*
 * Turns KEY=value text into process environment variables that Env later reads. The text comes
 * either from a Unity TextAsset decrypted with AES using the fixed Key and IV, or from a plain
 * file on disk. Both paths end in ParseAndSetEnv, so loading must finish before any Env property
 * is read.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System;

public static class EnvLoader
{
    /// <summary>
    /// Aes accepts only 16-, 24- or 32-byte keys and a 16-byte IV, and other lengths throw when
    /// assigned in DecryptAES.
    /// </summary>
    private static readonly byte[] Key = System.Text.Encoding.UTF8.GetBytes("YOUR_32_BYTE_AES_KEY_GOES_HERE!!");
    private static readonly byte[] IV = System.Text.Encoding.UTF8.GetBytes("YOUR_16_BYTE_IV!");

    public static void LoadEncryptedEnvFromResources(TextAsset encryptedFile)
    {
        if (encryptedFile == null)
        {
            Debug.LogError("[EnvLoader] encrypted.bytes not found in Resources.");
            return;
        }
        byte[] encryptedBytes = encryptedFile.bytes;
        string content = DecryptAES(encryptedBytes, Key, IV);
        ParseAndSetEnv(content);
    }
    
      /// <summary>
      /// Uses the Aes defaults, CBC with PKCS7 padding; a wrong key or damaged data typically
      /// throws CryptographicException while reading, and nothing here catches it.
      /// </summary>
      private static string DecryptAES(byte[] encrypted, byte[] key, byte[] iv)
    {
        using (var aes = Aes.Create())
        {
            aes.Key = key;
            aes.IV = iv;
            using (MemoryStream ms = new MemoryStream(encrypted))
            using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
            using (StreamReader sr = new StreamReader(cs))
                return sr.ReadToEnd();
        }
    }

    public static void ParseAndSetEnv(string content)
    {
        // Splitting on both '\n' and '\r' with empty entries removed handles LF and CRLF alike;
        // only a '#' in the first column marks a comment.
        foreach (var line in content.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                continue;
            int idx = line.IndexOf('=');
            if (idx != -1)
            {
                string key = line.Substring(0, idx).Trim();
                // Only the first '=' splits, so "A=b=c" gives key "A" and value "b=c"; lines
                // without '=' are skipped.
                string value = line.Substring(idx + 1).Trim();
                // A repeated key keeps its last value, an empty value deletes the variable, and an
                // empty key throws.
                Environment.SetEnvironmentVariable(key, value);
            }
        }
    }
    
    public static void LoadPlainEnvFile(string filePath)
    {
        // A missing file is ignored silently, leaving earlier values in place.
        if (!File.Exists(filePath))
            return;
        var lines = File.ReadAllLines(filePath);
        ParseAndSetEnv(string.Join("\n", lines));
    }
}
