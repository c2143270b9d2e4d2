using System.Diagnostics;

namespace WelreNo.CyleZo.API.Services;
public class SystemCommandService : ISystemCommandService {
    private readonly Options.SystemCommandOptions _options;

    public SystemCommandService(Options.SystemCommandOptions options) {
        _options = options;
    }

    public async Task<SystemCommandResult> Run(string command, CancellationToken cancellationToken) {
        var process = Process.Start(new ProcessStartInfo("sh") {
            Arguments = $"-c \"{command}\"",
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        await process.WaitForExitAsync(cancellationToken);

        var result = new SystemCommandResult();

        result.Output = await process.StandardOutput.ReadToEndAsync(cancellationToken);
        result.Error = await process.StandardError.ReadToEndAsync(cancellationToken);
        result.ExitCode = process.ExitCode;
        result.Success = process.ExitCode == 0;

        return result;
    }
}
