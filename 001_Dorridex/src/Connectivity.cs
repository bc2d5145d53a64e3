/*
 * Wraps the connectivity plugin's current state as static queries used to decide whether, and how
 * visibly, network work runs.
 */
namespace Dorridex
{
    using System.Linq;
    using Plugin.Connectivity;
    using Plugin.Connectivity.Abstractions;

    public static class Connectivity
    {
        public static bool IsConnected
        {
            get { return CrossConnectivity.Current.IsConnected; }
        }

        public static bool IsCellularOnly
        {
            // True only when exactly one connection type is reported and it is Cellular; Wi-Fi
            // plus cellular gives false.
            get { return CrossConnectivity.Current.ConnectionTypes.Count() == 1 && CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.Cellular); }
        }

        public static string ConnectionTypes
        {
            get { return string.Join(",", CrossConnectivity.Current.ConnectionTypes.OrderBy(c => c)); }
        }
    }
}
