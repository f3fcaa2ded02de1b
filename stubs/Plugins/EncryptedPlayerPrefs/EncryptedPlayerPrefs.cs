// Stand-in for the EncryptedPlayerPrefs script: values kept in PlayerPrefs beside a check value (MD5 of the key,
// the value and the keys), so a value changed outside reads as its default. Values are not encrypted.
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class EncryptedPlayerPrefs
{
    public static string[] keys;

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.SetString(CheckKey(key), Check(key, value.ToString()));
    }

    public static int GetInt(string key)
    {
        return GetInt(key, 0);
    }

    public static int GetInt(string key, int defaultValue)
    {
        if (!PlayerPrefs.HasKey(key))
            return defaultValue;
        int value = PlayerPrefs.GetInt(key);
        return IsValid(key, value.ToString()) ? value : defaultValue;
    }

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
        PlayerPrefs.SetString(CheckKey(key), Check(key, value));
    }

    public static string GetString(string key, string defaultValue)
    {
        if (!PlayerPrefs.HasKey(key))
            return defaultValue;
        string value = PlayerPrefs.GetString(key);
        return IsValid(key, value) ? value : defaultValue;
    }

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(key);
        PlayerPrefs.DeleteKey(CheckKey(key));
    }

    private static bool IsValid(string key, string value)
    {
        return PlayerPrefs.GetString(CheckKey(key)) == Check(key, value);
    }

    private static string CheckKey(string key)
    {
        return key + "_check";
    }

    private static string Check(string key, string value)
    {
        string text = key + value + (keys == null ? string.Empty : string.Join(string.Empty, keys));
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text));
        StringBuilder hex = new StringBuilder();
        foreach (byte b in hash)
            hex.Append(b.ToString("x2"));
        return hex.ToString();
    }
}
