/*
 * Simulates Wi-Fi in memory. Two fixed networks are in range, a set holds the known SSIDs and one
 * field holds the connected SSID. Every method takes the same lock, and the queries build new
 * lists inside it, so callers get a snapshot that later connects or forgets do not change.
 * Connecting adds the SSID to the known set; forgetting removes it and disconnects it if it was
 * connected.
 */
namespace WelreNo.CyleZo.API.Services.WiFiManager;

/// <summary>Keeps a few networks in memory; connecting marks one connected and known.</summary>
public sealed class MockWiFiManagerService : IWiFiManagerService
{
    private readonly object _lock = new();
    /// <summary>
    /// The scan entries are fixed sample data; Hidden is never set, so every scan reports it as
    /// false.
    /// </summary>
    private readonly List<WiFiScanNetwork> _inRange =
    [
        new() { Ssid = "Clinic", AccessPoints = [new() { Bssid = "02:00:00:00:00:01", Channel = 6, Signal = 80, Security = WiFiNetworkSecurity.WPA2Personal }] },
        new() { Ssid = "Guest", AccessPoints = [new() { Bssid = "02:00:00:00:00:02", Channel = 11, Signal = 55, Security = WiFiNetworkSecurity.Open }] },
    ];
    private readonly HashSet<string> _known = [];
    private string? _connected;

    public Task<IWiFiScanResult> ScanNetworksAsync(CancellationToken token = default)
    {
        lock (_lock)
        {
            // Connected is computed from _connected at scan time, so at most one network shows as
            // connected.
            IWiFiScanResult result = new WiFiScanResult
            {
                Networks = _inRange.Select(n => new WiFiScanNetwork { Ssid = n.Ssid, Connected = n.Ssid == _connected, AccessPoints = n.AccessPoints }).ToList(),
            };
            return Task.FromResult(result);
        }
    }

    public Task<IEnumerable<IWiFiKnownNetwork>> GetKnownNetworksAsync(CancellationToken token = default)
    {
        lock (_lock)
        {
            return Task.FromResult<IEnumerable<IWiFiKnownNetwork>>(
                _known.Select(s => new WifiKnownNetwork { Ssid = s, Connected = s == _connected }).ToList());
        }
    }

    public Task<bool> GetWifiStatus(CancellationToken token = default)
    {
        lock (_lock) return Task.FromResult(_connected != null);
    }

    public Task<WiFiConnectState> ConnectToNetwork(string ssid, char[]? password, bool hidden, CancellationToken token = default)
    {
        lock (_lock)
        {
            // Unless the hidden flag is set, the SSID must be in range: "nowhere" gives Error,
            // while a hidden connect accepts any name. The password is never checked.
            if (!hidden && _inRange.All(n => n.Ssid != ssid)) return Task.FromResult(WiFiConnectState.Error);
            _known.Add(ssid);
            // A new connect replaces any earlier connection without a separate disconnect, and the
            // earlier network stays known.
            _connected = ssid;
            return Task.FromResult(WiFiConnectState.Connected);
        }
    }

    public Task DisconnectFromNetwork(string ssid, CancellationToken token = default)
    {
        // Disconnecting any network other than the connected one changes nothing.
        lock (_lock) if (_connected == ssid) _connected = null;
        return Task.CompletedTask;
    }

    public Task ForgetNetwork(string ssid, CancellationToken token = default)
    {
        lock (_lock)
        {
            _known.Remove(ssid);
            if (_connected == ssid) _connected = null;
        }
        return Task.CompletedTask;
    }
}
