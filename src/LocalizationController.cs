/*
 * Holds two fixed tables of interface texts with the same keys, picks one in Awake, and answers
 * every getter from the chosen table. Other scripts subscribe to the static event and are told in
 * Start, which comes after Awake, so subscribers that register while waking hear it and can fill
 * in their texts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Spanish and English texts; the locale follows the machine's UI language (English for "en",
/// Spanish otherwise). OnRefreshLocalizedText is raised once the strings are ready.
/// </summary>
public class LocalizationController : MonoBehaviour
{
    /// <summary>
    /// The first instance is kept, but every instance picks its own locale.
    /// </summary>
    public static LocalizationController Instance;
    public static event Action OnRefreshLocalizedText;

    private string locale;
    private Dictionary<string, string> texts;

    private static readonly Dictionary<string, string> Spanish = new Dictionary<string, string>
    {
        { "super", "SUPER JACKPOT" },
        { "local", "JACKPOT LOCAL" },
        { "mini", "MINI JACKPOT" },
        { "banking", "JUEGO PLATA" },
        { "noServer", "Sin conexión con el servidor" },
        { "noInternet", "Sin conexión a internet" },
        { "noInternetOnStart", "Error: sin conexión a internet. Revise la red de la terminal." },
        { "loadingJackpots", "Error al cargar los jackpots" },
        { "macNotFound", "Error: no se encontró la dirección MAC" },
        { "updating", "Actualizando aplicación..." },
        { "wait", "Por favor espere..." },
    };

    private static readonly Dictionary<string, string> English = new Dictionary<string, string>
    {
        { "super", "SUPER JACKPOT" },
        { "local", "LOCAL JACKPOT" },
        { "mini", "MINI JACKPOT" },
        { "banking", "BANKING JACKPOT" },
        { "noServer", "No connection to the server" },
        { "noInternet", "No internet connection" },
        { "noInternetOnStart", "Error: no internet connection. Check the terminal's network." },
        { "loadingJackpots", "Error loading the jackpots" },
        { "macNotFound", "Error: MAC address not found" },
        { "updating", "Updating application..." },
        { "wait", "Please wait..." },
    };

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        // Only the language part counts: "en-GB" and "en-US" give English, and any other language,
        // such as French, gives Spanish.
        locale = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en" ? "en" : "es";
        texts = locale == "en" ? English : Spanish;
    }

    private void Start()
    {
        Debug.Log($"[LocalizationController] Locale: {locale}");
        // Raised once per instance; a subscriber that registers later has to read the texts
        // itself.
        OnRefreshLocalizedText?.Invoke();
    }

    public string GetLocale() { return locale; }
    /// <summary>
    /// Both tables have the same keys, so a lookup succeeds whichever table was chosen; texts is
    /// set in Awake, so the getters need it to have run.
    /// </summary>
    public string GetSuperJackpot() { return texts["super"]; }
    public string GetLocalJackpot() { return texts["local"]; }
    public string GetMiniJackpot() { return texts["mini"]; }
    public string GetBankingJackpot() { return texts["banking"]; }
    public string GetNoConnectionToServer() { return texts["noServer"]; }
    public string GetNoInternetConnection() { return texts["noInternet"]; }
    public string GetErrorNoInternetConnectionOnStart() { return texts["noInternetOnStart"]; }
    public string GetLoadingJackpots() { return texts["loadingJackpots"]; }
    public string GetErrorMacAddressNotFound() { return texts["macNotFound"]; }
    public string GetUpdatingApplication() { return texts["updating"]; }
    public string GetPleaseWait() { return texts["wait"]; }
}
