/*
 * Commands and handlers for Wi-Fi: connecting to a network by SSID with an optional password and a
 * hidden flag, disconnecting from it, and forgetting it. Each is passed straight to the Wi-Fi
 * manager service.
 */
using FluentResults;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Services.WiFiManager;

namespace WelreNo.CyleZo.API.Commands;

public sealed record ConnectToWiFi(string Ssid, char[]? Password, bool Hidden) : ICommand<WiFiConnectState>;

public sealed class ConnectToWiFiValidator : AbstractValidator<ConnectToWiFi>
{
    /// <summary>
    /// Only the SSID is checked; a null password passes.
    /// </summary>
    public ConnectToWiFiValidator() => RuleFor(x => x.Ssid).NotEmpty();
}

public sealed class ConnectToWiFiHandler(IWiFiManagerService wiFi) : ICommandHandler<ConnectToWiFi, WiFiConnectState>
{
    /// <summary>
    /// The service's connect state is turned into a result with ToResult.
    /// </summary>
    public async ValueTask<Result<WiFiConnectState>> Handle(ConnectToWiFi request, CancellationToken cancellationToken) =>
        (await wiFi.ConnectToNetwork(request.Ssid, request.Password, request.Hidden, cancellationToken)).ToResult();
}

public sealed record DisconnectFromWiFi(string Ssid) : ICommand;

public sealed class DisconnectFromWiFiHandler(IWiFiManagerService wiFi) : ICommandHandler<DisconnectFromWiFi>
{
    public async ValueTask<Result> Handle(DisconnectFromWiFi request, CancellationToken cancellationToken)
    {
        // The result is Ok whenever the service call returns; an exception from it is not caught
        // here.
        await wiFi.DisconnectFromNetwork(request.Ssid, cancellationToken);
        return Result.Ok();
    }
}

public sealed record ForgetWiFi(string Ssid) : ICommand;

public sealed class ForgetWiFiHandler(IWiFiManagerService wiFi) : ICommandHandler<ForgetWiFi>
{
    public async ValueTask<Result> Handle(ForgetWiFi request, CancellationToken cancellationToken)
    {
        await wiFi.ForgetNetwork(request.Ssid, cancellationToken);
        return Result.Ok();
    }
}
