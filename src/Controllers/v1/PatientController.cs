/*
 * Serves one patient's record by Guid: reading it, patching its fields, and replacing its physical
 * measurements and its treatment areas. Each action sends one mediator request and maps the
 * result. Reading and patching turn specific error types into 401 and 404. The two PUT actions
 * answer 201 or 200 from a Created flag that the handler returns, and 400 on any failure. Every
 * action requires sign-in.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Mime;
using Asp.Versioning;
using WelreNo.CyleZo.API.Commands;
using WelreNo.CyleZo.API.DTO.v0;
using WelreNo.CyleZo.API.DTO.v1.Request;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Queries;
using Mediator;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace WelreNo.CyleZo.API.Controllers.v1;

/// <summary>
/// A patient's record, and its mock physical measurements and treatment areas.
/// </summary>
[ApiController]
[ApiVersion("1")]
[Route("/patient")]
public class PatientController : ControllerBase
{
    private readonly IMediator _mediator;

    public PatientController(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    ///     Get specified patient's record.
    /// </summary>
    [HttpGet("{id:guid}")]
    [Authorize]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(FacilityPatientInfoResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Get([FromRoute][Required] Guid id, CancellationToken token)
    {
        // Because of the :guid constraint, a path whose id is not a Guid matches no route and is
        // answered 404 before this action runs.
        var result = await _mediator.Send(new GetPatient(id), token);
        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }

        // UnauthorizedUserError is checked before PatientIdNotFoundError, so a result carrying
        // both answers 401 rather than 404. A failure with neither error answers 400.
        if (result.HasError<UnauthorizedUserError>())
        {
            return Unauthorized();
        }

        if (result.HasError<PatientIdNotFoundError>())
        {
            return NotFound();
        }

        return BadRequest();
    }

    /// <summary>
    ///     Update specified patient; AdditionalData is merged into the stored one.
    /// </summary>
    [HttpPatch("{id:guid}")]
    [Authorize]
    [Consumes(MediaTypeNames.Application.Json)]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(FacilityPatientInfoResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Update([FromRoute][Required] Guid id, [FromBody][Required] UpdatePatientRequestDto body, CancellationToken token)
    {
        // The body is passed through whole, and the handler decides which fields change. The error
        // mapping below matches the one in Get.
        var result = await _mediator.Send(new UpdatePatient(id, body), token);
        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }

        if (result.HasError<UnauthorizedUserError>())
        {
            return Unauthorized();
        }

        if (result.HasError<PatientIdNotFoundError>())
        {
            return NotFound();
        }

        return BadRequest();
    }

    /// <summary>
    ///     Set specified patient's physical measurements (mock data): 201 the first time, 200 after.
    /// </summary>
    [HttpPut("{id:guid}/physical-measurements")]
    [Authorize]
    [Consumes(MediaTypeNames.Application.Json)]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(PatientPhysicalMeasurementsDTO), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(PatientPhysicalMeasurementsDTO), StatusCodes.Status201Created)]
    public async Task<IActionResult> UpdatePhysicalMeasurements([FromRoute][Required] Guid id, [FromBody][Required] PatientPhysicalMeasurementsDTO body, CancellationToken token)
    {
        // The handler reports whether the measurements were stored for the first time. No error
        // types are told apart here, so every failure answers 400.
        var result = await _mediator.Send(new UpdatePatientPhysicalMeasurements(id, body), token);
        if (result.IsSuccess)
        {
            // When Created is true, the answer is 201 with the stored measurements and no Location
            // header, because StatusCode sets only the status. When it is false, the answer is 200
            // with the same body.
            return result.Value.Created
                ? StatusCode(StatusCodes.Status201Created, result.Value.Measurements)
                : Ok(result.Value.Measurements);
        }

        return BadRequest();
    }

    /// <summary>
    ///     Set specified patient's treatment areas (mock data): 201 the first time, 200 after.
    /// </summary>
    [HttpPut("{id:guid}/treatment-areas")]
    [Authorize]
    [Consumes(MediaTypeNames.Application.Json)]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(IEnumerable<string>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(IEnumerable<string>), StatusCodes.Status201Created)]
    public async Task<IActionResult> UpdateTreatmentAreas([FromRoute][Required] Guid id, [FromBody][Required] List<string> body, CancellationToken token)
    {
        // The list is sent on as given; an empty JSON array binds to an empty list and also
        // reaches the handler.
        var result = await _mediator.Send(new UpdatePatientTreatmentAreas(id, body), token);
        if (result.IsSuccess)
        {
            // Makes the same choice between 201 and 200 as for measurements, keyed on the
            // handler's Created flag.
            return result.Value.Created
                ? StatusCode(StatusCodes.Status201Created, result.Value.TreatmentAreas)
                : Ok(result.Value.TreatmentAreas);
        }

        return BadRequest();
    }
}
