/*
 * Stores a token with its lifetime in seconds and its UTC creation time, persisted as JSON in
 * PlayerPrefs through JsonUtility. Expiry checks add the lifetime to the parsed creation time and
 * compare the result with the current UTC clock.
 */
using System;
using System.Globalization;
using UnityEngine;

[Serializable]
public class MqttToken
{
    public string token;
    public int expiration;
    /// <summary>
    /// Kept as a round-trip ISO 8601 string because JsonUtility cannot serialize DateTime.
    /// </summary>
    public string creationTimeUtc;

    public static string PlayerPrefsKey => nameof(MqttToken);

    public MqttToken(string token, int expirationSeconds)
    {
        this.token = token;
        this.expiration = expirationSeconds;
        this.creationTimeUtc = DateTime.UtcNow.ToString("o");
    }

    public void Save()
    {
        string json = JsonUtility.ToJson(this);
        PlayerPrefs.SetString(PlayerPrefsKey, json);
        PlayerPrefs.Save();
    }

    public static MqttToken Load()
    {
        if (PlayerPrefs.HasKey(PlayerPrefsKey))
        {
            string json = PlayerPrefs.GetString(PlayerPrefsKey);
            return JsonUtility.FromJson<MqttToken>(json);
        }
        return null;
    }
    
    public bool IsExpired()
    {
        // A missing creation time, a zero or negative lifetime, or an unparsable string all count
        // as expired.
        if (string.IsNullOrEmpty(creationTimeUtc) || expiration <= 0)
        {
            return true;
        }

        // These flags keep the parsed value in UTC; a token created at T with expiration 3600
        // expires at T plus one hour.
        if (!DateTime.TryParse(creationTimeUtc, null, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime creationTime))
        {
            return true;
        }

        DateTime expirationTime = creationTime.AddSeconds(expiration);
        return DateTime.UtcNow >= expirationTime;
    }

    public TimeSpan GetTimeUntilExpiration()
    {
        if (string.IsNullOrEmpty(creationTimeUtc) || expiration <= 0)
        {
            return TimeSpan.Zero;
        }

        if (!DateTime.TryParse(creationTimeUtc, null, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime creationTime))
        {
            return TimeSpan.Zero;
        }

        DateTime expirationTime = creationTime.AddSeconds(expiration);
        TimeSpan timeRemaining = expirationTime - DateTime.UtcNow;
        
        // Clamped so that an expired token reports zero rather than a negative span.
        return timeRemaining > TimeSpan.Zero ? timeRemaining : TimeSpan.Zero;
    }
}
