using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Session.Claims;

namespace WelreNo.CyleZo.API.Session.ClaimsUpdater;

/// <summary>Fills the facilities where the user is owner, specialist or patient.</summary>
public sealed class FacilitySessionClaimUpdater(IRepository<UserFacility> userFacilityRepository) : ISessionClaimUpdater
{
    public async Task UpdateAsync(SessionClaims claims, Guid userUuid, CancellationToken cancellationToken)
    {
        var links = await userFacilityRepository.ToListAsync(q => q.Where(uf => uf.UserId == userUuid), cancellationToken);
        foreach (var link in links)
        {
            claims.Facility.Get(link.Role).Add(link.FacilityId);
        }
    }
}

/// <summary>Fills the user's numeric id and Uuid; the id stays 0 when the user is gone.</summary>
public sealed class UserSessionClaimUpdater(IUuidRepository<User> userRepository) : ISessionClaimUpdater
{
    public async Task UpdateAsync(SessionClaims claims, Guid userUuid, CancellationToken cancellationToken)
    {
        var user = await userRepository.GetByIdAsync(userUuid, cancellationToken);
        claims.UserId = new UserId(user?.Id ?? 0, userUuid);
    }
}
