/*
 * Deletes a facility for its signed-in owner. The session must exist, the facility must be found
 * and the caller must hold the owner role there, checked in that order. Only then is the facility
 * row removed and saved.
 */
using FluentResults;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Session;

namespace WelreNo.CyleZo.API.Commands;

/// <summary>
/// Represents a command to delete a facility with its links, specialists, patients and trainings.
/// </summary>
public sealed record DeleteFacility(Guid FacilityId) : ICommand;

public sealed class DeleteFacilityHandler : ICommandHandler<DeleteFacility>
{
    private readonly IUuidRepository<Facility> _facilityRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ISessionStore _sessionStore;

    public DeleteFacilityHandler(IUuidRepository<Facility> facilityRepository, IUnitOfWork unitOfWork, ISessionStore sessionStore)
    {
        _facilityRepository = facilityRepository;
        _unitOfWork = unitOfWork;
        _sessionStore = sessionStore;
    }

    public async ValueTask<Result> Handle(DeleteFacility request, CancellationToken cancellationToken)
    {
        var sessionClaims = await _sessionStore.GetSessionClaimAsync(cancellationToken);
        if (sessionClaims is null)
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        // Looked up before the role check, so an unknown id gives the not-found error rather than
        // unauthorized.
        var facility = await _facilityRepository.GetByIdAsync(request.FacilityId, cancellationToken);
        if (facility is null)
        {
            return Result.Fail(new FacilityIdNotFoundError());
        }

        // Only Owner is accepted here, so a specialist of the facility gets the unauthorized
        // error.
        if (!sessionClaims.HasAccessToFacility(request.FacilityId, Role.Owner))
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        // The database removes the facility's links, and through them its specialists, patients
        // and trainings.
        _facilityRepository.Remove(facility);
        // One save writes the removal; no other rows are removed through the repositories.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Result.Ok();
    }
}
