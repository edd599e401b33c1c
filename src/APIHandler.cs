/*
 * Polls the web API for this terminal and writes what it reads into static state that other
 * scripts read. Start runs Initialization once (MAC check, terminal lookup, background, jackpot
 * module flag, first link read), then starts frame staging in AssetManager and rereads the links
 * every five seconds while the terminal is known. POSTs of status, logs and paid jackpots go
 * through Send, which only logs failures. The history and message methods are called from
 * elsewhere and replace wins, the scrolling text and the restart state. GET replies are parsed
 * with JsonUtility, arrays through a wrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using CI.HttpClient;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Talks to the jackpot web API: the terminal, its links and their values, prize notices, logs,
/// the winners history, the scrolling message and the restart flag.
/// </summary>
public class APIHandler : MonoBehaviour
{
    /// <summary>
    /// The first instance to wake is kept; a later one leaves it in place.
    /// </summary>
    public static APIHandler Instance;

    public static int terminalId;
    /// <summary>
    /// Null until the terminal lookup succeeds; the link reads, frame staging, history and jackpot
    /// notice all read it.
    /// </summary>
    public static MacTerminalResponse terminal;
    /// <summary>
    /// Set when a restart starts in GetMessageCoroutine; another script must clear it before the
    /// game is reset.
    /// </summary>
    public static bool restarting;
    /// <summary>
    /// True while AssetManager is staging frames.
    /// </summary>
    public static bool isAboutToStageFrames;
    /// <summary>
    /// Replaced whole by UpdateHistoryAddresses, never edited in place here.
    /// </summary>
    public static List<HistoryData> wins = new List<HistoryData>();

    /// <summary>
    /// Log text and link of the prize awarded to this banca, sent when the prize turns active.
    /// </summary>
    public (string message, ApiLinkResponse response) jackpotInfo;

    private string lastMessage = "";
    /// <summary>
    /// Seconds between link reads.
    /// </summary>
    private readonly float linksPollInterval = 5f;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private IEnumerator Start()
    {
        // AssetManager is started whether or not Initialization succeeded; StageFrames stops by
        // itself when the terminal is null.
        yield return StartCoroutine(Initialization());
        AssetManager.Initialization();

        while (true)
        {
            yield return new WaitForSeconds(linksPollInterval);
            // If the terminal lookup failed, the loop keeps waiting and does not retry it.
            if (terminal != null)
            {
                yield return StartCoroutine(UpdateLinks());
            }
        }
    }

    public IEnumerator Initialization()
    {
        // Without a MAC no request is made.
        if (!MacController.WasMacFound())
        {
            ShowErrorMessage.RefreshErrorMessageMacAddressNotFound();
            yield break;
        }

        using (var www = UnityWebRequest.Get(GetTerminalJackpotEndpoint(MacController.GetMacAddress())))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[APIHandler] Terminal request failed: {www.error}");
                ShowErrorMessage.RefreshErrorNoInternetConnection();
                yield break;
            }

            // The endpoint answers with an array; only the first terminal is used, and an empty
            // array makes the index throw.
            terminal = FromJsonArray<MacTerminalResponse>(www.downloadHandler.text)[0];
        }

        terminalId = terminal.IdTerminal;
        // Testing mode overrides the theme the API assigns.
        var background = TestsController.IsTestingGame() ? TestsController.GetTestingBackgroundTheme() : terminal.Background;
        BackgroundManager.OnBackgroundUpdated?.Invoke(background);

        using (var www = UnityWebRequest.Get(Env.API_BASE_URL + Env.JACKPOT_MODULE_ENDPOINT + terminalId))
        {
            yield return www.SendWebRequest();
            // Active only on success with a body of exactly "true" once trimmed: "true\n" counts,
            // "True" does not.
            JackpotManager.active = www.result == UnityWebRequest.Result.Success && www.downloadHandler.text.Trim() == "true";
        }

        yield return StartCoroutine(UpdateLinks());
    }

    /// <summary>
    /// Reads every link of this terminal into the jackpot values and the prize flags.
    /// </summary>
    private IEnumerator UpdateLinks()
    {
        Links[] links;
        using (var www = UnityWebRequest.Get(Env.API_BASE_URL + Env.TERMINAL_LINKS_ENDPOINT + terminalId))
        {
            yield return www.SendWebRequest();

            // The flag follows the latest request, so one failure leaves it set until a later
            // success clears it.
            ErrorNotificationBehavior.showNotification = www.result != UnityWebRequest.Result.Success;
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[APIHandler] Links request failed: {www.error}");
                yield break;
            }

            links = FromJsonArray<Links>(www.downloadHandler.text);
        }

        // prizeStatus grows to the link count and never shrinks: three links over a one-entry list
        // add two false entries.
        while (GameManager.prizeStatus.Count < links.Length)
        {
            GameManager.prizeStatus.Add(false);
        }

        for (int index = 0; index < links.Length; index++)
        {
            using (var www = UnityWebRequest.Get(Env.API_BASE_URL + Env.LINKS_ENDPOINT + links[index].LinkId))
            {
                yield return www.SendWebRequest();

                ErrorNotificationBehavior.showNotification = www.result != UnityWebRequest.Result.Success;
                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"[APIHandler] Link {links[index].LinkId} request failed: {www.error}");
                    yield break;
                }

                var response = JsonUtility.FromJson<ApiLinkResponse>(www.downloadHandler.text);
                var jackpotType = GameManager.CheckJackpotFromAPI(response.Id_TipoJackpot, response.ValorJackpot);

                // Awarded only when the link names this terminal's banca; an empty or null
                // BancaPremiada never matches.
                bool awarded = !string.IsNullOrEmpty(response.BancaPremiada) && response.BancaPremiada == terminal.id_banca;
                GameManager.prizeStatus[index] = awarded;
                // If several links are awarded, the last one decides typeJackpot and jackpotInfo.
                if (awarded)
                {
                    JackpotManager.typeJackpot = jackpotType;
                    jackpotInfo = ($"Jackpot {jackpotType} ({response.ValorJackpot}) premiado en la banca {terminal.id_banca}, maquina {response.PosicionMaquina}", response);
                }
            }
        }

        // Reached only when every link request succeeded; an early exit leaves the earlier entries
        // updated but UpdatePrizeStatus uncalled.
        GameManager.UpdatePrizeStatus(GameManager.prizeStatus);
    }

    public void SendTerminalStatus(string terminalId, int status)
    {
        // The terminal and status go in the URL; the POST has no body.
        var url = Env.API_BASE_URL + Env.TERMINAL_STATUS_ENDPOINT_TERMINAL_ATTR + terminalId + Env.TERMINAL_STATUS_ENDPOINT_STATUS_ATTR + status;
        StartCoroutine(Send(url, "POST", null));
    }

    public void FormatSendLog(string message)
    {
        // UTC, formatted with the invariant culture so the text is the same on every machine.
        var timestamp = DateTime.UtcNow.ToString(GameManager.DATETIME_FORMAT, CultureInfo.InvariantCulture);
        var log = new LogsJackpot(terminalId, timestamp, message, string.Empty, GameVersion.GetGameVersion());
        StartCoroutine(Send(Env.API_BASE_URL + Env.JACKPOT_LOGS_ENDPOINT, "POST", JsonUtility.ToJson(log)));
    }

    public void NotifyAPIOfJackpot(ApiLinkResponse response)
    {
        var payoutDate = DateTime.UtcNow.ToString(GameManager.DATETIME_FORMAT, CultureInfo.InvariantCulture);
        var jackpotWon = new JackpotWon(response.id_Link, terminal.id_banca, string.Empty, terminal.id_cliente, response.ValorJackpot, response.PosicionMaquina, payoutDate, GameVersion.GetGameVersion());
        StartCoroutine(Send(Env.API_BASE_URL + Env.PAYED_JACKPOTS_ENDPOINT, "POST", JsonUtility.ToJson(jackpotWon)));
    }

    /// <summary>
    /// Callers don't wait for it, and a failure is only logged.
    /// </summary>
    private IEnumerator Send(string url, string method, string json)
    {
        using (var www = new UnityWebRequest(url, method))
        {
            if (json != null)
            {
                www.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(json));
                www.uploadHandler.contentType = "application/json";
            }
            // A download handler is attached even for POSTs, so the reply body is read.
            www.downloadHandler = new DownloadHandlerBuffer();

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[APIHandler] {method} {url} failed: {www.error}");
            }
        }
    }

    /// <summary>
    /// The paid jackpots of this terminal's consortium, each with its banca's name and address.
    /// </summary>
    public IEnumerator UpdateHistoryAddresses()
    {
        JackpotWon[] payed;
        // A failure here keeps the previous wins.
        using (var www = UnityWebRequest.Get(Env.API_BASE_URL + Env.PAYED_JACKPOTS_CONSORTIUM_ENDPOINT + terminal.id_cliente))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[APIHandler] History request failed: {www.error}");
                yield break;
            }

            payed = FromJsonArray<JackpotWon>(www.downloadHandler.text);
        }

        var history = new List<HistoryData>();
        foreach (var jackpot in payed)
        {
            // Banca lookups run one after another; a failed one still adds the row, with an empty
            // InfoBanca's default name and address.
            using (var www = UnityWebRequest.Get(Env.API_BASE_URL + Env.BANCAS_ENDPOINT + jackpot.id_Banca))
            {
                yield return www.SendWebRequest();

                var banca = www.result == UnityWebRequest.Result.Success ? JsonUtility.FromJson<InfoBanca>(www.downloadHandler.text) : new InfoBanca();
                history.Add(new HistoryData(jackpot.PosicionMaquina, jackpot.FechaPago, banca.Nombre, banca.direccion, jackpot.ImporteJackpot));
            }
        }

        // Swapped in only at the end, so readers see the old list until every lookup has finished.
        wins = history;
    }

    public void GetMessage(string mac)
    {
        StartCoroutine(GetMessageCoroutine(mac));
    }

    private IEnumerator GetMessageCoroutine(string mac)
    {
        MacTerminalResponse response;
        using (var www = UnityWebRequest.Get(GetTerminalJackpotEndpoint(mac)))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                yield break;
            }

            response = FromJsonArray<MacTerminalResponse>(www.downloadHandler.text)[0];
        }

        // A null Mensaje counts as empty. In the test below && binds tighter than ||: scrolling
        // starts when the text changed, or when it is non-empty and the scroller is idle; the same
        // text while scrolling does nothing.
        var message = response.Mensaje ?? "";
        // A reloaded UI scene brings a new scroller that shows nothing yet.
        if (message != lastMessage || message != "" && !TextScroller.Instance.scrolling)
        {
            lastMessage = message;
            if (message == "")
            {
                // An empty message stops the current scroll.
                TextScroller.Instance.CancelScrollTextMessage();
            }
            else
            {
                TextScroller.Instance.StartScrollTextMessage(message, response.Background);
            }
        }

        // restarting keeps later polls from starting a second restart; the coroutine then waits
        // until another script clears the flag before resetting the game.
        if (response.Restart && !restarting)
        {
            restarting = true;
            SceneController.StageUpdateScene();
            yield return new WaitUntil(() => !restarting);
            GameManager.ResetGame();
        }
    }

    /// <summary>
    /// Uses the CI.HttpClient client rather than UnityWebRequest, so no MonoBehaviour is needed;
    /// the callback gets the body, or an empty string on a non-success status.
    /// </summary>
    public static void GetMqttCredentials(string slotId, Action<string> onResponse)
    {
        var httpClient = new HttpClient();
        var url = Env.API_BASE_URL + Env.MQTT_CREDENTIALS_ENDPOINT + slotId;

        httpClient.Get(new Uri(url), HttpCompletionOption.AllResponseContent, r =>
        {
            onResponse?.Invoke(r.IsSuccessStatusCode ? r.ReadAsString() : string.Empty);
        });
    }

    public static string GetTerminalJackpotEndpoint(string mac)
    {
        return Env.API_BASE_URL + Env.TERMINAL_JACKPOTS_ENDPOINT + mac;
    }

    public static string GetTerminalJackpotRestartEndpoint(string terminalId)
    {
        return Env.API_BASE_URL + Env.TERMINAL_JACKPOTS_RESTART_ENDPOINT + terminalId;
    }

    private static T[] FromJsonArray<T>(string json)
    {
        // JsonUtility cannot parse a top-level array, so the text is wrapped: [{...}] becomes
        // {"Items":[{...}]}, and Items is read back.
        return JsonUtility.FromJson<Wrapper<T>>("{\"Items\":" + json + "}").Items;
    }
}
