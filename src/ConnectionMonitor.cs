/*
 * Polls the MQTT service's connection flag on a fixed interval, raises an event on each change,
 * and accumulates disconnected time in PlayerPrefs so it survives restarts. When that time reaches
 * Settings.ConnectionTimeout, the game is locked through LockController with the ConnectionTimeout
 * reason. A reconnection lifts only a lock carrying that reason. A single instance persists across
 * scenes, and Start begins the polling coroutine.
 */
using System;
using System.Collections;
using UnityEngine;

public class ConnectionMonitor : MonoBehaviour
{
    private static ConnectionMonitor _instance;
    /// <summary>
    /// Lazily resolves the singleton: it reuses a component already in the scene, and otherwise
    /// creates a persistent GameObject that carries one.
    /// </summary>
    public static ConnectionMonitor Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ConnectionMonitor>();
                if (_instance == null)
                {
                    GameObject go = new GameObject("ConnectionMonitor");
                    _instance = go.AddComponent<ConnectionMonitor>();
                    DontDestroyOnLoad(go);
                }
            }
            return _instance;
        }
    }

    [Header("Connection Settings")]
    [SerializeField] private float _checkInterval = 5f;
    
    /// <summary>
    /// Seconds counted without connection, advanced in steps of _checkInterval rather than measured
    /// from real time.
    /// </summary>
    private float _timeWithoutConnection = 0f;
    public event Action<bool> OnConnectionStateChanged;
    private bool _monitoringActive = false;
    /// <summary>
    /// Starts false, so a connected first poll counts as a change: the event fires with true and
    /// the counter is reset.
    /// </summary>
    private bool _wasConnected = false;
    
    // Clave para guardar el tiempo sin conexión
    private const string TIME_WITHOUT_CONNECTION_KEY = "TimeWithoutConnection";

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (_instance != this)
        {
            // Destroy is deferred to the end of the frame, so the load below still runs on a
            // duplicate.
            Destroy(gameObject);
        }
        
        // Cargar tiempo guardado
        LoadDisconnectedTime();
    }
    
    void Start()
    {
        StartMonitoring();
    }
    
    public void StartMonitoring()
    {
        if (!_monitoringActive)
        {
            _monitoringActive = true;
            StartCoroutine(CheckConnectionRoutine());
        }
    }
    
    public void StopMonitoring()
    {
        if (_monitoringActive)
        {
            _monitoringActive = false;
            // Stops every coroutine on this component, including LockSlot coroutines started from
            // the polling loop.
            StopAllCoroutines();
            Debug.Log("[ConnectionMonitor] Monitoreo detenido");
        }
    }
    
    private IEnumerator CheckConnectionRoutine()
    {
        while (_monitoringActive)
        {
            // Without the service, the loop only waits and retries, and the connection state is
            // left unchanged.
            if (MqttNetService.Instance == null)
            {
                yield return new WaitForSeconds(_checkInterval);
                continue;
            }
            
            bool isConnected = MqttNetService.Instance.IsConnected;
            
            // Detectar cambio de estado en la conexión
            if (isConnected != _wasConnected)
            {
                // Notificar cambios
                OnConnectionStateChanged?.Invoke(isConnected);
                
                // Actualizar estado previo
                _wasConnected = isConnected;
                
                if (isConnected)
                {
                    // Reset contador cuando hay conexión
                    ResetDisconnectedTime();
                    
                    // Desbloquear si el bloqueo era por timeout de conexión
                    if (States.IsLocked && States.LockReason == LockReason.ConnectionTimeout)
                    {
                        StartCoroutine(LockController.LockSlot(false, "Connection Timeout", LockReason.ConnectionTimeout));
                        Debug.LogError("[ConnectionMonitor] Conexión restablecida, desbloqueando juego");
                    }
                }
                else
                {
                    // Cargar tiempo previo al perder conexión
                    LoadDisconnectedTime();
                    Debug.LogError($"[ConnectionMonitor] Desconexión detectada. Tiempo sin conexión cargado: {_timeWithoutConnection}s");
                }
            }
            
            // Incrementar tiempo si no hay conexión
            if (!isConnected)
            {
                // Example: with a 5 s interval and a 300 s timeout, a lock is requested on the
                // 60th consecutive disconnected poll counted from zero; a value saved by an
                // earlier run shortens this.
                _timeWithoutConnection += _checkInterval;
                SaveDisconnectedTime(); // Guardar tiempo actualizado
                
                if (_timeWithoutConnection >= Settings.ConnectionTimeout)
                {
                    // Solo bloquear si no estamos ya bloqueados por este motivo
                    if (!States.IsLocked || States.LockReason != LockReason.ConnectionTimeout)
                    {
                        Debug.LogError($"[ConnectionMonitor] Tiempo sin conexión ({_timeWithoutConnection}s) ha superado el timeout ({Settings.ConnectionTimeout}s)");
                        // The condition above stops a new lock request on each later poll once
                        // this reason is locked, but it still allows one while a lock with another
                        // reason is active.
                        StartCoroutine(LockController.LockSlot(true, "Sin conexión al servidor. Intentando reconectar...", LockReason.ConnectionTimeout));
                    }
                }
            }
            
            yield return new WaitForSeconds(_checkInterval);
        }
    }
    
    // Métodos para guardar y cargar el tiempo
    private void SaveDisconnectedTime()
    {
        PlayerPrefs.SetFloat(TIME_WITHOUT_CONNECTION_KEY, _timeWithoutConnection);
        PlayerPrefs.Save();
    }

    private void LoadDisconnectedTime()
    {
        // Leaves the in-memory value unchanged when nothing has been saved yet.
        if (PlayerPrefs.HasKey(TIME_WITHOUT_CONNECTION_KEY))
        {
            _timeWithoutConnection = PlayerPrefs.GetFloat(TIME_WITHOUT_CONNECTION_KEY);
        }
    }

    private void ResetDisconnectedTime()
    {
        // Also written to storage, so a restart after reconnection starts counting from zero.
        _timeWithoutConnection = 0;
        PlayerPrefs.SetFloat(TIME_WITHOUT_CONNECTION_KEY, 0);
        PlayerPrefs.Save();
    }
}
