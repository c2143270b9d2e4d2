/*
 * Runs a command string through "sh -c" on the local machine and returns its standard output,
 * standard error and exit code, with Success meaning exit code zero. Cancellation kills the child
 * through a registration that is disposed when Run returns.
 */
using System.Diagnostics;

namespace WelreNo.CyleZo.API.Services;
public class SystemCommandService : ISystemCommandService {
    private readonly Options.SystemCommandOptions _options;

    public SystemCommandService(Options.SystemCommandOptions options) {
        _options = options;
    }

    public async Task<SystemCommandResult> Run(string command, CancellationToken cancellationToken) {
        using var process = Process.Start(new ProcessStartInfo("sh") {
            ArgumentList = { "-c", command },
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        using var kill = cancellationToken.Register(() => process.Kill());
        // Both pipes are read before waiting for exit, so large output on either one cannot block
        // the child.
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
}
