/*
 * Hashes a string's UTF-8 bytes with MD5 and returns the digest as 32 lowercase hex characters.
 */
using UnityEngine;
using System.Security.Cryptography;

public class MD5Hasher {
	
	public MD5Hasher()
	{
	}

    public static string Hash(string input)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));

            System.Text.StringBuilder hashsb = new System.Text.StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "x2" writes each byte as two zero-padded lowercase hex digits, so 10 becomes
                // "0a".
                hashsb.Append(hash[i].ToString("x2"));
            }
            return hashsb.ToString();
        }
    }
}
