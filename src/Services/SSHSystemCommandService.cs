/*
 * Runs a command on the machine at the default gateway address over ssh, as an
 * ISystemCommandService. Run first gets that address from GetHostIp, which reads "ip route" on the
 * first call and keeps the result in hostIp for later calls. It then starts ssh, or sshpass
 * wrapping ssh when a password is configured, reads stdout and stderr together, and returns them
 * with the exit code.
 */
using System.Diagnostics;
using WelreNo.CyleZo.API.Options;

namespace WelreNo.CyleZo.API.Services;
public class SSHSystemCommandService : ISystemCommandService {
    /// <summary>
    /// Used as the ssh program name and, in the sshpass case, as the argument naming the program
    /// sshpass starts.
    /// </summary>
    public const string Type = "ssh";

    private readonly SystemCommandOptions _options;

    private string hostIp;

    public SSHSystemCommandService(SystemCommandOptions options) {
        _options = options;
    }

    public async Task<SystemCommandResult> Run(string command, CancellationToken cancellationToken) {
        string host = await GetHostIp(cancellationToken);
        string user = _options.User ?? "root";
        var startInfo = new ProcessStartInfo(Type) {
            ArgumentList = { "-o", "StrictHostKeyChecking=no", $"{user}@{host}", command },
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // ssh takes no password in its target: sshpass types it in from SSHPASS.
        if (_options.Password != null) {
            // Inserting at 0 and then 1 gives "sshpass -e ssh -o StrictHostKeyChecking=no
            // user@host command", so the original ssh arguments follow unchanged.
            startInfo.ArgumentList.Insert(0, "-e");
            startInfo.ArgumentList.Insert(1, Type);
            startInfo.FileName = "sshpass";
            startInfo.Environment["SSHPASS"] = _options.Password;
        }

        using var process = Process.Start(startInfo);
        // On cancellation the child is killed; disposing the registration when Run returns removes
        // the callback.
        using var kill = cancellationToken.Register(() => process.Kill());
        Console.WriteLine($"Executing system command: {process.StartInfo.FileName} {user}@{host}");
        // Both pipes start draining before the wait, so a full stderr or stdout buffer cannot
        // stall the child while only the other is read.
        var output = process.StandardOutput.ReadToEndAsync(cancellationToken);
        var error = process.StandardError.ReadToEndAsync(cancellationToken);
        await process.WaitForExitAsync(cancellationToken);

        return new SystemCommandResult {
            Output = await output,
            Error = await error,
            ExitCode = process.ExitCode,
            Success = process.ExitCode == 0,
        };
    }

    private async Task<string> GetHostIp(CancellationToken cancellationToken) {
        if (hostIp == null) {
            using Process process = Process.Start(new ProcessStartInfo("sh") {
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
            await process.StandardOutput.ReadToEndAsync(cancellationToken);
        }

        // hostIp is still null here when no "default via" line appeared; the ! operator does not
        // change that.
        return hostIp!;
    }
}
