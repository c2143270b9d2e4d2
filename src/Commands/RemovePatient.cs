/*
 * Removes a patient from a facility for a signed-in owner or specialist there. After the session,
 * facility and role checks, the patient is found by the facility and by the user id in its link.
 * The patient record and that link are then removed in one save, while the user row itself stays.
 */
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Session;
using FluentResults;

namespace WelreNo.CyleZo.API.Commands;

/// <summary>Removes the user's patient record, and its link, from the facility.</summary>
public sealed record RemovePatient(Guid FacilityId, Guid UserProfileId) : ICommand;

public sealed class RemovePatientHandler : ICommandHandler<RemovePatient>
{
    private readonly IUuidRepository<Facility> _facilityRepository;
    private readonly IUuidRepository<Patient> _patientRepository;
    private readonly IManyToManyJunctionRepository<UserFacility> _userFacilityRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ISessionStore _sessionStore;

    public RemovePatientHandler(IUuidRepository<Facility> facilityRepository,
        IUuidRepository<Patient> patientRepository, IManyToManyJunctionRepository<UserFacility> userFacilityRepository,
        IUnitOfWork unitOfWork, ISessionStore sessionStore)
    {
        _facilityRepository = facilityRepository;
        _patientRepository = patientRepository;
        _userFacilityRepository = userFacilityRepository;
        _unitOfWork = unitOfWork;
        _sessionStore = sessionStore;
    }

    public async ValueTask<Result> Handle(RemovePatient request, CancellationToken cancellationToken)
    {
        var sessionClaims = await _sessionStore.GetSessionClaimAsync(cancellationToken);
        if (sessionClaims is null)
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        if (await _facilityRepository.GetByIdAsync(request.FacilityId, cancellationToken) is null)
        {
            return Result.Fail(new FacilityIdNotFoundError());
        }

        // Both owners and specialists of the facility may remove its patients.
        if (!sessionClaims.HasAccessToFacility(request.FacilityId, Role.Owner, Role.Specialist))
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        // UserProfileId is compared with the link's UserId, so the request names the patient by
        // user, not by the patient's own Uuid. SingleOrDefault throws if several patient rows
        // match.
        var patient = await _patientRepository.SingleOrDefaultAsync(p =>
            p.UserFacility.FacilityId == request.FacilityId &&
            p.UserFacility.UserId == request.UserProfileId, cancellationToken);
        if (patient is null)
        {
            return Result.Fail(new PatientIdNotFoundError());
        }

        _patientRepository.Remove(patient);
        // The link is removed together with the patient, so the user keeps no patient link to this
        // facility.
        _userFacilityRepository.Remove(patient.UserFacility);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Result.Ok();
    }
}
