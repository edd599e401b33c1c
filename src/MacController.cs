/*
 * Works out the slot's MAC address: the configured testing MAC while TestsController is testing,
 * otherwise GameManager.GetEthernetMacAddress. It keeps the address, copies it to Settings.SlotId
 * and hands it to AssetManager. Initialization repeats this on the instance registered in Awake.
 */
using System.Net.NetworkInformation;
using UnityEngine;

public class MacController : MonoBehaviour
{
    static MacController Instance;

    string macAddress;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        Initialization();
    }

    public static void Initialization()
    {
        Instance.UpdateTmpText();
    }

    public void UpdateTmpText()
    {
        macAddress = (TestsController.IsTestingGame()) ? TestsController.GetTestingMAC() : GameManager.GetEthernetMacAddress();
        Settings.SlotId = macAddress;
        AssetManager.SetMacAddressTMP(macAddress);
    }

    public static string GetMacAddress() { return Instance.macAddress; }

    public static bool WasMacFound()
    {
        // A null from GetEthernetMacAddress, when no interface passes its filters, counts as not
        // found.
        return !string.IsNullOrEmpty(GetMacAddress());
    }

    public void GetMac(string MAC)
    {
        macAddress = MAC;
    }
}
