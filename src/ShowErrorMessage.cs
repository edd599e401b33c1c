/*
 * Shows the shared static input string in this object's TextMeshPro text by copying it every frame
 * in Update. The static Refresh methods, called from anywhere, change what every instance shows on
 * the next frame.
 */
using TMPro;
using UnityEngine;

public class ShowErrorMessage : MonoBehaviour
{
    private TextMeshProUGUI message;
    public static string input = "";

    void Start()
    {
        message = GetComponent<TextMeshProUGUI>();
    }

    private void OnEnable()
    {
        LocalizationController.OnRefreshLocalizedText += RefreshTexts;
    }

    private void OnDisable()
    {
        LocalizationController.OnRefreshLocalizedText -= RefreshTexts;
    }

    private void Update()
    {
        message.text = input;
    }

    public static void RefreshErrorNoInternetConnection()
    {
        input = LocalizationController.Instance.GetErrorNoInternetConnectionOnStart();
    }

    public static void RefreshErrorLoadingJackpots()
    {
        input = LocalizationController.Instance.GetLoadingJackpots();
    }

    public static void RefreshErrorMessageMacAddressNotFound()
    {
        input = LocalizationController.Instance.GetErrorMacAddressNotFound();
    }

    public static void RefreshDownloadingImages()
    {
        input = "Descargando Imagenes...";
    }

    /// <summary>
    /// Each call overwrites input, so the loading-jackpots text is the one left showing. This runs
    /// on each localization refresh while the component is enabled.
    /// </summary>
    public static void RefreshTexts()
    {
        RefreshErrorNoInternetConnection();
        RefreshErrorMessageMacAddressNotFound();
        RefreshErrorLoadingJackpots();
    }
}
