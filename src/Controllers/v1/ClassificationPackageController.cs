/*
 * Answers signed-in callers with the list of classification packages. It sends one query through
 * the mediator and turns the query's result into an HTTP response.
 */
using System.Net.Mime;
using Asp.Versioning;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Queries;
using Mediator;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace WelreNo.CyleZo.API.Controllers.v1;

[ApiController]
[ApiVersion("1")]
[Route("/classification-package")]
public class ClassificationPackageController : ControllerBase
{
    private readonly IMediator _mediator;

    public ClassificationPackageController(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    ///     List all classification packages.
    /// </summary>
    [HttpGet]
    [Authorize]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(IEnumerable<ClassificationPackageResponseDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<IActionResult> GetAll(CancellationToken token)
    {
        var result = await _mediator.Send(new GetClassificationPackages(), token);
        // Success answers 200 with the query's value as JSON. Any failure answers 400 with no
        // body, whatever errors the result carries.
        return result.IsSuccess ? Ok(result.Value) : BadRequest();
    }
}
