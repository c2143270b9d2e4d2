/*
 * Answers only the name of a facility found by its Uuid, without any session lookup, or
 * FacilityIdNotFoundError when no facility matches.
 */
using FluentResults;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Messaging;

namespace WelreNo.CyleZo.API.Queries;

public sealed record GetFacilityNameV1(Guid FacilityId) : IQuery<FacilityNameResponseDto>;

public sealed class GetFacilityNameV1Handler : IQueryHandler<GetFacilityNameV1, FacilityNameResponseDto>
{
    private readonly IUuidRepository<Facility> _facilityRepository;

    public GetFacilityNameV1Handler(IUuidRepository<Facility> facilityRepository)
    {
        _facilityRepository = facilityRepository;
    }

    public async ValueTask<Result<FacilityNameResponseDto>> Handle(GetFacilityNameV1 request, CancellationToken cancellationToken)
    {
        // FluentResults converts both branches implicitly: the DTO into a successful result, and
        // the failed Result into the typed one.
        return await _facilityRepository.GetByIdAsync(request.FacilityId, cancellationToken) is { } facility
            ? new FacilityNameResponseDto { Name = facility.Name }
            : Result.Fail(new FacilityIdNotFoundError());
    }
}
