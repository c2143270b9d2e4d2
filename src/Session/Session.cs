using WelreNo.CyleZo.API.Session.Claims;

namespace WelreNo.CyleZo.API.Session;

/// <summary>Reads the claims of the current request's session.</summary>
public interface ISessionStore
{
    /// <summary>The claims of the signed-in user, or null without a live session.</summary>
    Task<SessionClaims?> GetSessionClaimAsync(CancellationToken cancellationToken);
}

/// <summary>Opens and ends the current request's session.</summary>
public interface ISessionManager : ISessionStore
{
    /// <summary>Signs the user in: a new session id in the cookie, mapped to the user's Uuid.</summary>
    Task CreateSessionAsync(Guid userUuid, CancellationToken cancellationToken);

    /// <summary>Ends the session, so its cookie stops working.</summary>
    Task DisposeSessionAsync(CancellationToken cancellationToken);
}
