/*
 * Resolves the signed-in user from the session claims, loads that user with the related data the
 * info DTO needs, and maps user and claims together into the response. Missing claims fail as
 * unauthorized; a user id with no stored user fails as not found.
 */
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1;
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

public sealed record GetCurrentUser : IQuery<UserInfoResponseDto>;

public class GetCurrentUserHandler : IQueryHandler<GetCurrentUser, UserInfoResponseDto>
{
    private readonly IRepository<User> _userRepository;
    private readonly ISessionStore _sessionStore;

    public GetCurrentUserHandler(IRepository<User> userRepository, ISessionStore sessionStore)
    {
        _userRepository = userRepository;
        _sessionStore = sessionStore;
    }

    public async ValueTask<Result<UserInfoResponseDto>> Handle(GetCurrentUser request, CancellationToken cancellationToken) 
    {
        var sessionClaims = await _sessionStore.GetSessionClaimAsync(cancellationToken);

        // No claims means no signed-in session, so the user lookup never runs.
        if (sessionClaims == null)
        {
            return Result.Fail(new UnauthorizedUserError());
        }
        
        // The `is { } user` pattern binds only a non-null result, so a null lookup falls to the
        // not-found branch.
        return await _userRepository.GetByIdAsync(userId: sessionClaims.UserId,
            request: query => query.AddIncludesForUserInfoResponseDto(),
            cancellationToken: cancellationToken) is { } user
                ? Result.Ok(user.ToUserInfoResponse(sessionClaims)) 
                : Result.Fail(new UserIdNotFoundError());
    }
}
