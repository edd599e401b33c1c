/*
 * Holds MQTT broker credentials and stores them as JSON in PlayerPrefs through Newtonsoft, under
 * the key MqttSettings.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[System.Serializable]
public class MqttSettings
{
    #region Properties

    public string Broker { get; set; }
    public int Port { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string ClientId { get; set; }
    public int Expiration { get; set; }
    public static string PlayerPrefsKey => nameof(MqttSettings);

    #endregion

    #region Serialization

    public void Write()
    {
        // Newtonsoft serializes the public properties, Password included, into the stored string.
        var json = JsonConvert.SerializeObject(this);
        PlayerPrefs.SetString(PlayerPrefsKey, json);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Ignores this instance's own values and returns a new object from storage, or null when
    /// nothing has been written.
    /// </summary>
    public MqttSettings Read()
    {
        if (PlayerPrefs.HasKey(PlayerPrefsKey))
            return FromJson(PlayerPrefs.GetString(PlayerPrefsKey));

        return null;
    }

    public static MqttSettings FromJson(string json)
    {
        // JSON keys with no matching property are skipped rather than raising an error.
        var serializerSettings = new JsonSerializerSettings()
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };

        return JsonConvert.DeserializeObject<MqttSettings>(json, serializerSettings);
    }
    #endregion
}
