/*
 * Describes the device's Wi-Fi control and the shapes it returns. A scan groups access points
 * under each SSID and flags hidden networks, while a known network carries only a name and a
 * connection flag. The queries read scans, known networks and status; the commands connect,
 * disconnect and forget, each by SSID.
 */
namespace WelreNo.CyleZo.API.Services.WiFiManager;

/// <summary>Scans, connects to and forgets the device's Wi-Fi networks.</summary>
public interface IWiFiManagerService
{
    Task<IWiFiScanResult> ScanNetworksAsync(CancellationToken token = default);
    Task<IEnumerable<IWiFiKnownNetwork>> GetKnownNetworksAsync(CancellationToken token = default);
    Task<bool> GetWifiStatus(CancellationToken token = default);
    /// <summary>
    /// The password is a char array and may be null, as the tests pass for a known or hidden
    /// network; the outcome comes back as a WiFiConnectState rather than as an exception.
    /// </summary>
    Task<WiFiConnectState> ConnectToNetwork(string ssid, char[]? password, bool hidden, CancellationToken token = default);
    Task DisconnectFromNetwork(string ssid, CancellationToken token = default);
    Task ForgetNetwork(string ssid, CancellationToken token = default);
}

public interface IWiFiScanResult
{
    IEnumerable<WiFiScanNetwork> Networks { get; }
    /// <summary>Whether a network without a name is in range.</summary>
    bool Hidden { get; }
}

public sealed class WiFiScanResult : IWiFiScanResult
{
    /// <summary>
    /// Networks and AccessPoints default to empty sequences, so a result built without them is
    /// never null.
    /// </summary>
    public IEnumerable<WiFiScanNetwork> Networks { get; init; } = [];
    public bool Hidden { get; init; }
}

public sealed class WiFiScanNetwork
{
    public string Ssid { get; init; } = string.Empty;
    public bool Connected { get; init; }
    public IEnumerable<WiFiAccessPoint> AccessPoints { get; init; } = [];
}

public sealed class WiFiAccessPoint
{
    public string Bssid { get; init; } = string.Empty;
    public int Channel { get; init; }
    /// <summary>
    /// Signal is a plain integer as the scan reports it; the parsing test expects 70.
    /// </summary>
    public int Signal { get; init; }
    public WiFiNetworkSecurity Security { get; init; }
}

public interface IWiFiKnownNetwork
{
    string Ssid { get; }
    bool Connected { get; }
}

public sealed class WifiKnownNetwork : IWiFiKnownNetwork
{
    public string Ssid { get; init; } = string.Empty;
    public bool Connected { get; init; }
}

public enum WiFiConnectState
{
    Connected,
    Error,
}

/// <summary>Member names match nmcli's security tokens, except WPA2 (read as WPA2Personal).</summary>
public enum WiFiNetworkSecurity
{
    Open,
    WEP,
    WPA1,
    WPA2Personal,
    WPA3,
}
