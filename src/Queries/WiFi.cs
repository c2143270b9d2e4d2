/*
 * Three read-only Wi-Fi queries. Each one forwards to IWiFiManagerService and wraps the awaited
 * value as a successful Result.
 */
using FluentResults;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Services.WiFiManager;

namespace WelreNo.CyleZo.API.Queries;

/// <summary>Networks in range.</summary>
public sealed record GetWiFiNetworks : IQuery<IWiFiScanResult>;

public sealed class GetWiFiNetworksHandler(IWiFiManagerService wiFi) : IQueryHandler<GetWiFiNetworks, IWiFiScanResult>
{
    /// <summary>
    /// No value becomes a failure here: an exception thrown by the service propagates out of Handle
    /// rather than turning into a failed Result.
    /// </summary>
    public async ValueTask<Result<IWiFiScanResult>> Handle(GetWiFiNetworks request, CancellationToken cancellationToken) =>
        (await wiFi.ScanNetworksAsync(cancellationToken)).ToResult();
}

/// <summary>Saved networks.</summary>
public sealed record GetKnownWiFiNetworks : IQuery<IEnumerable<IWiFiKnownNetwork>>;

public sealed class GetKnownWiFiNetworksHandler(IWiFiManagerService wiFi) : IQueryHandler<GetKnownWiFiNetworks, IEnumerable<IWiFiKnownNetwork>>
{
    public async ValueTask<Result<IEnumerable<IWiFiKnownNetwork>>> Handle(GetKnownWiFiNetworks request, CancellationToken cancellationToken) =>
        (await wiFi.GetKnownNetworksAsync(cancellationToken)).ToResult();
}

/// <summary>Whether a Wi-Fi connection is active.</summary>
public sealed record GetWiFiStatus : IQuery<bool>;

public sealed class GetWiFiStatusHandler(IWiFiManagerService wiFi) : IQueryHandler<GetWiFiStatus, bool>
{
    /// <summary>
    /// The answer is whatever the service reports; with the in-memory service it is true exactly
    /// while some network is marked connected.
    /// </summary>
    public async ValueTask<Result<bool>> Handle(GetWiFiStatus request, CancellationToken cancellationToken) =>
        (await wiFi.GetWifiStatus(cancellationToken)).ToResult();
}
