/*
 * Brings up the MQTT connection at startup. Start builds the command topic from the device MAC
 * address, InitMQTT collects the topics, and ConnectMqtt asks the API for broker credentials
 * through a polling coroutine, retrying every 5 s after any failure. On success, the settings and
 * topics go to MqttNetService, which is initialized. Its connect event leads to a delayed test
 * publish, and its message event is routed to CommandManager. The credentials' timeout also
 * becomes Settings.ConnectionTimeout, which ConnectionMonitor uses as its lock threshold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MQTTnet.Client;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class MQTTManager : MonoBehaviour
{
    /// <summary>
    /// Filled and written only by RequestMqttCredentialsRenvaRia; the coroutine path builds a fresh
    /// settings object instead.
    /// </summary>
    private MqttSettings MqttSettings = new();
    private string _publishTopic;
    private string _subscribeTopic;
    private string _superJackpotTopic;
    private string _localJackpotTopic;

    private List<string> topicList = new List<string>();

    private string[] topics;
    

    void Start()
    {
        List<string> macAddresses = NetworkUtils.GetMacAddresses();
        // With no usable network interface, no topic is built and no connection is attempted.
        if (macAddresses == null || macAddresses.Count == 0)
        {
            Debug.LogWarning("No se encontraron direcciones MAC.");
            return;
        }

        // The topic suffix comes from MacController, not from the list above, which only gates the
        // setup.
        _subscribeTopic = Env.COMMANDS_MQTT_TOPIC + MacController.GetMacAddress();
        InitMQTT();
    }
    
    private void InitMQTT()
    {
        topicList.Add(_subscribeTopic);
                
        // The jackpot topics are added only when non-empty, so the array may hold just the command
        // topic.
        if(!string.IsNullOrEmpty(_superJackpotTopic))
        {
            topicList.Add(_superJackpotTopic);
        }
                
        if(!string.IsNullOrEmpty(_localJackpotTopic))
        {
            topicList.Add(_localJackpotTopic);
        }
        topics = topicList.ToArray();

        // Uses Settings.SlotId; if it is still empty, ConnectMqtt logs and returns without
        // scheduling a retry.
        ConnectMqtt(Settings.SlotId);
    }

    public void ConnectMqtt(string slotId)
    {
        if (MqttNetService.Instance == null)
        {
            Debug.LogError("[MqttTestManager] MqttNetService.Instance no encontrado en escena.");
            return;
        }

        if (string.IsNullOrEmpty(slotId))
        {
            Debug.LogError("[MqttTestManager] SlotId no puede estar vacío.");
            return;
        }

        // Any error, including a timeout, starts a new request for the same slot id 5 s later.
        RequestMqttCredentials(slotId, (settings, error) =>
        {
            if (error != null)
            {
                StartCoroutine(DelayedConnectMqtt(slotId, 5f));
                return;
            }

            MqttNetService.Instance.SetSettings(settings);
            MqttNetService.Instance.topicsToSubscribe = topics;
            MqttNetService.Instance.Init();
            
            // Handlers are attached after Init, once for each successful request, and OnDestroy
            // detaches them.
            MqttNetService.Instance.OnConnected += OnMqttConnected;
            MqttNetService.Instance.OnMessageReceived += OnMqttMessageReceived;
        });
    }
    
    private IEnumerator DelayedConnectMqtt(string slotId, float delay)
    {
        yield return new WaitForSeconds(delay);
        ConnectMqtt(slotId);
    }

    private void RequestMqttCredentials(string idSlot, Action<MqttSettings, string> onComplete)
    {
        StartCoroutine(RequestMqttCredentialsCoroutine(idSlot, onComplete));
    }

    private IEnumerator RequestMqttCredentialsCoroutine(string idSlot, Action<MqttSettings, string> onComplete)
    {
        // The API callback fills these locals, and the loop below polls isComplete each frame.
        bool isComplete = false;
        MqttSettings resultSettings = null;
        string error = null;
        
        APIHandler.GetMqttCredentials(idSlot, jsonResponse => {
            if (!string.IsNullOrEmpty(jsonResponse))
            {
                try
                {
                    var response = JObject.Parse(jsonResponse);
                    
                    // A missing or false Autorizado field counts as unauthorized. A missing port
                    // or timeout field makes its int cast throw, and the catch turns that into an
                    // error message.
                    if (response["Autorizado"] != null && (bool)response["Autorizado"])
                    {
                        resultSettings = new MqttSettings
                        {
                            Broker = "emqx.broker.example",
                            Port = (int)response["mqttServerPort"],
                            ClientId = idSlot,
                            Username = response["mqttUserName"]?.ToString(),
                            Password = response["mqttPasswd"]?.ToString(),
                            Expiration = (int)response["mqttTimeout"]
                        };
                        // Sets the global disconnection limit that ConnectionMonitor compares
                        // against its count of disconnected seconds.
                        Settings.ConnectionTimeout = resultSettings.Expiration;
                    }
                    else
                    {
                        error = "Dispositivo no autorizado para MQTT";
                    }
                }
                catch (Exception ex)
                {
                    error = $"Error procesando respuesta: {ex.Message}";
                }
            }
            else
            {
                error = "Respuesta vacía del servidor";
            }
            isComplete = true;
        });

        // Time.time is scaled game time, so the 10 s limit stretches under a lower timeScale and
        // never expires while timeScale is zero.
        float startTime = Time.time;
        float timeout = 10f; // Timeout de 10 segundos
        while (!isComplete && Time.time - startTime < timeout)
        {
            yield return null;
        }

        // On timeout the caller gets only the error, and ConnectMqtt then schedules another
        // attempt.
        if (!isComplete)
        {
            onComplete?.Invoke(null, "Timeout al obtener credenciales MQTT");
            yield break;
        }

        if (resultSettings != null)
        {
            // Persists the credentials under the MqttSettings PlayerPrefs key before reporting
            // success.
            resultSettings.Write();
            onComplete?.Invoke(resultSettings, null);
        }
        else
        {
            onComplete?.Invoke(null, error ?? "Error desconocido al obtener credenciales");
        }
    }
    
    /// <summary>
    /// Alternative credential request. It maps the API response into MqttConfigResponse with
    /// JsonUtility, fills the MqttSettings field, persists it and reports it, without the timeout
    /// or the authorization check of the coroutine path.
    /// </summary>
    public void RequestMqttCredentialsRenvaRia(string slotId, Action<MqttSettings, string> onResult)
    {
        APIHandler.GetMqttCredentials(slotId, (response) =>
        {
            if (string.IsNullOrEmpty(response))
            {
                onResult?.Invoke(null, "Error al obtener credenciales MQTT o respuesta vacía.");
                return;
            }

            Debug.Log("[MqttTestManager] Respuesta recibida de la API:");

            try
            {
                // JsonUtility matches fields by name, so response keys must equal the
                // MqttConfigResponse field names; invalid JSON throws into the catch below.
                var mqttResponse = JsonUtility.FromJson<MqttConfigResponse>(response);
                if (mqttResponse != null)
                {
                    MqttSettings.Broker = mqttResponse.broker;
                    MqttSettings.Port = mqttResponse.port;
                    MqttSettings.Username = mqttResponse.username;
                    MqttSettings.Password = mqttResponse.password;
                    MqttSettings.ClientId = mqttResponse.clientId;
                    MqttSettings.Expiration = mqttResponse.expiration;

                    MqttSettings.Write();

                    Debug.Log("[MqttTestManager] Credenciales MQTT configuradas correctamente:");
                    Debug.Log($"Broker: {MqttSettings.Broker}, Puerto: {MqttSettings.Port}");
                    Debug.Log($"Usuario: {MqttSettings.Username}, ClienteID: {MqttSettings.ClientId}");

                    onResult?.Invoke(MqttSettings, null);
                }
                else
                {
                    onResult?.Invoke(null, "Error al procesar las credenciales recibidas.");
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[MqttTestManager] Error al deserializar JSON: {ex.Message}");
                onResult?.Invoke(null, "Error al procesar respuesta: " + ex.Message);
            }
        });
    }

    void OnDestroy()
    {
        // Detaches both handlers so that the service no longer calls into this destroyed
        // component.
        if (MqttNetService.Instance != null)
        {
            MqttNetService.Instance.OnConnected -= OnMqttConnected;
            MqttNetService.Instance.OnMessageReceived -= OnMqttMessageReceived;
        }
    }

    private void OnMqttConnected(MqttClientConnectedEventArgs obj)
    {
        StartCoroutine(SendTestMessage());
    }

    IEnumerator SendTestMessage()
    {
        // The connection is re-checked after the wait because it may have dropped in the meantime.
        yield return new WaitForSeconds(2f);
        if (MqttNetService.Instance.IsConnected)
        {
            StartCoroutine(MqttNetService.Instance.PublishTest("TopicTest", "{MqttTestManager] Este es un mensaje de prueba"));
        }
        else
        {
            Debug.LogWarning("[MqttTestManager] No conectado, no se puede publicar mensaje.");
        }
    }

    private void OnMqttMessageReceived(Message message)
    {
        // Each message starts its own coroutine, so several commands can be in progress at once.
        StartCoroutine(CommandManager.Instance.ProcessCommand(message));
    }
}
