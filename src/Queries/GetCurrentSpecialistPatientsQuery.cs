/*
 * Returns one page of patients belonging to the signed-in specialist at the facility named in the
 * request. The session claims are read first; without them the handler fails as unauthorized
 * before touching any repository. The specialist is then found by matching both the request's
 * facility id and the session's user id through UserFacility, and a missing match fails with a
 * specialist-not-found error. The specialist's patient collection is loaded with an optional name
 * filter, each patient is mapped to a DTO, and the request's paging settings pick the returned
 * page.
 */
using System.Linq.Expressions;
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
using WelreNo.CyleZo.API.Session.Claims;
using FluentResults;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace WelreNo.CyleZo.API.Queries;

public sealed record GetCurrentSpecialistPatients(
    Guid FacilityId,
    PageableDto Pageable,
    PatientsFilterDto Filter) : IQuery<PagedPayloadDto<PatientResponseDto>>;

public sealed class GetCurrentSpecialistPatientsHandler :
    IQueryHandler<GetCurrentSpecialistPatients, PagedPayloadDto<PatientResponseDto>>
{
    private readonly IUuidRepository<Facility> _facilityRepository;
    private readonly IRepository<UserFacility> _userFacilityRepository;
    private readonly IRepository<Specialist> _specialistRepository;
    private readonly IRepository<Patient> _patientRepository;
    private readonly ISessionStore _sessionStore;
    
    public GetCurrentSpecialistPatientsHandler(
        IUuidRepository<Facility> facilityRepository,
        IRepository<UserFacility> userFacilityRepository,
        IRepository<Specialist> specialistRepository,
        IRepository<Patient> patientRepository,
        ISessionStore sessionStore)
    {
        _facilityRepository = facilityRepository;
        _userFacilityRepository = userFacilityRepository;
        _patientRepository = patientRepository;
        _specialistRepository = specialistRepository;
        _sessionStore = sessionStore;
    }

    public async ValueTask<Result<PagedPayloadDto<PatientResponseDto>>> Handle(
        GetCurrentSpecialistPatients request, CancellationToken cancellationToken)
    {
        var sessionClaims = await _sessionStore.GetSessionClaimAsync(cancellationToken);
        
        if (sessionClaims == null)
        {
            // The logged error is a separate instance from the one returned, so both carry the
            // same type but are different objects.
            Log.Warning("Failed to get patients. {@Error}", new UnauthorizedUserError());
            
            return Result.Fail(new UnauthorizedUserError());
        }
        
        // Requiring both ids means a user who is a specialist only at another facility gets no
        // record here and falls into the failure branch below.
        var specialist = await _specialistRepository.SingleOrDefaultAsync(x =>
            x.UserFacility.FacilityId == request.FacilityId &&
            x.UserFacility.UserId == sessionClaims.UserId, cancellationToken);

        // A user with no specialist record at this facility is reported as a missing specialist,
        // which the controller answers with 401.
        if (specialist == null)
        {
            Log.Warning("Failed to get specialist. {@Error}", new SpecialistIdNotFoundError());

            return Result.Fail(new SpecialistIdNotFoundError());
        }
        
        // The lambda receives the collection query and the search key passed right after it; a
        // null key keeps every patient, otherwise only patients whose user name contains the key
        // anywhere remain, so a key of "an" keeps a name with "an" in its middle.
        var patients = await _patientRepository.LoadCollectionAsync(specialist, 
            (current, searchKey) => searchKey == null
                ? current
                : current.Where(x => x.UserFacility.User.Name.Contains(searchKey)),
                request.Filter.SearchKey,
            cancellationToken);
        
        // Mapping and paging run on whatever LoadCollectionAsync returned, with request.Pageable
        // choosing which slice of the mapped patients goes back.
        return patients.Select(x => x.ToPatientInfoDto()).ToPagedPayload(request.Pageable);
    }
}
