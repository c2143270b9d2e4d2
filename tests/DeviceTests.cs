/*
 * Integration tests drive the device endpoints through TestApp's HTTP client, and unit tests drive
 * the command services and LinuxWiFiManagerService directly. For the Linux Wi-Fi manager, a
 * Recorder takes the place of the command service: it logs each command and answers from a
 * function. Each test therefore checks both the exact nmcli lines sent and how their output is
 * parsed.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using WelreNo.CyleZo.API.Services;
using WelreNo.CyleZo.API.Services.WiFiManager;

namespace WelreNo.CyleZo.API.Tests;

public class DeviceTests
{
    [Fact]
    public async Task SerialNumberAndClassificationPackages()
    {
        await using var app = new TestApp();
        var client = app.CreateClient();
        // Until app.CreateFacilityAsync has been called with this client, the endpoint answers
        // 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/device/serial-number")).StatusCode);
        await app.CreateFacilityAsync(client);

        var serial = await client.GetFromJsonAsync<JsonElement>("/device/serial-number");
        Assert.Equal(TestApp.SerialNumber, serial.GetProperty("serialNumber").GetString());
        var packages = await client.GetFromJsonAsync<JsonElement>("/classification-package");
        // Every package needs a non-empty name. The next line requires at least one package,
        // because Assert.All passes on an empty array.
        Assert.All(packages.EnumerateArray(), p => Assert.NotEmpty(p.GetProperty("name").GetString()!));
        Assert.NotEqual(0, packages.GetArrayLength());
    }

    [Fact]
    public async Task WiFiScanConnectKnownStatusDisconnectForget()
    {
        await using var app = new TestApp();
        var client = app.CreateClient();
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/device/wifi")).StatusCode);
        await app.CreateFacilityAsync(client);

        // Takes the SSID of the first scanned network, which a later scan expects to show as
        // connected.
        var ssid = (await client.GetFromJsonAsync<JsonElement>("/device/wifi")).GetProperty("networks")[0].GetProperty("ssid").GetString()!;
        Assert.False(await client.GetFromJsonAsync<bool>("/device/wifi/status"));
        // An empty SSID fails validation with 422, the status ApiValidationProblemDetails sets.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await client.PostAsJsonAsync("/device/wifi/connect", new { ssid = "" })).StatusCode);
        // An SSID the scan did not list, sent without the hidden flag, answers the state "Error"
        // as a JSON string.
        Assert.Equal("Error", await (await client.PostAsJsonAsync("/device/wifi/connect", new { ssid = "nowhere" })).Content.ReadFromJsonAsync<string>());
        Assert.Equal("Connected", await (await client.PostAsJsonAsync("/device/wifi/connect", new { ssid, password = "pw" })).Content.ReadFromJsonAsync<string>());

        Assert.True(await client.GetFromJsonAsync<bool>("/device/wifi/status"));
        Assert.True((await client.GetFromJsonAsync<JsonElement>("/device/wifi")).GetProperty("networks")[0].GetProperty("connected").GetBoolean());
        // Exactly one known network is expected: the one just connected.
        var known = Assert.Single((await client.GetFromJsonAsync<JsonElement>("/device/wifi/known")).EnumerateArray());
        Assert.Equal(ssid, known.GetProperty("ssid").GetString());

        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsJsonAsync("/device/wifi/disconnect", new { ssid })).StatusCode);
        Assert.False(await client.GetFromJsonAsync<bool>("/device/wifi/status"));
        // Forgetting answers 204 and leaves the known list empty.
        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"/device/wifi/{ssid}")).StatusCode);
        Assert.Equal(0, (await client.GetFromJsonAsync<JsonElement>("/device/wifi/known")).GetArrayLength());
    }

    [Theory]
    [InlineData("local")]
    [InlineData(SSHSystemCommandService.Type)]
    public async Task CommandsKeepQuotesAndLargeOutput(string type)
    {
        // Putting the stubs folder first on PATH makes the programs the services start resolve
        // there first; the path climbs four levels up from the test output folder.
        Environment.SetEnvironmentVariable("PATH", Path.GetFullPath("../../../../stubs", AppContext.BaseDirectory) + ":" + Environment.GetEnvironmentVariable("PATH"));
        ISystemCommandService service = type == "local" ? new SystemCommandService(new()) : new SSHSystemCommandService(new());
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        // printf prints a"b\c with no newline, which is 5 characters, and head adds 100000 zero
        // bytes. The expected output is therefore those 5 characters and a total length of 100005.
        // This checks that quoting survives and that large output is read in full within the
        // 20-second timeout.
        var result = await service.Run("printf '%s' 'a\"b\\c'; head -c 100000 /dev/zero", timeout.Token);

        Assert.True(result.Success);
        Assert.Equal(("a\"b\\c", 100005), (result.Output[..5], result.Output.Length));
    }

    private sealed class Recorder(Func<string, SystemCommandResult> answer) : ISystemCommandService
    {
        public List<string> Commands { get; } = [];

        public Task<SystemCommandResult> Run(string command, CancellationToken cancellationToken)
        {
            Commands.Add(command);
            return Task.FromResult(answer(command));
        }
    }

    /// <summary>
    /// Builds a result whose Success is true exactly when the exit code is 0.
    /// </summary>
    private static SystemCommandResult Out(string output, int exitCode = 0) =>
        new() { Output = output, ExitCode = exitCode, Success = exitCode == 0 };

    /// <summary>
    /// Each line is one nmcli terse row: in-use mark, BSSID, SSID, channel, signal and security,
    /// with colons inside a field escaped as \:. The first row expects "*" to mean connected, BSSID
    /// AA:BB, SSID Home:Net, channel 6, signal 70, and WPA2 read as WPA2Personal. "WPA1 WPA2"
    /// expects WPA1, 802.1X expects Open, and an empty SSID expects Hidden with no networks listed.
    /// </summary>
    [Theory]
    [InlineData(@"*:AA\:BB:Home\:Net:6:70:WPA2", "Home:Net", WiFiNetworkSecurity.WPA2Personal)]
    [InlineData(@" :AA\:BB:Lab:6:70:WPA1 WPA2", "Lab", WiFiNetworkSecurity.WPA1)]
    [InlineData(@" :AA\:BB:Lab:6:70:802.1X", "Lab", WiFiNetworkSecurity.Open)]
    [InlineData(@" :AA\:BB::6:70:WPA3", null, WiFiNetworkSecurity.WPA3)]
    public async Task ScanParsesTerseOutput(string line, string? ssid, WiFiNetworkSecurity security)
    {
        var commands = new Recorder(_ => Out(line + "\n"));
        var result = await new LinuxWiFiManagerService(commands).ScanNetworksAsync();

        // The scan must send exactly this one command.
        Assert.Equal("nmcli -t -f in-use,bssid,ssid,chan,signal,security dev wifi", Assert.Single(commands.Commands));
        Assert.Equal(ssid is null, result.Hidden);
        if (ssid is null)
        {
            Assert.Empty(result.Networks);
            return;
        }
        var network = Assert.Single(result.Networks);
        Assert.Equal((ssid, line[0] == '*'), (network.Ssid, network.Connected));
        var ap = Assert.Single(network.AccessPoints);
        Assert.Equal(("AA:BB", 6, 70, security), (ap.Bssid, ap.Channel, ap.Signal, ap.Security));
    }

    /// <summary>
    /// A known network without a password comes up with con up, and a hidden one connects with
    /// "hidden yes". The password p'w is single-quoted, with the quote written as '\''. The terse
    /// query answers "no:Home" only in the case that marks Home as known.
    /// </summary>
    [Theory]
    [InlineData(null, false, true, "nmcli con up 'Home'")]
    [InlineData(null, true, false, "nmcli dev wifi connect 'Home' hidden yes")]
    [InlineData("p'w", false, false, @"nmcli dev wifi connect 'Home' password 'p'\''w' ")]
    public async Task ConnectSendsOneCommand(string? password, bool hidden, bool known, string expected)
    {
        var commands = new Recorder(c => Out(c.StartsWith("nmcli -t") && known ? "no:Home\n" : "yes:Other\n"));
        var state = await new LinuxWiFiManagerService(commands).ConnectToNetwork("Home", password?.ToCharArray(), hidden);

        Assert.Equal(WiFiConnectState.Connected, state);
        // Only the last command is compared, so an earlier lookup command is allowed.
        Assert.Equal(expected, commands.Commands.Last());
    }

    [Fact]
    public async Task FailedConnectDeletesTheConnection()
    {
        // Every command containing "connect" exits with 10, so the connect fails while the cleanup
        // succeeds.
        var commands = new Recorder(c => Out("", c.Contains("connect") ? 10 : 0));
        var state = await new LinuxWiFiManagerService(commands).ConnectToNetwork("Home", "x".ToCharArray(), false);

        Assert.Equal(WiFiConnectState.Error, state);
        // With a password given, the expected list holds no lookup query: the failed connect is
        // followed only by deleting the connection named after the SSID.
        Assert.Equal(new[] { "nmcli dev wifi connect 'Home' password 'x' ", "nmcli con delete 'Home'" }, commands.Commands);
    }

    [Fact]
    public async Task KnownStatusDisconnectAndForget()
    {
        // The connection list shows Home:1, written with an escaped colon, as active and Lab as
        // inactive. The type query shows only ethernet as active, so the Wi-Fi status must be
        // false.
        var commands = new Recorder(c => Out(c.Contains("active,type") ? "yes:802-3-ethernet\nno:802-11-wireless\n" : "yes:Home\\:1\nno:Lab\n"));
        var service = new LinuxWiFiManagerService(commands);

        Assert.Equal(new[] { ("Home:1", true), ("Lab", false) }, (await service.GetKnownNetworksAsync()).Select(k => (k.Ssid, k.Connected)));
        Assert.False(await service.GetWifiStatus());
        await service.DisconnectFromNetwork("Lab");
        await service.ForgetNetwork("Lab");
        // The commands must come in exactly this order: known list, status, then con down and con
        // delete, both by name.
        Assert.Equal(new[] { "nmcli -t -f active,name con", "nmcli -t -f active,type con", "nmcli con down 'Lab'", "nmcli con delete 'Lab'" }, commands.Commands);
    }
}
