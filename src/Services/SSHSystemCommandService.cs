using System.Diagnostics;
using WelreNo.CyleZo.API.Options;

namespace WelreNo.CyleZo.API.Services;
public class SSHSystemCommandService : ISystemCommandService {
    public const string Type = "ssh";

    private readonly SystemCommandOptions _options;

    private string hostIp;

    public SSHSystemCommandService(SystemCommandOptions options) {
        _options = options;
    }

    public async Task<SystemCommandResult> Run(string command, CancellationToken cancellationToken) {
        string host = await GetHostIp(cancellationToken);
        string user = _options.User ?? "root";
        string password = _options.Password != null ? $":{_options.Password}" : "";

        var process = Process.Start(new ProcessStartInfo(Type) {
            Arguments = $"-o StrictHostKeyChecking=no {user}{password}@{host} \"{command}\"",
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        Console.WriteLine($"Executing system command: {process.StartInfo.FileName} {user}@{host}");
        await process.WaitForExitAsync(cancellationToken);

        var result = new SystemCommandResult();

        result.Output = await process.StandardOutput.ReadToEndAsync(cancellationToken);
        result.Error = await process.StandardError.ReadToEndAsync(cancellationToken);
        result.ExitCode = process.ExitCode;
        result.Success = process.ExitCode == 0;

        return result;
    }

    private async Task<string> GetHostIp(CancellationToken cancellationToken) {
        if (hostIp == null) {
            Process process = Process.Start(new ProcessStartInfo("sh") {
                Arguments = "-c \"ip route\"",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });

            string? line;
            do {
                line = await process.StandardOutput.ReadLineAsync(cancellationToken);
                if (line?.StartsWith("default via ") ?? false) {
                    hostIp = line.Split(" ").Where(v => !string.IsNullOrWhiteSpace(v)).Skip(2).FirstOrDefault();
                }
            } while (line != null && hostIp == null);

            await process.WaitForExitAsync(cancellationToken);
            var error = await process.StandardOutput.ReadToEndAsync(cancellationToken);
        }

        return hostIp!;
    }
}
