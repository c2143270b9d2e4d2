namespace WelreNo.CyleZo.API.Services;

/// <summary>Runs a shell command and gives back what it printed and how it ended.</summary>
public interface ISystemCommandService
{
    Task<SystemCommandResult> Run(string command, CancellationToken cancellationToken);
}

public sealed class SystemCommandResult
{
    public string Output { get; set; } = string.Empty;
    public string Error { get; set; } = string.Empty;
    public int ExitCode { get; set; }
    public bool Success { get; set; }
}
