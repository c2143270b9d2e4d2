/*
 * Loads a user by Uuid and maps it, with its facilities, to the user info response. The roles
 * listed for each facility come from the session claims, not from the stored UserFacility rows.
 */
using Microsoft.EntityFrameworkCore;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Session.Claims;

namespace WelreNo.CyleZo.API.Extensions;

public static class UserFacilityExtensions
{
    /// <summary>Finds the session's user by its Uuid.</summary>
    public static Task<User?> GetByIdAsync(this IRepository<User> repository, UserId userId,
        Func<IQueryable<User>, IQueryable<User>> request, CancellationToken cancellationToken) =>
        repository.FirstOrDefaultAsync(q => request(q).Where(u => u.Uuid == userId.Uuid), cancellationToken);

    public static IQueryable<User> AddIncludesForUserInfoResponseDto(this IQueryable<User> query) =>
        query.Include(u => u.UserFacilities);

    /// <summary>
    /// A user may have several UserFacility rows for one facility, so the rows are deduplicated by
    /// FacilityId and each facility appears once.
    /// </summary>
    public static UserInfoResponseDto ToUserInfoResponse(this User user, SessionClaims sessionClaims) => new()
    {
        Id = user.Uuid,
        Name = user.Name,
        Username = user.Username,
        Facilities = user.UserFacilities.DistinctBy(uf => uf.FacilityId)
            .Select(uf => uf.Facility.ToFacilityInfoResponse(user, sessionClaims)).ToList(),
    };

    /// <summary>
    /// Roles tests every Role value against the session claims and keeps those granted for this
    /// facility's Uuid. A facility with no granted role gets an empty list.
    /// </summary>
    public static FacilityInfoResponseDto ToFacilityInfoResponse(this Facility facility, User user, SessionClaims sessionClaims) => new()
    {
        Id = facility.Uuid,
        Name = facility.Name,
        Roles = Enum.GetValues<Role>().Where(role => sessionClaims.HasAccessToFacility(facility.Uuid, role)).ToList(),
    };
}
