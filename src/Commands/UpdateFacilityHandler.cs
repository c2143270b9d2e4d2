/*
 * Renames a facility for the user in the current session. Handle reads the session claims, loads
 * the user, checks Owner access to the requested facility and then loads the facility. It sets the
 * new name, saves through the unit of work, and maps the facility together with the user and
 * claims into the response. Every failed step returns UnauthorizedUserError, including a facility
 * id that matches no stored facility.
 */
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Extensions;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Session;
using FluentResults;
using Microsoft.EntityFrameworkCore;

namespace WelreNo.CyleZo.API.Commands;

public sealed class UpdateFacilityHandler : ICommandHandler<UpdateFacility, FacilityInfoResponseDto>
{
    private readonly IUuidRepository<Facility> _facilityRepository;
    private readonly IUuidRepository<User> _userRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ISessionStore _sessionStore;

    public UpdateFacilityHandler(IUuidRepository<Facility> facilityRepository,
        IUuidRepository<User> userRepository, IUnitOfWork unitOfWork, ISessionStore sessionStore)
    {
        _facilityRepository = facilityRepository;
        _userRepository = userRepository;
        _unitOfWork = unitOfWork;
        _sessionStore = sessionStore;
    }

    public async ValueTask<Result<FacilityInfoResponseDto>> Handle(UpdateFacility request,
        CancellationToken cancellationToken)
    {
        var sessionClaims = await _sessionStore.GetSessionClaimAsync(cancellationToken);
        if (sessionClaims is null)
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        var user = await _userRepository.GetByIdAsync(sessionClaims.UserId, cancellationToken);
        if (user is null)
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        // Access is decided from the claims alone, before the facility is loaded, so a caller
        // without Owner rights learns nothing about whether the id exists.
        var hasAccess = sessionClaims.HasAccessToFacility(request.FacilityId, Role.Owner);
        if (!hasAccess)
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        var facility = await _facilityRepository.GetByIdAsync(request.FacilityId, cancellationToken);
        if (facility is null)
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        facility.Name = request.Body.Name;

        // No update call is made on the repository; the name change is persisted only through this
        // save.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // The user and claims are passed to the mapper along with the facility so the response can
        // be built from the caller's view.
        return Result.Ok(facility.ToFacilityInfoResponse(user, sessionClaims));
    }
}
