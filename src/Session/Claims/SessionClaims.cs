using WelreNo.CyleZo.API.Entities.Models;

namespace WelreNo.CyleZo.API.Session.Claims;

/// <summary>The caller's numeric id and Uuid; converts to the Uuid where a look-up takes one.</summary>
public sealed record UserId(long Id, Guid Uuid)
{
    public static implicit operator Guid(UserId userId) => userId.Uuid;
}

/// <summary>The Uuids of the facilities where the caller holds each role.</summary>
public sealed class FacilityClaims
{
    public List<Guid> Owner { get; } = new();
    public List<Guid> Specialist { get; } = new();
    public List<Guid> Patient { get; } = new();

    public List<Guid> Get(Role role) => role switch
    {
        Role.Owner => Owner,
        Role.Specialist => Specialist,
        _ => Patient,
    };
}

/// <summary>What the current session says of its user.</summary>
public sealed class SessionClaims
{
    public UserId UserId { get; set; } = new(0, Guid.Empty);
    public FacilityClaims Facility { get; } = new();

    /// <summary>Tells whether the claims name the facility under one of the roles (any role where none is given).</summary>
    public bool HasAccessToFacility(Guid facilityId, params Role[] roles)
    {
        if (roles.Length == 0)
        {
            roles = Enum.GetValues<Role>();
        }

        return roles.Any(role => Facility.Get(role).Contains(facilityId));
    }
}
