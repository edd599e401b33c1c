/*
 * Runs while the Update scene is loaded. On wake it looks up this terminal's id by MAC address,
 * making up to three attempts two seconds apart. It then cycles update and please-wait messages
 * for 19 seconds, deleting staged frames after the first message. Finally it sends a PATCH with a
 * TerminalRestart(false) body for that terminal id and clears APIHandler.restarting whatever the
 * outcome. It unloads the Update scene only when the PATCH succeeds.
 */
using System.Collections;
using CI.HttpClient;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class UpdateSequence : MonoBehaviour
{
    private readonly string UPDATE_SCENE = "Update";
    public TextMeshProUGUI messages;
    private int maxRetries = 3;
    /// <summary>
    /// Stays 0 until the lookup succeeds and becomes -1 after the third failure; Restart sends
    /// whatever value it holds at that point.
    /// </summary>
    private int terminalId;
    private int currentRetries = 0;

    private void Awake()
    {
        GetTerminal(MacController.GetMacAddress());
    }

    private void Start()
    {
        messages.text = LocalizationController.Instance.GetUpdatingApplication();
        StartCoroutine(UpdateMessages());
    }

    private IEnumerator UpdateMessages()
    {
        yield return new WaitForSeconds(5);
        messages.text = LocalizationController.Instance.GetPleaseWait();

        AssetManager.DeleteStagedFrames();
        yield return new WaitForSeconds(2);
        messages.text = LocalizationController.Instance.GetUpdatingApplication();
        yield return new WaitForSeconds(5);
        messages.text = LocalizationController.Instance.GetPleaseWait();
        yield return new WaitForSeconds(2);
        messages.text = LocalizationController.Instance.GetUpdatingApplication();
        yield return new WaitForSeconds(3);
        messages.text = LocalizationController.Instance.GetPleaseWait();
        yield return new WaitForSeconds(2);

        // Restart runs after all the messages, so the terminal lookup has had about 19 seconds to
        // finish.
        yield return StartCoroutine(Restart());
    }

    private IEnumerator RestartSystemAfterUpdate()
    {
        GameManager.ResetGame();
        yield return new WaitForSeconds(1);
        if (SceneManager.GetSceneByName(UPDATE_SCENE).isLoaded)
        {
            yield return SceneManager.UnloadSceneAsync(UPDATE_SCENE);
        }

        yield return null;

        SceneController.Initialization();
    }

    private void GetTerminal(string mac)
    {
        var httpClient = new HttpClient();

        var url = APIHandler.GetTerminalJackpotEndpoint(mac);

        httpClient.Get(new System.Uri(url), HttpCompletionOption.AllResponseContent, r =>
        {
            if (r.IsSuccessStatusCode)
            {
                try
                {
                    var response = r.ReadAsString();
                    // Takes the text between the first '[' and the first ']'. For example,
                    // "[{\"IdTerminal\":7}]" splits into "", the object text and "". A missing
                    // bracket or bad JSON throws and is handled as a failed request.
                    var data = response.Split('[', ']')[1];
                    var json = JsonUtility.FromJson<MacTerminalResponse>(data);
                    terminalId = json.IdTerminal;
                }
                catch (System.Exception)
                {
                    HandleTerminalRequestFailure(mac);
                }
            }
            else
            {
                HandleTerminalRequestFailure(mac);
            }
        });
    }

    private void HandleTerminalRequestFailure(string mac)
    {
        // Example: failures one and two each schedule a retry after two seconds; the third sets
        // terminalId to -1 and stops.
        currentRetries++;
        if (currentRetries < maxRetries)
        {
            StartCoroutine(DelayedRetry(mac, 2f));
        }
        else
        {
            terminalId = -1;
        }
    }

    private IEnumerator DelayedRetry(string mac, float delay)
    {
        yield return new WaitForSeconds(delay);
        GetTerminal(mac);
    }

    public IEnumerator Restart()
    {
        Debug.LogError("SETTING RESTART TO FALSE -- ");
        var api = APIHandler.GetTerminalJackpotRestartEndpoint(terminalId.ToString());
        var payload = new TerminalRestart(false);
        var jsonData = JsonUtility.ToJson(payload);

        // The using declaration disposes the request when the coroutine ends, which is after the
        // scene unload on success.
        using var www = new UnityWebRequest(api);
        www.method = "PATCH";

        var bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
        www.uploadHandler = new UploadHandlerRaw(bodyRaw);
        www.uploadHandler.contentType = "application/json";

        www.downloadHandler = new DownloadHandlerBuffer();

        www.SetRequestHeader("Accept", "application/json");

        yield return www.SendWebRequest();

        // Both branches clear restarting; only success unloads the Update scene, so a failed PATCH
        // leaves it loaded.
        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError($"PATCH FAILED:\nResult={www.result}\nError={www.error}\nResponse={www.downloadHandler.text}");
            APIHandler.restarting = false;
        }
        else
        {
            APIHandler.restarting = false;
            yield return SceneManager.UnloadSceneAsync(UPDATE_SCENE);
            Debug.Log("PATCH SUCCESS: " + www.downloadHandler.text);
        }
    }
}
