using TMPro;
using UnityEngine;


/// <summary>
/// Keeps the configured version and a formatted "v…" string for other screens, rebuilt whenever the
/// localized text refreshes.
/// </summary>
public class GameVersion : MonoBehaviour
{
    private static GameVersion Instance;

    [SerializeField]
    private string version;
    private readonly string testingVersion = "TESTING";

    private string formattedVersion;

    void Start()
    {
        // Only the first instance is stored, but Initialization still runs for every instance and
        // always acts on that first one.
        if (Instance == null)
        {
            Instance = this;
        }

        Initialization();
    }

    public static void Initialization()
    {
        Instance.RefreshTexts();

        string version = TestsController.IsTestingGame() ? Instance.testingVersion : Instance.version;
        // The same plain "v" form that RefreshTexts sets.
        Instance.formattedVersion = "v" + version;

        AssetManager.SetGameVersionTMP(Instance.formattedVersion);
    }

    void OnEnable()
    {
        // Se produce cuando se activa el objeto o Monobehaviour
        LocalizationController.OnRefreshLocalizedText += RefreshTexts;
    }
    void OnDisable()
    {
        // Se produce cuando se destruye o se desactiva el objeto o Monobehaviour
        LocalizationController.OnRefreshLocalizedText -= RefreshTexts;
    }

    public static string GetGameVersion()
    {
        return Instance.version;
    }

    public static string GetFormattedGameVersion()
    {
        return Instance.formattedVersion;
    }

    public void RefreshTexts()
    {
        var ver = TestsController.IsTestingGame() ? testingVersion : version;
        // Example: version "1.2" gives "v1.2", as Initialization shows it.
        formattedVersion = "v" + ver;
        AssetManager.SetGameVersionTMP(formattedVersion);
    }

}
