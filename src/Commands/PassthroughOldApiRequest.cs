/*
 * Forwards the incoming HTTP request to another API through a named HttpClient, handing the
 * current HttpContext to a proxy extension that sends it. The client factory is checked for null
 * at construction. The context accessor is read only inside Handle, so the handler must run during
 * a live request. Success is returned once the send completes, and failures surface as exceptions.
 */
using WelreNo.CyleZo.API.Extensions;
using WelreNo.CyleZo.API.Messaging;
using FluentResults;
using Microsoft.AspNetCore.Http;
using static WelreNo.CyleZo.API.Extensions.ProxyExtensions;

namespace WelreNo.CyleZo.API.Commands;

/// <summary>
/// Represents a command to pass the current request through to the old API.
/// </summary>
public sealed record PassthroughOldApiRequest : ICommand;

/// <summary>
/// Represents the <see cref="PassthroughOldApiRequest"/> handler.
/// </summary>
public sealed class PassthroughOldApiRequestHandler : ICommandHandler<PassthroughOldApiRequest>
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public PassthroughOldApiRequestHandler(
        IHttpClientFactory httpClientFactory,
        IHttpContextAccessor httpContextAccessor)
    {
        _httpClientFactory = httpClientFactory
            ?? throw new ArgumentNullException(nameof(httpClientFactory));
        _httpContextAccessor = httpContextAccessor;
    }

    // Process the request
    public async ValueTask<Result> Handle(PassthroughOldApiRequest request, CancellationToken cancellationToken)
    {
        // The client is resolved by name, so its base address and handlers come from whatever
        // registration uses the ApiPassthrough name.
        var httpClient = _httpClientFactory.CreateClient("ApiPassthrough");
        await httpClient.SendProxyRequestAsync(_httpContextAccessor.HttpContext, cancellationToken);

        return Result.Ok();
    }
}
