/*
 * Signs the current user out by first disposing the server-side session and then removing the
 * cookie authentication ticket from the current HTTP request.
 */
using WelreNo.CyleZo.API.Messaging;
using FluentResults;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using WelreNo.CyleZo.API.Session;

namespace WelreNo.CyleZo.API.Commands;

/// <summary>
/// Represents a command to sign out a user.
/// </summary>
public sealed record LogoutUser : ICommand;

/// <summary>
/// Represents the <see cref="LogoutUser"/> handler
/// </summary>
public class LogoutUserHandler : ICommandHandler<LogoutUser>
{
    private readonly ISessionManager _sessionManager;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public LogoutUserHandler
    (
        ISessionManager sessionManager,
        IHttpContextAccessor httpContextAccessor
    )
    {
        _sessionManager = sessionManager;
        _httpContextAccessor = httpContextAccessor;
    }

    // Process the request
    public async ValueTask<Result> Handle(LogoutUser request, CancellationToken cancellationToken)
    {
        await _sessionManager.DisposeSessionAsync(cancellationToken);
        // HttpContext is dereferenced without a null check, so this handler only works while an
        // HTTP request is being processed.
        await _httpContextAccessor.HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);

        // Success is returned unconditionally; a failure in either awaited call surfaces as an
        // exception.
        return Result.Ok();
    }
}
