/*
 * Lets a facility owner set a password on their own account when none exists yet. The caller's
 * identity comes from the session claims; the request carries only the password as a char array.
 * The claims must exist, hold a nonzero numeric id and a non-empty uuid, and list at least one
 * owned facility. The user is then loaded by that id and must exist without a password hash. The
 * new hash is assigned and saved through the unit of work.
 */
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Services;
using WelreNo.CyleZo.API.Session;
using FluentResults;

namespace WelreNo.CyleZo.API.Commands;

/// <summary>
/// Represents a command to set a facility's owner password.
/// </summary>
public sealed record SetFacilityOwnerPassword
(
    char[] Password
) : ICommand;

/// <summary>
/// Represents the <see cref="SetFacilityOwnerPassword"/> handler
/// </summary>
public sealed class SetFacilityOwnerPasswordHandler : ICommandHandler<SetFacilityOwnerPassword>
{
    private readonly IUuidRepository<User> _userRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IPasswordService _passwordService;
    private readonly ISessionStore _sessionStore;

    public SetFacilityOwnerPasswordHandler
    (
        IUuidRepository<User> userRepository,
        IUnitOfWork unitOfWork,
        IPasswordService passwordService,
        ISessionStore sessionStore
    )
    {
        _userRepository = userRepository;
        _unitOfWork = unitOfWork;
        _passwordService = passwordService;
        _sessionStore = sessionStore;
    }

    // Process the request
    public async ValueTask<Result> Handle(SetFacilityOwnerPassword request, CancellationToken cancellationToken)
    {
        // Fetch session claims
        var claims = await _sessionStore.GetSessionClaimAsync(cancellationToken);

        // Validate them
        if (claims is null ||
            claims.UserId.Id == 0 ||
            claims.UserId.Uuid == Guid.Empty ||
            !claims.Facility.Owner.Any())
        {
            // Every failed claim check returns the same error, so the caller cannot tell which
            // check rejected them.
            return Result.Fail(new UnauthorizedUserError());
        }

        var specialist = await _userRepository.GetByIdAsync(claims.UserId, cancellationToken);

        // The pattern rejects both a missing user and one who already has a hash, so an existing
        // password is never overwritten by this command.
        if (specialist is not { PasswordHash: null })
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        specialist.PasswordHash = _passwordService.GetPasswordHash(request.Password);

        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Result.Ok();
    }
}
