using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using UnityEngine;
using System;

public class GameManager : MonoBehaviour
{
    public static readonly string FRAMES_CANVAS_TAG = "FramesCanvas";
    public static readonly string TESTING_CONTROLLER_TAG = "testsController";
    public static readonly string PNG_FORMAT = ".png";

    public static readonly string KING_BETTING_SHOP = "KING";
    public static readonly string REAL_BETTING_SHOP = "REAL";

    // Flags
    public static bool areFramesReady = false;
    public static bool isPrizeActive = false;
    /// <summary>
    /// One entry per terminal prize flag; UpdatePrizeStatus treats any true entry as an active
    /// prize.
    /// </summary>
    public static List<bool> prizeStatus = new List<bool>();

    public static string jackpotPrizeText = "jackpot-premio";

    public static int machineId = 1;

    /// <summary>
    /// Formato de fecha al enviar logs a la API
    /// </summary>
    public static readonly string DATETIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.fffZ";

    /// <summary>
    /// Only the first GameManager to start is kept; the static helpers below go through it.
    /// </summary>
    private static GameManager Instance;

    public static List<string> jackpotTitles;
    /// <summary>
    /// Kept as float, while CheckJackpotFromAPI receives int values from the API.
    /// </summary>
    public static float jackpotPrizeValue;

    /// <summary>
    /// Contiene el estado de cada jackpot asociado a su tipo
    /// </summary>
    public readonly static Dictionary<string, (JackpotStructure type, float prizeValue)> jackpotValues = new Dictionary<string, (JackpotStructure type, float prizeValue)>();

    /// <summary>
    /// Estructura similar a un enun con la que se normalizan las variables
    /// para los tipos de jackpots
    /// </summary>
    public struct JackpotStructure
    {
        public int apiID;
        public string jackpotType;
        public int jackpotID;
    }

    // Inicializamos estas variables y las guardamos en memoria
    private JackpotStructure bankingJackpot; // 14, 'banking-jackpot', 4
    private JackpotStructure localJackpot; // 325, 'jackpot-banca', 2 
    private JackpotStructure miniJackpot; // 327, 'mini-jackpot', 3
    private JackpotStructure superJackpot; // 324, 'super-jackpot', 1

    /// <summary>
    /// Relaciona el ID con el JackpotStructure, esto para limpiar las referencias hacia strings sueltos en el CheckJackpotFromAPI
    /// y mantener todas estas referencias desde la instancia
    /// </summary>
    public static Dictionary<int, JackpotStructure> IdToType;

    private void Start()
    {
        // IdToType below reads the fields through Instance, so a second GameManager would copy the
        // first one's structures.
        if (Instance == null) { Instance = this; }

        superJackpot = new JackpotStructure { apiID = 324, jackpotType = "super-jackpot", jackpotID = 1 };
        localJackpot = new JackpotStructure { apiID = 325, jackpotType = "jackpot-banca", jackpotID = 2 };
        miniJackpot = new JackpotStructure { apiID = 327, jackpotType = "mini-jackpot", jackpotID = 3 };
        bankingJackpot = new JackpotStructure { apiID = 14, jackpotType = "banking-jackpot", jackpotID = 4 };

        // Keyed by each structure's jackpotID; CheckJackpotFromAPI throws KeyNotFoundException for
        // any other id.
        IdToType = new Dictionary<int, JackpotStructure>()
        {
            { Instance.superJackpot.jackpotID, Instance.superJackpot },
            { Instance.localJackpot.jackpotID, Instance.localJackpot },
            { Instance.miniJackpot.jackpotID, Instance.miniJackpot },
            { Instance.bankingJackpot.jackpotID, Instance.bankingJackpot }
        };

        InitializeEmptyJackpotTitles();
    }

    public static event Action OnPrizeActiveValueChanged;

    private void OnEnable()
    {
        // Subscribed on enable and removed on disable, so re-enabling subscribes again and an
        // unloaded manager leaves no handler behind.
        LocalizationController.OnRefreshLocalizedText += OnLocalizationRefreshed;
        OnPrizeActiveValueChanged += SceneController.GoToJackpot;
    }

    private void OnDisable()
    {
        LocalizationController.OnRefreshLocalizedText -= OnLocalizationRefreshed;
        OnPrizeActiveValueChanged -= SceneController.GoToJackpot;
    }

    private void InitializeEmptyJackpotTitles()
    {
        jackpotTitles?.Clear();

        // Fixed English titles used until localization refreshes them; order is super, local,
        // mini, banking, matching jackpotID 1 to 4.
        jackpotTitles = new List<string>()
            {
                "SUPER JACKPOT",
                "LOCAL JACKPOT",
                "MINI JACKPOT",
                "BANKING JACKPOT",
            };
    }

    private void OnLocalizationRefreshed()
    {
        ResetJackpotsTitles();
    }

    /// <summary>
    /// Funcion utilizada para consultar si el valor obtenido de la API es mayor
    /// al actual para actualizar el mismo; se retorna
    /// el tipo de Jackpot
    /// </summary>
    /// <param name="jackpotId">ID del jackpot</param>
    /// <param name="jackpotValue">Valor obtenido de la API</param>
    /// <returns></returns>
    public static string CheckJackpotFromAPI(int jackpotId, int jackpotValue)
    {
        // Throws for an id not in IdToType, and IdToType is null until Start has run.
        JackpotStructure type = IdToType[jackpotId];
        string jackpotType = type.jackpotType;

        if (!jackpotValues.ContainsKey(jackpotType))
        {
            jackpotValues.Add(jackpotType, (type, 0));
        }

        if (WasValueUpdated(jackpotType, jackpotValue))
        {
            SetJackpotValue(jackpotType, jackpotValue);
        }

        return jackpotType;
    }

