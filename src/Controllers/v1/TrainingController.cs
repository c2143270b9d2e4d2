/*
 * Exposes the versioned training HTTP API by turning each request into a mediator command or query
 * and mapping the returned result onto a status code. Every action follows the same ladder:
 * success gives 200, 201 or 204, a validation problem gives 422 with problem details, certain
 * not-found errors give 404, update state errors give 403, and any other failure falls through to
 * 400. The mediator is the controller's only state, so each request is handled independently by
 * whatever handler receives the message. Training data entries travel as raw bytes: they are
 * prepared singly or in batches, uploaded by PUT from the unbuffered request stream, and
 * downloaded by GET as octet-stream.
 */
using System.Net.Mime;
using Asp.Versioning;
using Mediator;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using WelreNo.CyleZo.API.Commands;
using WelreNo.CyleZo.API.DTO.v1.Common;
using WelreNo.CyleZo.API.DTO.v1.Request;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.DTO.v1;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Extensions;
using WelreNo.CyleZo.API.Queries;
using WelreNo.CyleZo.API.Services;

namespace WelreNo.CyleZo.API.Controllers.v1;

[ApiController]
[ApiVersion("1")]
[Route("/training")]
public class TrainingController : ControllerBase
{
    /// <summary>
    /// Only dependency; all validation, persistence and storage work happens in the handlers that
    /// receive the messages sent through it.
    /// </summary>
    private readonly IMediator _mediator;

    public TrainingController(IMediator mediator)
    {
        _mediator = mediator;
    }

    [HttpGet]
    [Authorize]
    [Route("{trainingId:guid}")]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(TrainingResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Get(
        [FromRoute] Guid trainingId,
        CancellationToken token)
    {
        // The token is passed along so an aborted request can cancel the handler's work.
        var result = await _mediator.Send(
            new GetTraining(trainingId),
            token);

        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }

        // Only a missing training id becomes 404; every other failure, whatever its error type, is
        // reported as a bare 400.
        if (result.HasError<TrainingIdNotFoundError>())
        {
            return NotFound();
        }

        return BadRequest();
    }

