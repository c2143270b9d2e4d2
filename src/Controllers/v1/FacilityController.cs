/*
 * Exposes the versioned /facility endpoints. Each action wraps its route, query or body input into
 * a command or query object, sends it through the injected mediator and turns the returned result
 * into an HTTP response. Success gives 200 with the value, 201 with a Location header, or 204.
 * Failures are tested in a fixed order that differs per action: validation problems become 422
 * with details, chosen error types become 401 or 404, and anything unmatched falls through to an
 * empty 400. The controller keeps no state besides the mediator, and its only checks are attribute
 * routing and model binding.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Mime;
using Asp.Versioning;
using WelreNo.CyleZo.API.Commands;
using WelreNo.CyleZo.API.DTO.v1;
using WelreNo.CyleZo.API.DTO.v1.Common;
using WelreNo.CyleZo.API.DTO.v1.Filters;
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
/// With [ApiController], binding failures such as a missing [Required] body are answered by default
/// before an action runs. The 422 branches below therefore only see validation problems that the
/// handlers report in their results.
/// </summary>
[ApiController]
[ApiVersion("1")]
[Route("/facility")]
public class FacilityController : ControllerBase
{
    /// <summary>
    /// This is the only dependency. Every action dispatches through it and reads nothing else.
    /// </summary>
    private readonly IMediator _mediator;

    /// <summary>
    /// The mediator arrives by dependency injection. MVC creates controllers per request, so
    /// nothing carries over between calls.
    /// </summary>
    public FacilityController(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    ///     List owned facilities.
    /// </summary>
    [HttpGet]
    [Authorize]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(PagedPayloadDto<FacilityInfoResponseDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(Validation.ApiValidationProblemDetails), StatusCodes.Status422UnprocessableEntity)]
    public async Task<IActionResult> GetAll([FromQuery][Required] PageableDto pageable, CancellationToken token)
    {
        // The token is passed through so the handler can stop its work when the request is
        // aborted.
        var result = await _mediator.Send(new GetOwnedFacilities(pageable), token);
        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }

        // This test runs before the 401 test, so a result that carries both a validation problem
        // and an authorization error is reported as 422.
        if (result.HasValidationProblem(out var validationProblemDetails))
        {
            return UnprocessableEntity(validationProblemDetails);
        }

        if (result.HasError<UnauthorizedUserError>())
        {
            return Unauthorized();
        }

        // Any error type not tested above ends here as a 400 with no body.
        return BadRequest();
    }

    /// <summary>
    ///     Get specified facility details.
    /// </summary>
    [HttpGet("{facilityId:guid}")]
    [Authorize]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(FacilityInfoResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<IActionResult> Get([FromRoute][Required] Guid facilityId, CancellationToken token)
    {
        var result = await _mediator.Send(new GetFacility(facilityId), token);
        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }
        // Only the unauthorized error is mapped here. Any other error, such as one for an unknown
        // id, ends in the empty 400 below.
        if (result.HasError<UnauthorizedUserError>())
        {
            return Unauthorized();
        }

        return BadRequest();
    }

    /// <summary>
    ///     Create facility owned by last registered user.
    /// </summary>
    [HttpPost]
    [AllowAnonymous]
    [Consumes(MediaTypeNames.Application.Json)]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(Validation.ApiValidationProblemDetails), StatusCodes.Status422UnprocessableEntity)]
    public async Task<IActionResult> Create([FromBody][Required] CreateFacilityRequestDto body, CancellationToken token)
    {
        var result = await _mediator.Send(new CreateFacility(body), token);
        if (result.IsSuccess)
        {
            // This answers 201 with a Location header generated from the Get action's route, for
            // example /facility/{new id}. The anonymous object's property name must match Get's
            // facilityId parameter so the guid segment is filled in. The null value means the
            // response carries no body.
            return CreatedAtAction(
                nameof(Get),
                new { 
                    facilityId = result.Value.FacilityId
                },
                null
            );
        }

        if (result.HasValidationProblem(out var validationProblemDetails))
        {
            return UnprocessableEntity(validationProblemDetails);
        }

        if (result.HasError<InvalidWelcomeCardCodeError>())
        {
            // This error gets a ProblemDetails body with default fields, while the final fallback
            // returns 400 with no body at all.
            return BadRequest(new ProblemDetails());
        }

        return BadRequest();
    }

    /// <summary>
    ///     Update specified facility.
    /// </summary>
    [HttpPatch("{facilityId:guid}")]
    [Authorize]
    [Consumes(MediaTypeNames.Application.Json)]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(FacilityInfoResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(Validation.ApiValidationProblemDetails), StatusCodes.Status422UnprocessableEntity)]
    public async Task<IActionResult> Update([FromRoute][Required] Guid facilityId, [FromBody][Required] UpdateFacilityRequestDto body, CancellationToken token)
    {
        // The route id and the body travel together in one command, so the id in the body, if it
        // has one, is not what selects the facility here.
        var result = await _mediator.Send(new UpdateFacility(facilityId, body), token);
        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }

        // Validation is checked before authorization, matching the order used when listing
        // facilities.
        if (result.HasValidationProblem(out var validationProblemDetails))
        {
            return UnprocessableEntity(validationProblemDetails);
        }
        if (result.HasError<UnauthorizedUserError>())
        {
            return Unauthorized();
        }

        return BadRequest();
    }

    /// <summary>
    ///     Delete specified facility.
    /// </summary>
    [HttpDelete("{facilityId:guid}")]
    [Authorize]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Delete([FromRoute][Required] Guid facilityId, CancellationToken token)
    {
        var result = await _mediator.Send(new DeleteFacility(facilityId), token);
        if (result.IsSuccess)
        {
            return NoContent();
        }

        // Authorization is tested first, so a result that carries both errors yields 401 and does
        // not tell the caller whether the facility exists.
        if (result.HasError<UnauthorizedUserError>())
        {
            return Unauthorized();
        }

        if (result.HasError<FacilityIdNotFoundError>())
        {
            return NotFound();
        }

        return BadRequest();
    }

    /// <summary>
    ///     Provide information about registered patients to a specified facility such as count.
    /// </summary>
    [HttpGet("{facilityId:guid}/statistics")]
    [Authorize]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(FacilityStatisticsResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetStatistics([FromRoute][Required] Guid? facilityId, CancellationToken token)
    {
        // The :guid route constraint only matches segments that parse as a Guid, so the nullable
        // value is filled when the action runs. If it were ever null, .Value would throw instead
        // of producing an error result.
        var result = await _mediator.Send(new GetFacilityStatistics(facilityId!.Value), token);
        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }

        if (result.HasError<UnauthorizedUserError>())
        {
            return Unauthorized();
        }

        if (result.HasError<FacilityIdNotFoundError>())
        {
            return NotFound();
        }

        return BadRequest();
    }

    /// <summary>
    ///     Provide all paged list of patients registered in specified facility.
    /// </summary>
    [HttpGet("{facilityId:guid}/patients")]
    [Authorize]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(PagedPayloadDto<PatientResponseDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetAllPatients([FromRoute][Required] Guid facilityId, [FromQuery] PageableDto pageable, [FromQuery] FacilityPatientsFilterRequestDto filter, CancellationToken cancellationToken)
    {
        // pageable and filter are not marked [Required]. Whatever the query string supplies is
        // bound and passed to the query.
        var result = await _mediator.Send(new GetFacilityPatients(facilityId, pageable, filter), cancellationToken);
        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }

        // 401 takes precedence over 404 when the result carries both errors.
        if (result.HasError<UnauthorizedUserError>())
        {
            return Unauthorized();
        }
        if (result.HasError<FacilityIdNotFoundError>())
        {
            return NotFound();
        }

        return BadRequest();
    }

    /// <summary>
    ///     Removes the user from facility.
    /// </summary>
    [HttpDelete("{facilityId:guid}/patient/{userProfileId:guid}")]
    [Authorize]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> RemovePatient([FromRoute][Required] Guid? facilityId, [FromRoute][Required] Guid? userProfileId, CancellationToken token)
    {
        // Both route values are unwrapped with .Value. This relies on the :guid constraints in the
        // template, as in the statistics action.
        var result = await _mediator.Send(new RemovePatient(facilityId!.Value, userProfileId!.Value), token);
        if (result.IsSuccess)
        {
            return NoContent();
        }

        if (result.HasError<UnauthorizedUserError>())
        {
            return Unauthorized();
        }

        // A missing facility and a missing patient collapse into the same 404, so the client
        // cannot tell which id was unknown.
        if (result.HasError<FacilityIdNotFoundError>() || result.HasError<PatientIdNotFoundError>())
        {
            return NotFound();
        }

        return BadRequest();
    }

    /// <summary>
    ///     Allows facility's owner to set password. Primary for invitations.
    /// </summary>
    [HttpPatch("set-password")]
    [Authorize]
    [Consumes(MediaTypeNames.Application.Json)]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(Validation.ApiValidationProblemDetails), StatusCodes.Status422UnprocessableEntity)]
    public async Task<IActionResult> SetOwnerPassword([FromBody][Required] UpdateFacilityPasswordRequestDto body, CancellationToken token)
    {
        // Only the password string from the body is forwarded, and the route names no facility.
        // The literal segment does not clash with PATCH {facilityId:guid}, because the guid
        // constraint rejects "set-password".
        var result = await _mediator.Send(new SetFacilityOwnerPassword(body.password), token);

        if (result.IsSuccess)
        {
            return NoContent();
        }

        if (result.HasValidationProblem(out var validationProblemDetails))
        {
            return UnprocessableEntity(validationProblemDetails);
        }

        if (result.HasError<UnauthorizedUserError>())
        {
            return Unauthorized();
        }

        return BadRequest();
    }

    /// <summary>
    ///     Gets name of facility for either privacy policy purposes and login screen purposes.
    /// </summary>
    [HttpGet("{facilityId:guid}/name")]
    [AllowAnonymous]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(FacilityNameResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<IActionResult> GetName([FromRoute][Required] Guid facilityId, CancellationToken token)
    {
        var result = await _mediator.Send(new GetFacilityNameV1(facilityId), token);
        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }

        // The action allows anonymous access, yet an UnauthorizedUserError from the handler is
        // still mapped to 401.
        if (result.HasError<UnauthorizedUserError>())
        {
            return Unauthorized();
        }

        return BadRequest();
    }

    /// <summary>
    ///     Creates new patient within this facility.
    /// </summary>
    /// <param name="facilityId">Uuid v4 of facility the patient will be assigned to.</param>
    [HttpPost("{facilityId:guid}/patient")]
    [Consumes(MediaTypeNames.Application.Json)]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(PatientInfoResponseDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(Validation.ApiValidationProblemDetails), StatusCodes.Status422UnprocessableEntity)]
    public async Task<IActionResult> CreatePatient([FromRoute][Required] Guid facilityId, [FromBody][Required] CreateNewPatientRequestDto body, CancellationToken cancellationToken)
    {
        var result = await _mediator.Send(new CreatePatient(facilityId, body), cancellationToken);
        if (result.IsSuccess)
        {
            // nameof(PatientController) is "PatientController". Stripping the suffix gives
            // "Patient", the controller name that MVC link generation expects. The id property
            // must match the route parameter name of that controller's Get action, and the created
            // patient is returned as the body.
            return CreatedAtAction("Get", nameof(PatientController).Replace("Controller", ""), new
            {
                id = result.Value.Id
            }, result.Value);
        }

        // Validation is checked first, then authorization, then facility existence, so only the
        // first matching failure decides the status.
        if (result.HasValidationProblem(out var validationProblemDetails))
        {
            return UnprocessableEntity(validationProblemDetails);
        }
        if (result.HasError<UnauthorizedUserError>())
        {
            return Unauthorized();
        }
        if (result.HasError<FacilityIdNotFoundError>())
        {
            return NotFound();
        }

        return BadRequest();
    }

    /// <summary>
    ///     Creates new anonymous patient.
    /// </summary>
    /// <response code="201">Anonymous patient created successfully.</response>
    /// <response code="404">Facility ID not found in database.</response>
    [HttpPost("{facilityId:guid}/patient/anonymous")]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(PatientInfoResponseDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<IActionResult> CreateAnonymousPatient([FromRoute][Required] Guid facilityId,
        CancellationToken cancellationToken)
    {
        var result = await _mediator.Send(new CreateAnonymousPatient(facilityId), cancellationToken);
        if (result.IsSuccess)
        {
            // facilityId is also supplied as a route value. It fills a {facilityId} segment if the
            // target template has one; otherwise MVC link generation appends it to the URL as a
            // query string parameter.
            return CreatedAtAction("Get", nameof(PatientController).Replace("Controller", ""),
                new
                {
                    facilityId,
                    id = result.Value.Id
                },
                result.Value);
        }

        // Unlike the named-patient action, there is no 422 branch here, so any validation problem
        // from the handler ends in the final 400.
        if (result.HasError<UnauthorizedUserError>())
        {
            return Unauthorized();
        }

        if (result.HasError<FacilityIdNotFoundError>())
        {
            return NotFound();
        }

        return BadRequest();
    }

    /// <summary>
    ///     Lists all patients attached to the facility in which specialist is employed.
    /// </summary>
    /// <response code="200">List of patients with paging.</response>
    [HttpGet("{facilityId:guid}/specialist/patients")]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(PagedPayloadDto<PatientResponseDto>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetAllCurrentSpecialistPatients([FromQuery] PageableDto pageable,
        [FromRoute][Required] Guid facilityId, [FromQuery] PatientsFilterDto filter,
        CancellationToken cancellationToken)
    {
        // The parameters are bound by name and source rather than by position, so their order in
        // the signature differs from the order of the query's arguments without effect.
        var result = await _mediator.Send(new GetCurrentSpecialistPatients(facilityId, pageable, filter),
            cancellationToken);
        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }

        if (result.HasError<UnauthorizedUserError>())
        {
            return Unauthorized();
        }

        // A missing specialist record is answered with 401, the same as an unauthorized user,
        // rather than with 404.
        if (result.HasError<SpecialistIdNotFoundError>())
        {
            return Unauthorized();
        }

        // The facility check runs only after both identity checks, so an unknown facility yields
        // 404 only for a caller who passed them.
        if (result.HasError<FacilityIdNotFoundError>())
        {
            return NotFound();
        }

        return BadRequest();
    }
}
