/*
 * Dispatches commands that arrive as MQTT messages. ProcessCommand deserializes the message text,
 * looks up a handler by CommandType in a dictionary filled during Awake, runs that handler as a
 * nested coroutine, and publishes the handler's response. Unknown types get an ERROR response
 * instead. Responses go out as JSON through MqttNetService on a topic built from the slot id. Only
 * one instance survives: the Instance getter finds or creates it, and Awake destroys any later
 * duplicate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Centraliza y gestiona el procesamiento de todos los comandos del sistema
/// </summary>
public class CommandManager : MonoBehaviour
{
    private static CommandManager _instance;
    public static CommandManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<CommandManager>();

                if (_instance == null)
                {
                    GameObject go = new GameObject("CommandManager");
                    // AddComponent runs Awake immediately, while _instance is still null, so the
                    // newly created component registers the handlers itself.
                    _instance = go.AddComponent<CommandManager>();
                    DontDestroyOnLoad(go);
                }
            }
            return _instance;
        }
    }

    // Diccionario para mapear tipos de comando a sus manejadores
    private Dictionary<CommandType, ICommandHandler> _commandHandlers = new Dictionary<CommandType, ICommandHandler>();

    private void Awake()
    {
        // Inicializar singleton
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);

            // Registrar los manejadores de comandos
            RegisterCommandHandlers();
        }
        else if (_instance != this)
        {
            // The duplicate's whole GameObject is removed, together with any other components on
            // it.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Registra todos los manejadores de comandos disponibles
    /// </summary>
    private void RegisterCommandHandlers()
    {
        // LOCK is the only registered type, so every other CommandType takes the not-implemented
        // path.
        RegisterHandler(new LockCommandHandler());
    }

    /// <summary>
    /// Registra un nuevo manejador de comandos
    /// </summary>
    public void RegisterHandler(ICommandHandler handler)
    {
        if (handler == null)
        {
            Debug.LogError("[CommandManager] Intento de registrar un handler nulo");
            return;
        }

        // A second handler for the same type replaces the first one; only a warning is logged.
        if (_commandHandlers.ContainsKey(handler.CommandType))
        {
            Debug.LogWarning($"[CommandManager] El comando {handler.CommandType} ya tiene un handler registrado. Será sobrescrito.");
        }

        _commandHandlers[handler.CommandType] = handler;
    }

    /// <summary>
    /// Procesa un comando recibido y delega a su manejador correspondiente
    /// </summary>
    public IEnumerator ProcessCommand(Message message)
    {
        // Validar mensaje
        if (string.IsNullOrEmpty(message?.Text))
        {
            Debug.LogError("[CommandManager] Mensaje de comando nulo o vacío");
            // Invalid input ends the coroutine without sending any response, because there is no
            // IdCommand to answer.
            yield break;
        }

        // Deserializar comando
        Command command;
        try
        {
            command = Command.Deserialize(message.Text);

            if (command == null)
            {
                Debug.LogError("[CommandManager] Error al deserializar comando: Resultado nulo");
                yield break;
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"[CommandManager] Error al deserializar comando: {ex.Message}");
            yield break;
        }

        // Buscar manejador para el tipo de comando
        if (_commandHandlers.TryGetValue(command.CommandType, out ICommandHandler handler))
        {
            // Ejecutar el manejador y esperar a que termine
            yield return handler.ProcessCommand(command, message, (response) =>
            {
                // Callback para enviar la respuesta cuando esté lista
                SendResponse(response, message);
            });
        }
        else
        {
            // Comando no implementado
            var response = new Command
            {
                IdCommand = command.IdCommand,
                CommandType = CommandType.ERROR
            };
            // Example: a GAME_UPDATE command that reaches this manager gets ERROR with the text
            // "Comando 'GAME_UPDATE' no implementado".
            response.Parameters.Add($"Comando '{command.CommandType}' no implementado");
            SendResponse(response, message);
        }
    }

    /// <summary>
    /// Envía una respuesta a través del canal que recibió el mensaje original
    /// </summary>
    private void SendResponse(Command response, Message originalMessage)
    {
        if (response == null || originalMessage == null)
        {
            Debug.LogError("[CommandManager] No se puede enviar respuesta: response o originalMessage es nulo");
            return;
        }

        // JsonUtility writes only serializable fields, so DictParameters, which is a property, is
        // left out, and CommandType is written as its number.
        string responseJson = JsonUtility.ToJson(response);

        try
        {
            // Construir el tópico de respuesta (convención tópico_request → tópico_response)
            string responseTopic = "slots/vfr/response/" + Settings.SlotId;

            // The topic depends only on Settings.SlotId, not on the topic the request came from;
            // publishing runs as a separate coroutine, so the caller does not wait for it.
            StartCoroutine(PublishMessageCoroutine(responseTopic, responseJson));
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"[CommandManager] Error al enviar respuesta: {ex.Message}");
        }
    }

    private IEnumerator PublishMessageCoroutine(string topic, string message)
    {
        // The coroutine runs on this manager, so the publish stops if this GameObject is
        // destroyed.
        yield return StartCoroutine(MqttNetService.Instance.PublishTest(topic, message));
    }
}