    [HttpPost]
    [Authorize]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(TrainingResponseDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(Validation.ApiValidationProblemDetails), StatusCodes.Status422UnprocessableEntity)]
    public async Task<IActionResult> Create(
        [FromBody] CreateTrainingRequestDto request,
        CancellationToken token)
    {
        // Body fields are passed by position, so their order has to follow the CreateTraining
        // constructor's parameter order.
        var result = await _mediator.Send(
            new CreateTraining(
                request.PatientId,
                request.TrainingTemplateId,
                request.ScheduledDate,
                request.Comment),
            token);

        if (result.IsSuccess)
        {
            // The anonymous object's property name must equal Get's route parameter name,
            // trainingId, for the Location header to resolve to /training/{id}; the created DTO is
            // also returned as the 201 body.
            return CreatedAtAction(
                "Get",
                new
                {
                    trainingId = result.Value.Id
                },
                result.Value);
        }

        // Validation is checked before the not-found errors, so a result carrying both yields 422
        // rather than 404.
        if (result.HasValidationProblem(out var problemDetails))
        {
            return UnprocessableEntity(problemDetails);
        }

        // A missing patient and a missing template give the same empty 404, so the client cannot
        // tell which id failed.
        if (result.HasError<PatientIdNotFoundError>() || result.HasError<TrainingTemplateIdNotFoundError>())
        {
            return NotFound();
        }

        return BadRequest();
    }

    [HttpPatch]
    [Authorize]
    [Route("{trainingId:guid}")]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(TrainingResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(Validation.ApiValidationProblemDetails), StatusCodes.Status422UnprocessableEntity)]
    public async Task<IActionResult> Update(
        [FromRoute] Guid trainingId,
        [FromBody] UpdateTrainingRequestDto body,
        CancellationToken token)
    {
        // The training id comes from the route while the other fields come from the body, so the
        // body cannot retarget a different training.
        var result = await _mediator.Send(
            new UpdateTraining(
                trainingId, 
                body.TrainingTemplateId,
                body.Comment,
                body.Data),
            token);

        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }
        
        if (result.HasValidationProblem(out var problemDetails))
        {
            return UnprocessableEntity(problemDetails);
        }

        if (result.HasError<TrainingIdNotFoundError>() || result.HasError<TrainingTemplateIdNotFoundError>())
        {
            return NotFound();
        }

        // Forbid triggers the authentication scheme's forbid handling, which produces the
        // documented 403; edits are refused before a training is started and after it is finished.
        if (result.HasError<TrainingNotStartedError>() || result.HasError<TrainingFinishedError>())
        {
            return Forbid();
        }

        return BadRequest();
    }
    
    [HttpPatch]
    [Authorize]
    [Route("{trainingId:guid}/start")]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Start(
        [FromRoute] Guid trainingId,
        CancellationToken token)
    {
        // Start takes no body and returns no content; the handler alone decides whether the state
        // change is allowed.
        var result = await _mediator.Send(
            new StartTraining(trainingId),
            token);

        if (result.IsSuccess)
        {
            return NoContent();
        }

        // Only a missing training is told apart; any other refusal from the handler surfaces as
        // 400.
        if (result.HasError<TrainingIdNotFoundError>())
        {
            return NotFound();
        }

        return BadRequest();
    }

    [HttpPatch]
    [Authorize]
    [Route("{trainingId:guid}/finish")]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Finish(
        [FromRoute] Guid trainingId,
        CancellationToken token)
    {
        // Mirrors Start with the FinishTraining command and the same 204, 404 and 400 mapping.
        var result = await _mediator.Send(
            new FinishTraining(trainingId),
            token);

        if (result.IsSuccess)
        {
            return NoContent();
        }

        if (result.HasError<TrainingIdNotFoundError>())
        {
            return NotFound();
        }

        return BadRequest();
    }

    [HttpGet]
    [Authorize]
    [Route("recent/{userProfileId:guid}")]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(PagedPayloadDto<TrainingResponseDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetRecentTrainings(
        [FromQuery] PageableDto pageable,
        [FromRoute] Guid userProfileId,
        CancellationToken token)
    {
        // Paging options are bound from the query string and the profile id from the route; a
        // profile that is not found gives 404.
        var result = await _mediator.Send(
            new GetRecentTrainings(userProfileId,
                pageable),
            token);

        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }

        if (result.HasError<UserIdNotFoundError>())
        {
            return NotFound();
        }

        return BadRequest();
    }
    
    [HttpGet]
    [Authorize]
    [Route("{trainingId:guid}/entry/{entryId}")]
    [Produces("application/octet-stream")]
    [ProducesResponseType(typeof(byte[]), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetTrainingDataEntry(
        [FromRoute] Guid trainingId,
        [FromRoute] string entryId,
        CancellationToken token)
    {
        // Unlike trainingId, entryId has no route constraint, so any string segment reaches the
        // query unchanged.
        var result = await _mediator.Send(
            new GetTrainingDataEntry(trainingId, entryId),
            token);

        if (result.IsSuccess)
        {
            // The successful value is written as the response body with a fixed octet-stream
            // content type.
            return File(result.Value, "application/octet-stream");
        }

        // An entry the storage service has not registered gives 404; other failures give 400.
        if (result.HasError<TrainingStorageServiceEntryNotRegisteredError>())
        {
            return NotFound();
        }

        return BadRequest();
    }

    [HttpPost]
    [Authorize]
    [Route("{trainingId:guid}/entry/{entryId}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TrainingDataEntryResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> PrepareTrainingDataEntry(
        [FromRoute] Guid trainingId,
        [FromRoute] string entryId,
        CancellationToken token)
    {
        // The single-entry route reuses the batch command by wrapping the id in a one-element
        // array.
        var result = await _mediator.Send(
            new PrepareTrainingDataEntries(trainingId, new[] { entryId }),
            token);

        if (result.IsSuccess)
        {
            // Single() requires the handler to return exactly one prepared entry; the Location
            // header then points at the download route for that entry's Id.
            return CreatedAtAction("GetTrainingDataEntry", new { trainingId, entryId = result.Value.Single().Id }, result.Value.Single());
        }

        return BadRequest();
    }

    [HttpPost]
    [Authorize]
    [Route("{trainingId:guid}/entries")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(List<TrainingDataEntryResponseDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> PrepareTrainingDataEntries(
        [FromRoute] Guid trainingId,
        [FromBody] TrainingDataEntryRequestDto body,
        CancellationToken token)
    {
        // The id list from the body is forwarded as is, and the prepared entries come back as a
        // 200 list.
        var result = await _mediator.Send(
            new PrepareTrainingDataEntries(trainingId, body.Ids),
            token);

        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }

        return BadRequest();
    }

    /// <summary>
    /// Because of Consumes, requests whose content type is not application/octet-stream are
    /// rejected with 415 before this action runs.
    /// </summary>
    [HttpPut]
    [Authorize]
    [Route("{trainingId:guid}/entry/{entryId}")]
    [Consumes("application/octet-stream")]
    [ProducesResponseType(typeof(TrainingResponseDto), StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UploadTrainingDataUrls(
        [FromRoute] Guid trainingId,
        [FromRoute] string entryId,
        CancellationToken token)
    {
        // The raw request stream is passed through without buffering; it is only readable while
        // the request is open, so the handler has to consume it within this awaited call.
        var result = await _mediator.Send(
            new UploadTrainingDataEntry(
                trainingId,
                entryId,
                Request.Body),
            token);

        if (result.IsSuccess)
        {
            return NoContent();
        }

        // Uploading to an entry the storage service does not know gives 404; any other failure
        // gives 400.
        if (result.HasError<TrainingStorageServiceEntryNotRegisteredError>())
        {
            return NotFound();
        }

        return BadRequest();
    }
}
