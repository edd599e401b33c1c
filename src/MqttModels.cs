/*
 * Plain serializable data: Message carries a received MQTT payload with its topic, and
 * MqttConfigResponse holds broker connection settings.
 */
using System;

[Serializable]
public class Message
{
    public string Sender;
    public string Text;
    public string Topic;
    public string Type;
}

[Serializable]
public class MqttConfigResponse
{
    public string broker;
    public int port;
    public string username;
    public string password;
    public string clientId;
    public int expiration;
}