    public static float GetJackpotValue(string type)
    {
        return jackpotValues[type].prizeValue;
    }

    public static void SetJackpotValue(string type, float value)
    {
        if (jackpotValues.ContainsKey(type))
        {
            JackpotStructure structure = jackpotValues[type].type;
            jackpotValues[type] = (structure, value);
        }
    }

    /// <summary>
    /// True when the value rose, or when it fell by more than 10. Example: stored 100, new 95 gives
    /// false; new 85 gives true.
    /// </summary>
    public static bool WasValueUpdated(string type, float value)
    {
        if (jackpotValues[type].prizeValue - value > 10f)
        {
            return true;
        }

        return (jackpotValues[type].prizeValue < value);
    }

    public static void SetMachineID(int id) { machineId = id; }

    /// <summary>
    /// Entrega el estado de la variable que indica si hay un premio activo
    /// </summary>
    /// <returns></returns>
    public static bool IsPrizeActive
    {
        get 
        { 
            return isPrizeActive;
        }
        set
        {
            // Reacts only to a real change, so repeated sets of the same value send no status or
            // log.
            if (isPrizeActive != value)
            {
                isPrizeActive = value;

                // Enviamos el logs del estado del premio al Terminal-Status
                var prizeStatus = isPrizeActive ? 1 : 0;
                // Status is sent as 1 for active and 0 for inactive on every change.
                var terminalId = APIHandler.terminalId.ToString();
                APIHandler.Instance.SendTerminalStatus(terminalId, prizeStatus);

                // Si esta activo se notifica en logs de referencia el estado
                // Si esta desactivado no se envia logs
                if (APIHandler.Instance.jackpotInfo.message != null && APIHandler.Instance.jackpotInfo.response != null)
                {
                    // Logs and jackpot notice go out only when a prize turns active and both
                    // message and response are present.
                    if (isPrizeActive)
                    {
                        APIHandler.Instance.FormatSendLog(APIHandler.Instance.jackpotInfo.message);
                        APIHandler.Instance.NotifyAPIOfJackpot(APIHandler.Instance.jackpotInfo.response);
                    }
                }

                if (isPrizeActive)
                {
                    OnPrizeActiveValueChanged?.Invoke();
                }
                else
                {
                    // Turning a prize off restores the main scene only if the jackpot scene is
                    // showing.
                    if(SceneController.IsJackpotSceneActive())
                    {
                        SceneController.ReestablishMainScene();
                    }
                }
            }
        }
    }

    public static void UpdatePrizeStatus(List<bool> prizes)
    {
        foreach(var prize in prizes)
        {
            if(prize) 
            {
                // Stops at the first true flag; an empty list sets the prize inactive.
                IsPrizeActive = true; 
                return; 
            }
        }

        IsPrizeActive = false;
    }

    /// <summary>
    /// Entrega una dirección MAC activa de la interfaz de red
    /// </summary>
    /// <returns></returns>
    public static string GetEthernetMacAddress()
    {
        var interfaces = NetworkInterface.GetAllNetworkInterfaces();

        // Stays null when no interface passes the filter, which MacController reads as no MAC
        // found.
        string address = null;

        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
        {
            // En Windows, filtramos por tipo Ethernet o WiFi que esté operacional
            address = interfaces
                .Where(n =>
                    n.OperationalStatus == OperationalStatus.Up &&
                    (n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) &&
                    !n.Description.ToLower().Contains("virtual") &&
                    !n.Description.ToLower().Contains("vpn") &&
                    !n.Description.ToLower().Contains("hyper-v") &&
                    !n.Description.ToLower().Contains("loopback") &&
                    n.GetIPProperties().GatewayAddresses.Any(g => g.Address != null))
                .OrderByDescending(n => n.Speed) // Preferimos la red más rápida
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault();
        }
        else
        {
            // En Linux la comun es eth0 (enp2s0), filtramos aquí también
            address = interfaces
                .Where(n => n.OperationalStatus == OperationalStatus.Up &&
                            n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                            !n.Description.ToLower().Contains("virtual") &&
                            !n.Description.ToLower().Contains("docker")) // ignoramos interfaces virtuales de docker
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault();
        }

        return address;
    }

    /// <summary>
    /// Funcion encargada de resetear los titulos de los jackpots para cada ser actualizados posteriormente
    /// </summary>
    public static void ResetJackpotsTitles()
    {
        jackpotTitles?.Clear();

        // Same order as the default titles so indexes by jackpotID minus one stay valid.
        jackpotTitles = new List<string>()
            {
                LocalizationController.Instance.GetSuperJackpot(),
                LocalizationController.Instance.GetLocalJackpot(),
                LocalizationController.Instance.GetMiniJackpot(),
                LocalizationController.Instance.GetBankingJackpot(),
            };
    }

    /// <summary>
    /// Resetea el estado del logica para cada reiniciar valores
    /// </summary>
    public static void ResetGame()
    {
        areFramesReady = false;
        // Writes the field directly, skipping the setter, so no status is sent and no scene change
        // happens.
        isPrizeActive = false;

        Instance.StartCoroutine(Instance.DelayedResetCalls());
    }

    public IEnumerator DelayedResetCalls()
    {
        // API setup must finish before the others start; the 0.2 second gaps space the remaining
        // initializations in this fixed order.
        yield return StartCoroutine(APIHandler.Instance.Initialization());
        yield return new WaitForSeconds(0.2f);
        AssetManager.Initialization();
        yield return new WaitForSeconds(0.2f);
        MacController.Initialization();
        yield return new WaitForSeconds(0.2f);
        GameVersion.Initialization();
        yield return new WaitForSeconds(0.2f);
        SceneController.Initialization();
        yield return new WaitForSeconds(0.2f);
        JackpotManager.Initialization();
    }
}
