// Replacement for Plugin.Connectivity: the connection state is read from this machine's network
// interfaces. The setting DORRIDEX_NETWORK, when set, names the connection types instead
// (for example "Cellular" or "WiFi,Cellular"; "none" means offline), as a phone's radio would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType
    {
        Cellular,
        WiFi,
        Desktop,
        Wimax,
        Other,
        Bluetooth
    }

    /// <summary>
    /// The library's IConnectivity also has a ConnectivityChanged event and reachability checks.
    /// This one has only these two properties, so a change of network is seen only by reading them
    /// again.
    /// </summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }
        IEnumerable<ConnectionType> ConnectionTypes { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }

    class ConnectivityImplementation : IConnectivity
    {
        public bool IsConnected
        {
            get { return ConnectionTypes.Any(); }
        }

        public IEnumerable<ConnectionType> ConnectionTypes
        {
            get
            {
                var setting = Environment.GetEnvironmentVariable("DORRIDEX_NETWORK");
                if (!string.IsNullOrEmpty(setting))
                {
                    return setting.Split(',')
                        .Select(s => s.Trim())
                        .Where(s => !string.Equals(s, "none", StringComparison.OrdinalIgnoreCase))
                        .Select(s => (ConnectionType)Enum.Parse(typeof(ConnectionType), s, true))
                        .Distinct()
                        .ToList();
                }

                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up
                                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(n => ToConnectionType(n.NetworkInterfaceType))
                    .Distinct()
                    .ToList();
            }
        }

        static ConnectionType ToConnectionType(NetworkInterfaceType type)
        {
            switch (type)
            {
                case NetworkInterfaceType.Wireless80211:
                    return ConnectionType.WiFi;
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.GigabitEthernet:
                case NetworkInterfaceType.FastEthernetT:
                    return ConnectionType.Desktop;
                case NetworkInterfaceType.Ppp:
                case NetworkInterfaceType.Wwanpp:
                case NetworkInterfaceType.Wwanpp2:
                    return ConnectionType.Cellular;
                case NetworkInterfaceType.Wman:
                    return ConnectionType.Wimax;
                default:
                    return ConnectionType.Other;
            }
        }
    }
}
