/*
 * Listens to MQTT messages once MqttNetService exists. When a GAME_UPDATE command arrives on this
 * slot's command topic, it starts Reboot.exe from StreamingAssets with the launcher path as its
 * argument and then quits the game. Other command types on that topic, and messages on other
 * topics, are ignored here.
 */
using System.Collections;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class MqttGameRestarter : MonoBehaviour
{
    /// <summary>
    /// Built from Env.COMMANDS_MQTT_TOPIC and Settings.SlotId when the component is created;
    /// incoming topics must match it exactly.
    /// </summary>
    private string subscribeTopic = Env.COMMANDS_MQTT_TOPIC + Settings.SlotId;

    private bool gameNeedUpdate = false;

    void Start()
    {
        StartCoroutine(Subscribe());
    }

    private IEnumerator Subscribe()
    {
        // Espera hasta que la instancia exista
        yield return new WaitUntil(() => MqttNetService.Instance != null);
        // The handler is attached to the client's event, which is raised from
        // MqttNetService.Update on the main thread, so calling StartCoroutine inside it is
        // allowed.
        MqttNetService.Instance.OnMessageReceived += OnMqttMessageReceived;
    }

    private void OnDestroy()
    {
        MqttNetService.Instance.OnMessageReceived -= OnMqttMessageReceived;
    }

    private void OnMqttMessageReceived(Message message)
    {
        if (message.Topic == subscribeTopic)
        {
            // Deserializar comando  
            Command command;
            try
            {
                // A missing or unknown CommandType throws here and lands in the catch below.
                command = Command.Deserialize(message.Text);

                if (command == null)
                {
                    Debug.LogError("[CommandManager] Error al deserializar comando: Resultado nulo");
                    return;
                }

                // Buscar manejador para el tipo de comando
                if (command.CommandType == CommandType.GAME_UPDATE)
                {
                    gameNeedUpdate = true;
                    UpdateGame();
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[CommandManager] Error al deserializar comando: {ex.Message}");
                return;
            }
        }
    }

    void UpdateGame()
    {
        if (gameNeedUpdate)
        {
            StartCoroutine(OpenProcess());
        }
    }

    IEnumerator OpenProcess()
    {
        yield return new WaitForSeconds(2.5f); // OPCIONAL: Esperar 2.5 segundos antes de ejecutar

        string exePath = Application.streamingAssetsPath + "/Reboot.exe";
        string targetExe = Env.LAUNCHER_PATH; // El archivo que será actualizado

        try
        {
            // Validar existencia del archivo
            if (!File.Exists(exePath))
            {
                // If the updater file is missing, the coroutine ends without logging and the game
                // keeps running.
                yield break;
            }

            // Ejecutar con el argumento correcto
            var updaterProcess = new ProcessStartInfo
            {
                FileName = exePath,
                Arguments = $"\"{targetExe}\"", // El updater recibirá el targetExe como primer argumento
                CreateNoWindow = true, // Ocultar consola (opcional)
                UseShellExecute = false
            };

            // targetExe is quoted in Arguments, so a path with spaces reaches the updater as one
            // argument; UseShellExecute must be false for CreateNoWindow to take effect.
            // Application.Quit follows right after the start call, without waiting for the
            // updater.
            Process.Start(updaterProcess);

            // Cerrar la aplicación actual después de ejecutar el script
            Application.Quit();

        }
        catch (System.Exception e)
        {
            Debug.LogError($"[Restarter] Error: {e.Message}");
        }
    }
}
