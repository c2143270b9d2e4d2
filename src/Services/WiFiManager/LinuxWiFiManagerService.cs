/*
 * Manages Wi-Fi through NetworkManager's nmcli, sending each command string to the injected
 * ISystemCommandService. Scanning and listing known networks parse nmcli's terse (-t) output,
 * where fields are separated by colons and literal colons appear as "\:". Values placed into
 * command lines go through Quote for single-quote shell quoting. ConnectToNetwork calls
 * GetKnownNetworksAsync to choose between bringing up a saved connection and creating a new one,
 * and it deletes the connection when the attempt fails.
 */
using System.Text.RegularExpressions;

namespace WelreNo.CyleZo.API.Services.WiFiManager;
internal sealed class LinuxWiFiManagerService : IWiFiManagerService {
    private readonly ISystemCommandService _systemCommandService;

    public LinuxWiFiManagerService(ISystemCommandService systemCommandService) {
        _systemCommandService = systemCommandService;
    }

    public async Task<IWiFiScanResult> ScanNetworksAsync(CancellationToken token = default) {
        // The fields come in the order in-use, bssid, ssid, chan, signal, security, which are
        // indices 0 to 5 below.
        var result = await _systemCommandService.Run("nmcli -t -f in-use,bssid,ssid,chan,signal,security dev wifi", token);
        IEnumerable<string[]> networks = result.Output
            .Split("\n", StringSplitOptions.None)
            .Where(v => !string.IsNullOrWhiteSpace(v))
            .Select(v => Regex.Split(v, @"(?<!\\):").Select(a => a.Replace("\\:", ":")).ToArray())
            ;
        // Rows are grouped by SSID into one network per name with one access point per row. The
        // network counts as connected if any row has "*" in the in-use field.
        IEnumerable<WiFiScanNetwork> groups = networks.GroupBy(v => v[2]).Select(networks => new WiFiScanNetwork {
            Ssid = networks.Key,
            Connected = networks.Any(v => v[0] == "*"),
            AccessPoints = networks.Select(v => new WiFiAccessPoint() {
                Bssid = v[1],
                Channel = int.Parse(v[3]),
                Signal = int.Parse(v[4]),
                Security = ParseWifiNetworkSecurity(v[5]),
            })
        });
        return new WiFiScanResult {
            Networks = groups.Where(v => !string.IsNullOrWhiteSpace(v.Ssid)),
            Hidden = groups.Any(v => string.IsNullOrWhiteSpace(v.Ssid)),
        };
    }

    public async Task<IEnumerable<IWiFiKnownNetwork>> GetKnownNetworksAsync(CancellationToken token = default) {
        var result = await _systemCommandService.Run("nmcli -t -f active,name con", token);
        IEnumerable<string[]> knownNetworks = result.Output
            .Split("\n", StringSplitOptions.None)
            .Where(v => !string.IsNullOrWhiteSpace(v))
            .Select(v => Regex.Split(v, @"(?<!\\):").Select(a => a.Replace("\\:", ":")).ToArray())
            ;
        return knownNetworks.Select(v => new WifiKnownNetwork {
            Connected = v[0] == "yes",
            Ssid = v[1],
        });
    }

    public async Task<bool> GetWifiStatus(CancellationToken token = default) {
        var result = await _systemCommandService.Run("nmcli -t -f active,type con", token);
        // Only the active and type fields are read. A connection counts as Wi-Fi when its type
        // contains "wireless" or "wifi", and the result is true if any such connection is active.
        return result.Output
            .Split("\n", StringSplitOptions.None)
            .Where(v => !string.IsNullOrWhiteSpace(v))
            .Select(v => v.Split(":", StringSplitOptions.None))
            .Where(v => v[1].Contains("wireless") || v[1].Contains("wifi"))
            .Any(v => v[0].StartsWith("yes"));
    }

    public async Task<WiFiConnectState> ConnectToNetwork(string ssid, char[]? password, bool hidden, CancellationToken token = default) {
        var hiddenArg = hidden ? "hidden yes" : "";
        SystemCommandResult result;
        // With no password, a saved connection whose name equals the SSID is brought up. Otherwise
        // nmcli tries to connect without a password.
        if (password == null) {
            IEnumerable<IWiFiKnownNetwork> knownNetworks = await GetKnownNetworksAsync(token);
            if (knownNetworks.Any(v => v.Ssid == ssid)) {
                result = await _systemCommandService.Run($"nmcli con up {Quote(ssid)}", token);
            } else {
                result = await _systemCommandService.Run($"nmcli dev wifi connect {Quote(ssid)} {hiddenArg}", token);
            }
        } else {
            // The password characters are joined into a string only to build the command line.
            result = await _systemCommandService.Run($"nmcli dev wifi connect {Quote(ssid)} password {Quote(string.Join("", password))} {hiddenArg}", token);
        }

        if (result.Success) {
            return WiFiConnectState.Connected;
        } else {
            // Clean up, if exists. Because we can connect only to one wifi network at a time
            await _systemCommandService.Run($"nmcli con delete {Quote(ssid)}", token);
            return WiFiConnectState.Error;
        }
    }

    public async Task DisconnectFromNetwork(string ssid, CancellationToken token = default) {
        await _systemCommandService.Run($"nmcli con down {Quote(ssid)}", token);
    }

    public async Task ForgetNetwork(string ssid, CancellationToken token = default) {
        await _systemCommandService.Run($"nmcli con delete {Quote(ssid)}", token);
    }

    private static string Quote(string? value) {
        // Each ' inside the value becomes '\'' and the whole value is wrapped in single quotes, so
        // O'Neil becomes 'O'\''Neil'. A null value gives ''.
        return $"'{value?.Replace("'", "'\\''")}'";
    }

    private static WiFiNetworkSecurity ParseWifiNetworkSecurity(string security) {
        // Tokens are checked in order and the first one recognized wins. "WPA2" maps to
        // WPA2Personal, other tokens are matched against the enum names, and an empty or
        // unrecognized string yields Open.
        string[] parts = security.Split(" ", StringSplitOptions.None);
        foreach (var part in parts) {
            WiFiNetworkSecurity? result = null;
            if (part == "WPA2") {
                result = WiFiNetworkSecurity.WPA2Personal;
            } else if (Enum.TryParse<WiFiNetworkSecurity>(part, out var parsed)) {
                result = parsed;
            }

            if (result != null) return (WiFiNetworkSecurity)result;
        }

        return WiFiNetworkSecurity.Open;
    }
}
