/*
 * Lists the MAC addresses of network interfaces that are up and not loopback, in the order the
 * system reports them.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;

public static class NetworkUtils
{
    public static List<string> GetMacAddresses()
    {
        List<string> macAddresses = new List<string>();

        foreach (NetworkInterface iface in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (iface.OperationalStatus == OperationalStatus.Up && 
                iface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            {
                // PhysicalAddress.ToString gives hex digits without separators; an interface
                // without a hardware address yields an empty string and is skipped.
                string macAddress = iface.GetPhysicalAddress().ToString();
                
                if (!string.IsNullOrWhiteSpace(macAddress))
                {
                    macAddresses.Add(macAddress);
                }
            }
        }

        return macAddresses;
    }
}
