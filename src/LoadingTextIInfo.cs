/*
 * Fills two labels with the MAC address and the formatted game version on start, showing whatever
 * GameVersion holds at that moment, and colours both white.
 */
using TMPro;
using UnityEngine;

public class LoadingTextIInfo : MonoBehaviour
{
    public TextMeshProUGUI macAddress_TMP;
    public TextMeshProUGUI gameVersion_TMP;

    void Start()
    {
        macAddress_TMP.text = MacController.GetMacAddress();
        macAddress_TMP.color = Color.white;
        gameVersion_TMP.text = GameVersion.GetFormattedGameVersion();
        gameVersion_TMP.color = Color.white;
    }
}
