/*
 * Wraps an MQTTnet client so that its callbacks, which may arrive off the main thread, reach Unity
 * code on the main thread. The constructor's handlers only enqueue connection events and received
 * messages, and publish problems are queued as log entries. ProcessIncomingMessages must be called
 * regularly (MqttNetService calls it every Update); it drains the queues in a fixed order of logs,
 * connects, disconnects and then messages, and raises the public events. ConnectAsync,
 * PublishMessageAsync and SubscribeAsync are thin async calls over the underlying client, and its
 * exceptions reach the callers.
 */
using MQTTnet;
using MQTTnet.Client;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class MqttNetClient
{
    private IMqttClient client;
    private MqttSettings mqttSettings;

    // Eventos públicos
    public event Action<MqttClientConnectedEventArgs> OnClientConnected;
    public event Action<MqttClientDisconnectedEventArgs> OnClientDisconnected;
    public event Action<Message> OnMessageReceived;

    // Colas thread-safe para procesar mensajes en el hilo principal
    private ConcurrentQueue<Message> incomingMessages = new ConcurrentQueue<Message>();
    /// <summary>
    /// Connect and disconnect events sit in separate queues, so a single drain raises all waiting
    /// connects before any waiting disconnect.
    /// </summary>
    private ConcurrentQueue<MqttClientConnectedEventArgs> connectedEvents = new ConcurrentQueue<MqttClientConnectedEventArgs>();

    private ConcurrentQueue<MqttClientDisconnectedEventArgs> disconnectedEvents = new ConcurrentQueue<MqttClientDisconnectedEventArgs>();
    /// <summary>
    /// Filled by PublishMessageAsync; entries are written to the Unity console only inside
    /// ProcessIncomingMessages.
    /// </summary>
    private ConcurrentQueue<LogMessage> logMessages = new ConcurrentQueue<LogMessage>();

    public MqttNetClient()
    {
        var factory = new MqttFactory();
        // The client is created once here, and ConnectAsync and DisconnectAsync reuse it for every
        // reconnect.
        client = factory.CreateMqttClient();

        client.Connected += (s, e) => connectedEvents.Enqueue(e);
        client.Disconnected += (s, e) => disconnectedEvents.Enqueue(e);

        // Evento de mensaje recibido
        client.ApplicationMessageReceived += (s, e) =>
        {
            // A null payload becomes an empty string rather than an error; the bytes are decoded
            // as UTF-8.
            string payload = Encoding.UTF8.GetString(e.ApplicationMessage.Payload ?? Array.Empty<byte>());
            // Type is always "MQTT", and Sender falls back to "unknown" when the event carries no
            // client id.
            incomingMessages.Enqueue(new Message
            {
                Sender = e.ClientId ?? "unknown",
                Text = payload,
                Topic = e.ApplicationMessage.Topic,
                Type = "MQTT"
            });
        };
    }

    public async Task ConnectAsync(MqttSettings settings)
    {
        // Validar configuración inicial
        if (settings == null)
        {
            Debug.LogError("[MqttNetClient] Settings are null");
            // The error is logged first and then thrown, so the caller's task faults.
            throw new ArgumentNullException(nameof(settings));
        }

        mqttSettings = settings;

        try
        {
            // 1. Configurar el builder paso a paso
            var optionsBuilder = new MqttClientOptionsBuilder()
                .WithTcpServer(settings.Broker, settings.Port)
                .WithClientId(settings.ClientId);

            // 2. Valores opcionales
            if (!string.IsNullOrEmpty(settings.Username))
            {
                // Credentials are added only when Username is non-empty; the Password is passed
                // exactly as given.
                optionsBuilder = optionsBuilder.WithCredentials(settings.Username, settings.Password);
            }

            // 3. Configurar opciones adicionales
            optionsBuilder = optionsBuilder
                .WithKeepAlivePeriod(TimeSpan.FromSeconds(30))
                .WithCommunicationTimeout(TimeSpan.FromSeconds(15)); // Tiempo de espera para operaciones

            // 4. Construir opciones
            var mqttOptions = optionsBuilder.Build();

            // 5. Validar cliente
            if (client == null)
            {
                Debug.LogError("[MqttNetClient] Client instance is null");
                throw new NullReferenceException("MQTT client instance is null");
            }

            // 6. Conectar
            await client.ConnectAsync(mqttOptions);
        }
        catch (MQTTnet.Exceptions.MqttCommunicationException)
        {
            // Both catch blocks rethrow the exception unchanged, so a connection failure reaches
            // the caller as a faulted task.
            throw;
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task DisconnectAsync()
    {
        if (client != null && client.IsConnected)
        {
            // The call is skipped when the client is already disconnected, so a second call does
            // nothing.
            await client.DisconnectAsync();
        }
    }

    public async Task PublishMessageAsync(string topic, string payload)
    {
        if (client == null || !client.IsConnected)
        {
            // When not connected, a warning is queued and the method returns normally, so the
            // caller's task completes without a fault and the message is not sent.
            logMessages.Enqueue(new LogMessage { Type = LogType.Warning, Message = "[MqttNetClient] Cannot publish: not connected." });
            return;
        }

        // Exactly-once QoS is requested for every publish.
        var message = new MqttApplicationMessageBuilder()
            .WithTopic(topic)
            .WithPayload(payload)
            .WithExactlyOnceQoS()
            .Build();

        try
        {
            await client.PublishAsync(message);
        }
        catch (Exception ex)
        {
            // The error is both queued for the console and rethrown, so a caller checking the task
            // sees the fault as well.
            logMessages.Enqueue(new LogMessage { Type = LogType.Error, Message = $"[MqttNetClient] Publish error: {ex.Message}" });
            throw;
        }
    }

    public Task SubscribeAsync(string topic)
    {
        var topicFilter = new TopicFilterBuilder()
            .WithTopic(topic)
            .Build();

        // A call with a single topic argument binds to this overload rather than the params
        // version.
        return client.SubscribeAsync(topicFilter);
    }

    public Task SubscribeAsync(params string[] topics)
    {
        // Builds one filter per topic and subscribes to all of them in a single request.
        var topicFilters = topics.Select(topic => new TopicFilterBuilder()
            .WithTopic(topic)
            .Build()).ToArray();
        return client.SubscribeAsync(topicFilters);
    }

    public bool IsConnected()
    {
        return client != null && client.IsConnected;
    }

    public void ProcessIncomingMessages()
    {
        try
        {
            // Procesar logs primero (con protección)
            if (logMessages != null)
            {
                // Entries with an empty Message are dropped without being logged.
                while (logMessages.TryDequeue(out var log))
                {
                    if (!string.IsNullOrEmpty(log.Message))
                    {
                        switch (log.Type)
                        {
                            case LogType.Error:
                                Debug.LogError(log.Message);
                                break;
                            case LogType.Warning:
                                Debug.LogWarning(log.Message);
                                break;
                            default:
                                Debug.Log(log.Message);
                                break;
                        }
                    }
                }
            }

            // Procesar eventos de conexión (con protección)
            if (connectedEvents != null)
            {
                while (connectedEvents.TryDequeue(out var args))
                {
                    // Subscribers run here, on the thread that called ProcessIncomingMessages.
                    OnClientConnected?.Invoke(args);
                }
            }

            // Procesar eventos de desconexión (con protección)
            if (disconnectedEvents != null)
            {
                while (disconnectedEvents.TryDequeue(out var args))
                {
                    OnClientDisconnected?.Invoke(args);
                }
            }

            // Procesar mensajes entrantes (con protección)
            if (incomingMessages != null)
            {
                while (incomingMessages.TryDequeue(out var msg))
                {
                    // A message taken while no subscriber is attached is discarded, not kept for
                    // later.
                    if (msg != null && OnMessageReceived != null)
                    {
                        OnMessageReceived.Invoke(msg);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // An exception from a subscriber ends this drain; items still in the queues wait for
            // the next call.
            Debug.LogError($"[MqttNetClient] Error en ProcessIncomingMessages: {ex.Message}\nStack trace: {ex.StackTrace}");
        }
    }

    // Estructura para logs encolados
    private struct LogMessage
    {
        public LogType Type;
        public string Message;
    }
}
