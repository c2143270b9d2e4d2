using WelreNo.CyleZo.API.Session.Claims;

namespace WelreNo.CyleZo.API.Session.ClaimsUpdater;

/// <summary>Fills a part of the claims for the user that a session names.</summary>
public interface ISessionClaimUpdater
{
    Task UpdateAsync(SessionClaims claims, Guid userUuid, CancellationToken cancellationToken);
}
