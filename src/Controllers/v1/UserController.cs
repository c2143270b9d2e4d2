/*
 * Signs users in and out and answers the current user's profile. Each action sends one mediator
 * command or query and maps its result to a status code. Login alone allows anonymous callers;
 * logout and the profile need an existing session. Success answers 204 for sign-in and sign-out,
 * and 200 with the profile.
 */
using System.Net.Mime;
using Asp.Versioning;
using WelreNo.CyleZo.API.Commands;
using WelreNo.CyleZo.API.DTO.v1.Request;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Extensions;
using WelreNo.CyleZo.API.Queries;
using Mediator;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace WelreNo.CyleZo.API.Controllers.v1;

/// <summary>
/// Signs users in and out and answers the signed-in user's profile.
/// </summary>
[ApiController]
[ApiVersion("1")]
[Route("/user")]
public class UserController : ControllerBase
{
    private readonly IMediator _mediator;

    public UserController(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    ///     Sign in; the session travels in a cookie.
    /// </summary>
    [HttpPost("login")]
    [AllowAnonymous]
    [Consumes(MediaTypeNames.Application.Json)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(Validation.ApiValidationProblemDetails), StatusCodes.Status422UnprocessableEntity)]
    public async Task<IActionResult> Login([FromBody] LoginRequestDto body, CancellationToken token)
    {
        // The body carries no Required attribute, so any checks on its fields depend on the
        // handler's result.
        var result = await _mediator.Send(new LoginUser(body.username, body.password), token);
        if (result.IsSuccess)
        {
            return NoContent();
        }

        // Validation is checked before credentials, so a result that carries both answers 422.
        // InvalidCredentialsError then answers 401, and anything else answers 400.
        if (result.HasValidationProblem(out var validationProblemDetails))
        {
            return UnprocessableEntity(validationProblemDetails);
        }

        if (result.HasError<InvalidCredentialsError>())
        {
            return Unauthorized();
        }

        return BadRequest();
    }

    /// <summary>
    ///     Sign out; the session's cookie stops working.
    /// </summary>
    [HttpPost("logout")]
    [Authorize]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<IActionResult> Logout(CancellationToken token)
    {
        var result = await _mediator.Send(new LogoutUser(), token);
        return result.IsSuccess ? NoContent() : BadRequest();
    }

    /// <summary>
    ///     Get the signed-in user's profile.
    /// </summary>
    [HttpGet]
    [Authorize]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(UserInfoResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<IActionResult> Get(CancellationToken token)
    {
        var result = await _mediator.Send(new GetCurrentUser(), token);
        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }

        // Either error answers 401, so a client cannot tell a missing session from a missing user
        // by the status code.
        if (result.HasError<UnauthorizedUserError>() || result.HasError<UserIdNotFoundError>())
        {
            return Unauthorized();
        }

        return BadRequest();
    }
}
