/*
 * Creates a patient at a facility for a signed-in owner or specialist. A named command and an
 * anonymous command share one handler and differ only in the name passed on, which is an empty
 * string for the anonymous case. The new user, its patient link to the facility and the patient
 * record are built as one object graph, added through the patient repository and written by one
 * save. If the caller is a specialist at that facility, the patient is assigned to the caller.
 */
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1.Request;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Session;
using FluentResults;

namespace WelreNo.CyleZo.API.Commands;

/// <summary>Creates a named patient (its user, facility link and patient record) at the facility.</summary>
public sealed record CreatePatient(Guid FacilityId, CreateNewPatientRequestDto Body) : ICommand<PatientInfoResponseDto>;

/// <summary>Creates a patient with no name at the facility.</summary>
public sealed record CreateAnonymousPatient(Guid FacilityId) : ICommand<PatientInfoResponseDto>;

/// <summary>
/// Applies to CreatePatient only, so the anonymous command has no name rule.
/// </summary>
public sealed class CreatePatientValidator : AbstractValidator<CreatePatient>
{
    public CreatePatientValidator()
    {
        RuleFor(x => x.Body.Name).NotEmpty();
    }
}

public sealed class CreatePatientHandler : ICommandHandler<CreatePatient, PatientInfoResponseDto>,
    ICommandHandler<CreateAnonymousPatient, PatientInfoResponseDto>
{
    private readonly IUuidRepository<Facility> _facilityRepository;
    private readonly IUuidRepository<Specialist> _specialistRepository;
    private readonly IUuidRepository<Patient> _patientRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ISessionStore _sessionStore;

    public CreatePatientHandler(IUuidRepository<Facility> facilityRepository,
        IUuidRepository<Specialist> specialistRepository, IUuidRepository<Patient> patientRepository,
        IUnitOfWork unitOfWork, ISessionStore sessionStore)
    {
        _facilityRepository = facilityRepository;
        _specialistRepository = specialistRepository;
        _patientRepository = patientRepository;
        _unitOfWork = unitOfWork;
        _sessionStore = sessionStore;
    }

    public ValueTask<Result<PatientInfoResponseDto>> Handle(CreatePatient request, CancellationToken cancellationToken) =>
        Create(request.FacilityId, request.Body.Name, cancellationToken);

    public ValueTask<Result<PatientInfoResponseDto>> Handle(CreateAnonymousPatient request,
        CancellationToken cancellationToken) =>
        Create(request.FacilityId, string.Empty, cancellationToken);

    private async ValueTask<Result<PatientInfoResponseDto>> Create(Guid facilityId, string name,
        CancellationToken cancellationToken)
    {
        var sessionClaims = await _sessionStore.GetSessionClaimAsync(cancellationToken);
        if (sessionClaims is null)
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        // The facility is looked up before the access check, so an unknown id gives the not-found
        // error even to a caller without access.
        var facility = await _facilityRepository.GetByIdAsync(facilityId, cancellationToken);
        if (facility is null)
        {
            return Result.Fail(new FacilityIdNotFoundError());
        }

        if (!sessionClaims.HasAccessToFacility(facilityId, Role.Owner, Role.Specialist))
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        // Null when the caller reaches the facility only as owner; the patient is then saved with
        // no specialist. SingleOrDefault throws if more than one row matches.
        var specialist = await _specialistRepository.SingleOrDefaultAsync(x =>
            x.UserFacility.FacilityId == facilityId &&
            x.UserFacility.UserId == sessionClaims.UserId, cancellationToken);

        var user = new User { Name = name };
        var patient = new Patient
        {
            UserFacility = new UserFacility { User = user, Facility = facility, Role = Role.Patient },
            Specialist = specialist,
        };
        _patientRepository.Add(patient);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // The Uuid values are read after the save, from the entities just written.
        return new PatientInfoResponseDto { Id = patient.Uuid, UserProfileId = user.Uuid, Name = name };
    }
}
