/*
 * Answers one facility's info, with the roles the session grants there. It first checks the
 * session, the session's access to the facility and that its user exists.
 */
using FluentResults;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Extensions;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Session;

namespace WelreNo.CyleZo.API.Queries;

public sealed class GetFacilityHandler : IQueryHandler<GetFacility, FacilityInfoResponseDto>
{
    private readonly IUuidRepository<Facility> _facilityRepository;
    private readonly IUuidRepository<User> _userRepository;
    private readonly ISessionStore _sessionStore;

    public GetFacilityHandler(IUuidRepository<Facility> facilityRepository, IUuidRepository<User> userRepository,
        ISessionStore sessionStore)
    {
        _facilityRepository = facilityRepository;
        _userRepository = userRepository;
        _sessionStore = sessionStore;
    }

    public async ValueTask<Result<FacilityInfoResponseDto>> Handle(GetFacility request, CancellationToken cancellationToken)
    {
        var sessionClaims = await _sessionStore.GetSessionClaimAsync(cancellationToken);
        // Access is checked before existence, so a caller without access gets
        // UnauthorizedUserError even for a facility that does not exist. A session whose user row
        // is gone fails the same way.
        if (sessionClaims is null || !sessionClaims.HasAccessToFacility(request.FacilityId) ||
            await _userRepository.GetByIdAsync(sessionClaims.UserId, cancellationToken) is not { } user)
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        // The facility is looked up only after access passes; if it is missing, the handler
        // answers FacilityIdNotFoundError.
        var facility = await _facilityRepository.GetByIdAsync(request.FacilityId, cancellationToken);
        if (facility is null)
        {
            return Result.Fail(new FacilityIdNotFoundError());
        }

        return facility.ToFacilityInfoResponse(user, sessionClaims);
    }
}
