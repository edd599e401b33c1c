/*
 * Unity-side owner of the single MqttNetClient. It keeps one instance across scenes, pumps the
 * client's queues every Update so that events are raised on the main thread, and turns the
 * client's async tasks into coroutines that wait on IsCompleted. SetSettings must come before
 * Init, which hooks connect and disconnect handling and starts the first connection. Each
 * disconnect starts one backoff reconnect loop, and each successful connect resubscribes
 * topicsToSubscribe.
 */
using MQTTnet;
using MQTTnet.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class MqttNetService : MonoBehaviour
{
    public static MqttNetService Instance { get; private set; }
    private MqttNetClient mqttClient;
    private MqttSettings currentSettings;
    /// <summary>
    /// Subscribed on every connect, reconnects included; an empty array means no subscription is
    /// made.
    /// </summary>
    public string[] topicsToSubscribe = new string[] { };
    /// <summary>
    /// Prevents two reconnect loops from running at once; it stays true while ReconnectCoroutine is
    /// running.
    /// </summary>
    private bool isReconnecting = false;

    public bool IsConnected => mqttClient?.IsConnected() ?? false;
    public void SetSettings(MqttSettings settings)
    {
        currentSettings = settings;
    }

    /// <summary>
    /// Handlers attach directly to the client's event, so they need mqttClient, which the surviving
    /// instance creates in Awake.
    /// </summary>
    public event Action<MqttClientConnectedEventArgs> OnConnected
    {
        add => mqttClient.OnClientConnected += value;
        remove => mqttClient.OnClientConnected -= value;
    }

    public event Action<Message> OnMessageReceived
    {
        add => mqttClient.OnMessageReceived += value;
        remove => mqttClient.OnMessageReceived -= value;
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Instance and mqttClient are set together, so code that waits for Instance can
            // subscribe to events right away.
            mqttClient = new MqttNetClient();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        // Without this call, no event, message or queued log reaches subscribers or the console.
        mqttClient?.ProcessIncomingMessages();
    }

    public void Init()
    {
        // Configuración de eventos
        mqttClient.OnClientConnected += HandleConnected;
        // Init should run once; a second call attaches these handlers a second time.
        mqttClient.OnClientDisconnected += HandleDisconnected;

        // Inicia la conexión (coroutina mejorada)
        StartCoroutine(InitialConnectCoroutine());
    }

    private IEnumerator InitialConnectCoroutine()
    {
        // Validar settings
        if (currentSettings == null)
        {
            // Without a prior SetSettings call, nothing connects and no retry is scheduled.
            Debug.LogError("[MqttNetService] Settings obtenidos son nulos");
            yield break;
        }

        // Iniciar conexión async

        var connectTask = mqttClient.ConnectAsync(currentSettings);
        // The task is polled once per frame, so connecting never blocks the main thread.
        yield return new WaitUntil(() => connectTask.IsCompleted);

        if (connectTask.IsFaulted)
        {
            var errorMessage = connectTask.Exception?.InnerException?.Message ?? "Error desconocido";
            Debug.LogError($"[MqttNetService] Falló conexión inicial: {errorMessage}");
            // The failed connect also raised Disconnected, which may have started the reconnection already.
            if (!isReconnecting)
            {
                StartCoroutine(ReconnectCoroutine());
            }
        }
    }

    private void HandleConnected(MqttClientConnectedEventArgs e)
    {
        // Suscribirse a los topics automáticamente al conectar
        if (topicsToSubscribe.Length > 0)
        {
            // Runs on the main thread, because HandleConnected is raised from Update.
            StartCoroutine(SubscribeTopicsCoroutine(topicsToSubscribe));
        }
    }

    private void HandleDisconnected(MqttClientDisconnectedEventArgs e)
    {
        if (!isReconnecting)
        {
            StartCoroutine(ReconnectCoroutine());
        }
    }

    private IEnumerator ReconnectCoroutine()
    {
        isReconnecting = true;
        // Example waits between attempts: 5, 10, 20, 40, 80 and 160 seconds, then 300 seconds for
        // every later attempt.
        int delaySeconds = 5;

        while (!mqttClient.IsConnected())
        {
            // A lock already in place keeps its reason, so that reconnecting lifts no admin lock.
            if (!States.IsLocked)
            {
                // Set on every pass while the slot is unlocked, before the wait.
                States.LockReason = LockReason.ConnectionTimeout;
            }
            yield return new WaitForSeconds(delaySeconds);

            var reconnectTask = AttemptReconnectAsync();
            // AttemptReconnectAsync never faults, so success is judged only by the IsConnected
            // check below.
            yield return new WaitUntil(() => reconnectTask.IsCompleted);

            if (mqttClient.IsConnected())
            {
                Debug.Log("[MqttNetService] Reconnected successfully.");
                // The Connected event from this reconnect is queued and, on a later Update,
                // triggers resubscription.
                isReconnecting = false;
                yield break;
            }

            delaySeconds = Mathf.Min(delaySeconds * 2, 300);
        }

        // Reached when the connection came back during a wait, before this loop's own attempt
        // succeeded.
        isReconnecting = false;
    }

    private async Task AttemptReconnectAsync()
    {
        try
        {
            // Uses currentSettings at the time of each attempt, so a later SetSettings call
            // applies to the next attempt.
            await mqttClient.ConnectAsync(currentSettings);
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[MqttNetService] Reconnect attempt failed: {ex.Message}");
        }
    }

    public IEnumerator PublishTest(string topic, string message)
    {
        // When not connected, the client only queues a warning and this task completes without a
        // fault, so nothing is logged here.
        var publishTask = mqttClient.PublishMessageAsync(topic, message);

        // Espera a que la tarea se complete sin bloquear
        yield return new WaitUntil(() => publishTask.IsCompleted);

        // Opcional: Manejar errores
        if (publishTask.IsFaulted)
        {
            // PublishMessageAsync has already queued its own error, so a failed publish is logged
            // twice.
            Debug.LogError($"[MqttNetService] Publish failed: {publishTask.Exception.InnerException.Message}");
        }
    }

    private IEnumerator SubscribeTopicsCoroutine(string[] topics)
    {
        var subscribeTask = mqttClient.SubscribeAsync(topics);

        // Espera a que la operación asíncrona termine
        yield return new WaitUntil(() => subscribeTask.IsCompleted);

        // Opcional: Manejar errores
        if (subscribeTask.IsFaulted)
        {
            Debug.LogError($"[MqttNetService] Error subscribing: {subscribeTask.Exception.InnerException.Message}");
        }
    }

    private void OnDestroy()
    {
        // Verificar estado seguro antes de usar coroutines
        if (gameObject.activeInHierarchy && mqttClient != null)
        {
            StartCoroutine(DisconnectCoroutine());
        }
    }

    private void OnApplicationQuit()
    {
        // Verificación explícita de objeto destruido
        if (gameObject.activeInHierarchy && mqttClient != null)
        {
            StartCoroutine(DisconnectCoroutine());
        }
    }

    private IEnumerator DisconnectCoroutine()
    {
        // Iniciar desconexión asíncrona
        var disconnectTask = mqttClient.DisconnectAsync();

        // Esperar a que termine sin bloquear
        yield return new WaitUntil(() => disconnectTask.IsCompleted);

        // Manejar resultado
        if (disconnectTask.IsFaulted)
        {
            Debug.LogError($"[MqttNetService] Error al desconectar: {disconnectTask.Exception.InnerException.Message}");
        }
        else
        {
            Debug.Log("[MqttNetService] Desconectado correctamente.");
        }
    }

    public MqttNetClient GetClient()
    {
        // Gives direct access to the shared client; it is null on an instance that lost the
        // singleton check in Awake.
        return mqttClient;
    }
}
