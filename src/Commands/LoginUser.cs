using FluentResults;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Services;
using WelreNo.CyleZo.API.Session;

namespace WelreNo.CyleZo.API.Commands;

/// <summary>
/// Represents a command to sign a user in with a username and password.
/// </summary>
public sealed record LoginUser(string Username, char[] Password) : ICommand;

public sealed class LoginUserValidator : AbstractValidator<LoginUser>
{
    public LoginUserValidator()
    {
        RuleFor(x => x.Username).NotEmpty();
        RuleFor(x => x.Password).NotEmpty();
    }
}

/// <summary>
/// Represents the <see cref="LoginUser"/> handler
/// </summary>
public sealed class LoginUserHandler : ICommandHandler<LoginUser>
{
    private readonly IRepository<User> _userRepository;
    private readonly IPasswordService _passwordService;
    private readonly ISessionManager _sessionManager;

    public LoginUserHandler(IRepository<User> userRepository, IPasswordService passwordService, ISessionManager sessionManager)
    {
        _userRepository = userRepository;
        _passwordService = passwordService;
        _sessionManager = sessionManager;
    }

    public async ValueTask<Result> Handle(LoginUser request, CancellationToken cancellationToken)
    {
        var user = await _userRepository.FirstOrDefaultAsync(q => q.Where(u => u.Username == request.Username),
            cancellationToken);

        // An unknown user, one without a password yet and a wrong password all give the same error.
        if (user?.PasswordHash is null || !_passwordService.VerifyPassword(request.Password, user.PasswordHash))
        {
            return Result.Fail(new InvalidCredentialsError());
        }

        await _sessionManager.CreateSessionAsync(user.Uuid, cancellationToken);

        return Result.Ok();
    }
}
