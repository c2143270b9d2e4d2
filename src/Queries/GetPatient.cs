/*
 * Returns one patient's facility record to a caller who is an owner or specialist of the facility
 * the patient belongs to. The checks run in order: a live session, then the patient lookup shaped
 * for the response mapping, then the role check on the patient's facility. Each failing check ends
 * the call with its own error.
 */
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Extensions;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Session;
using FluentResults;

namespace WelreNo.CyleZo.API.Queries;

/// <summary>Reads one patient's record, for an owner or specialist of its facility.</summary>
public sealed record GetPatient(Guid Id) : IQuery<FacilityPatientInfoResponseDto>;

public sealed class GetPatientHandler : IQueryHandler<GetPatient, FacilityPatientInfoResponseDto>
{
    private readonly IUuidRepository<Patient> _patientRepository;
    private readonly ISessionStore _sessionStore;

    public GetPatientHandler(IUuidRepository<Patient> patientRepository, ISessionStore sessionStore)
    {
        _patientRepository = patientRepository;
        _sessionStore = sessionStore;
    }

    public async ValueTask<Result<FacilityPatientInfoResponseDto>> Handle(GetPatient request,
        CancellationToken cancellationToken)
    {
        var sessionClaims = await _sessionStore.GetSessionClaimAsync(cancellationToken);
        if (sessionClaims is null)
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        // AddIncludeForPatientResponseDto shapes the query for what ToFacilityPatientInfo reads.
        var patient = await _patientRepository.GetByIdAsync(request.Id, p => p.AddIncludeForPatientResponseDto(),
            cancellationToken);
        if (patient is null)
        {
            // The lookup runs before the role check, so an unknown id gives PatientIdNotFoundError
            // even to a caller who has no role in any facility.
            return Result.Fail(new PatientIdNotFoundError());
        }

        // The Patient role is not passed, so a caller who is only a patient in that facility gets
        // UnauthorizedUserError.
        if (!sessionClaims.HasAccessToFacility(patient.UserFacility.FacilityId, Role.Owner, Role.Specialist))
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        return patient.ToFacilityPatientInfo();
    }
}
