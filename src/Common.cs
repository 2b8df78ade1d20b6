using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class Common
{
    public delegate void CallFun();

    public const string GAME_ID = "1";
    /// <summary>
    /// Salt appended to the auth fields before hashing; the server stand-in checks with the same.
    /// </summary>
    public const string MD5_EX = "snowball-auth-salt";
    /// <summary>
    /// Milliseconds between two position sends.
    /// </summary>
    public const int SEND_FRAME_STUB = 100;

    /// <summary>
    /// Server clock in Unix milliseconds, set by the heartbeat.
    /// </summary>
    public static ulong ServerTime;

    public static string UDID
    {
        get { return SystemInfo.deviceUniqueIdentifier; }
    }

    public static string GAME_VERSION
    {
        get { return Application.version; }
    }

    public static ulong Timestamp
    {
        get { return (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
    }

    public static string Md5Hex(string s)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(s));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
