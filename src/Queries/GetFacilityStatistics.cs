/*
 * Answers the number of patients in a facility for a session that is an Owner or Specialist there.
 * It runs the same session, existence and access checks, in the same order, as the patient list
 * query.
 */
using FluentResults;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Session;

namespace WelreNo.CyleZo.API.Queries;

/// <summary>
/// Counts the patients registered to a facility.
/// </summary>
public sealed record GetFacilityStatistics(Guid FacilityId) : IQuery<FacilityStatisticsResponseDto>;

public sealed class GetFacilityStatisticsHandler : IQueryHandler<GetFacilityStatistics, FacilityStatisticsResponseDto>
{
    private readonly IUuidRepository<Facility> _facilityRepository;
    private readonly IRepository<Patient> _patientRepository;
    private readonly ISessionStore _sessionStore;

    public GetFacilityStatisticsHandler(IUuidRepository<Facility> facilityRepository, IRepository<Patient> patientRepository,
        ISessionStore sessionStore)
    {
        _facilityRepository = facilityRepository;
        _patientRepository = patientRepository;
        _sessionStore = sessionStore;
    }

    public async ValueTask<Result<FacilityStatisticsResponseDto>> Handle(GetFacilityStatistics request,
        CancellationToken cancellationToken)
    {
        var sessionClaims = await _sessionStore.GetSessionClaimAsync(cancellationToken);
        if (sessionClaims is null)
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        // A missing facility answers FacilityIdNotFoundError before the role check is made.
        if (await _facilityRepository.GetByIdAsync(request.FacilityId, cancellationToken) is null)
        {
            return Result.Fail(new FacilityIdNotFoundError());
        }

        if (!sessionClaims.HasAccessToFacility(request.FacilityId, Role.Owner, Role.Specialist))
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        // Counts through the repository with a predicate rather than loading a list. Every patient
        // whose UserFacility points at the facility is counted, with no name filter or paging, and
        // a facility with no patients answers a count of 0, not a failure.
        var count = await _patientRepository.CountAsync(p => p.UserFacility.FacilityId == request.FacilityId, cancellationToken);
        return new FacilityStatisticsResponseDto { PatientCount = count };
    }
}
