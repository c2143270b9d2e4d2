/*
 * Answers a paged list of the facilities the signed-in caller owns. The handler first turns the
 * session into claims and checks that the claimed user still exists. It then loads every facility
 * whose Uuid is in the claims' Owner list, ordered by Id, and maps each one with the user and the
 * claims. ToPagedPayload cuts out the requested page. The validators define a valid request as a
 * page number and a page size of at least 1.
 */
using FluentResults;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1;
using WelreNo.CyleZo.API.DTO.v1.Common;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Extensions;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Session;

namespace WelreNo.CyleZo.API.Queries;

/// <summary>
/// Lists, one page at a time, the facilities that the signed-in user owns.
/// </summary>
public sealed record GetOwnedFacilities(PageableDto Pageable) : IQuery<PagedPayloadDto<FacilityInfoResponseDto>>;

public sealed class PageableValidator : AbstractValidator<PageableDto>
{
    public PageableValidator()
    {
        // Page numbering starts at 1, so a Page of 0 fails here, as does a Size of 0 or less; Page
        // 1 with Size 10 passes.
        RuleFor(x => x.Page).GreaterThanOrEqualTo(1);
        RuleFor(x => x.Size).GreaterThanOrEqualTo(1);
    }
}

public sealed class GetOwnedFacilitiesValidator : AbstractValidator<GetOwnedFacilities>
{
    public GetOwnedFacilitiesValidator()
    {
        RuleFor(x => x.Pageable).SetValidator(new PageableValidator());
    }
}

public sealed class GetOwnedFacilitiesHandler : IQueryHandler<GetOwnedFacilities, PagedPayloadDto<FacilityInfoResponseDto>>
{
    private readonly IUuidRepository<Facility> _facilityRepository;
    private readonly IUuidRepository<User> _userRepository;
    private readonly ISessionStore _sessionStore;

    public GetOwnedFacilitiesHandler(IUuidRepository<Facility> facilityRepository, IUuidRepository<User> userRepository,
        ISessionStore sessionStore)
    {
        _facilityRepository = facilityRepository;
        _userRepository = userRepository;
        _sessionStore = sessionStore;
    }

    public async ValueTask<Result<PagedPayloadDto<FacilityInfoResponseDto>>> Handle(GetOwnedFacilities request,
        CancellationToken cancellationToken)
    {
        var sessionClaims = await _sessionStore.GetSessionClaimAsync(cancellationToken);
        // A missing session and a session whose user is no longer in the repository both give
        // UnauthorizedUserError; the user found here is kept for the mapping below.
        if (sessionClaims is null || await _userRepository.GetByIdAsync(sessionClaims.UserId, cancellationToken) is not { } user)
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        // Owner holds facility Uuids taken from the session claims; when it is empty, the query
        // below matches no facility.
        var owned = sessionClaims.Facility.Owner;
        // Every owned facility is read before paging; ordering by Id keeps their order, and so the
        // contents of each page, the same between calls.
        var facilities = await _facilityRepository.ToListAsync(q => q.Where(f => owned.Contains(f.Uuid)).OrderBy(f => f.Id),
            cancellationToken);

        return facilities.Select(f => f.ToFacilityInfoResponse(user, sessionClaims)).ToPagedPayload(request.Pageable);
    }
}
