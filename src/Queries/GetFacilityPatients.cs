/*
 * Handles GetFacilityPatients with three checks in turn: the session, that the facility exists,
 * then Owner or Specialist access. After that it loads the matching patients and pages them in
 * memory.
 */
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1;
using WelreNo.CyleZo.API.DTO.v1.Common;
using WelreNo.CyleZo.API.DTO.v1.Filters;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Extensions;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Session;
using FluentResults;

namespace WelreNo.CyleZo.API.Queries;

/// <summary>Lists one page of a facility's patients, those whose name contains Filter.Name when set.</summary>
public sealed record GetFacilityPatients(Guid FacilityId, PageableDto Pageable, FacilityPatientsFilterRequestDto Filter)
    : IQuery<PagedPayloadDto<PatientResponseDto>>;

public sealed class GetFacilityPatientsHandler : IQueryHandler<GetFacilityPatients, PagedPayloadDto<PatientResponseDto>>
{
    private readonly IUuidRepository<Facility> _facilityRepository;
    private readonly IUuidRepository<Patient> _patientRepository;
    private readonly ISessionStore _sessionStore;

    public GetFacilityPatientsHandler(IUuidRepository<Facility> facilityRepository,
        IUuidRepository<Patient> patientRepository, ISessionStore sessionStore)
    {
        _facilityRepository = facilityRepository;
        _patientRepository = patientRepository;
        _sessionStore = sessionStore;
    }

    public async ValueTask<Result<PagedPayloadDto<PatientResponseDto>>> Handle(GetFacilityPatients request,
        CancellationToken cancellationToken)
    {
        var sessionClaims = await _sessionStore.GetSessionClaimAsync(cancellationToken);
        if (sessionClaims is null)
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        // Existence is checked before access, so an unknown facility answers
        // FacilityIdNotFoundError even to a caller without access there.
        if (await _facilityRepository.GetByIdAsync(request.FacilityId, cancellationToken) is null)
        {
            return Result.Fail(new FacilityIdNotFoundError());
        }

        // Either of the two listed roles grants access.
        if (!sessionClaims.HasAccessToFacility(request.FacilityId, Role.Owner, Role.Specialist))
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        // A null Name matches every patient; otherwise a patient matches when the user's name
        // contains it. The facility test uses UserFacility.FacilityId, which holds the facility's
        // Uuid, so request.FacilityId is compared directly.
        var name = request.Filter.Name;
        var patients = await _patientRepository.ToListAsync(q => q.AddIncludeForPatientResponseDto()
            .Where(p => p.UserFacility.FacilityId == request.FacilityId
                        && (name == null || p.UserFacility.User.Name.Contains(name))), cancellationToken);

        // Every match is loaded, then paged. With 25 matches, page 3 of size 10 holds matches 21
        // to 25, and Total is 25.
        return patients.Select(p => p.ToPatientInfoDto()).ToPagedPayload(request.Pageable);
    }
}
