/*
 * Exposes the device's serial number and its Wi-Fi control over HTTP. Each action sends one
 * mediator command or query and maps the result to a status code. The class-level Authorize puts
 * every action behind sign-in, so an unauthenticated call is answered 401 before any handler runs.
 * Success answers 200 with the result's value, or 204 with no body. Failure answers 400, except
 * that connecting can also answer 422 with validation details.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Mime;
using Asp.Versioning;
using WelreNo.CyleZo.API.Commands;
using WelreNo.CyleZo.API.DTO.v1.Request;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Extensions;
using WelreNo.CyleZo.API.Queries;
using WelreNo.CyleZo.API.Services.WiFiManager;
using Mediator;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace WelreNo.CyleZo.API.Controllers.v1;

/// <summary>
/// The device this API runs on: its serial number and its Wi-Fi.
/// </summary>
[ApiController]
[ApiVersion("1")]
[Route("/device")]
[Authorize]
public class DeviceController : ControllerBase
{
    /// <summary>
    /// Dispatches each request object to its handler. The controller keeps no other state.
    /// </summary>
    private readonly IMediator _mediator;

    public DeviceController(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    ///     Get the device's serial number.
    /// </summary>
    [HttpGet("serial-number")]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(DeviceSerialNumberResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<IActionResult> GetSerialNumber(CancellationToken token)
    {
        var result = await _mediator.Send(new GetDeviceSerialNumber(), token);
        return result.IsSuccess ? Ok(result.Value) : BadRequest();
    }

    /// <summary>
    ///     Scan the Wi-Fi networks in range.
    /// </summary>
    [HttpGet("wifi")]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(WiFiScanResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<IActionResult> Scan(CancellationToken token)
    {
        var result = await _mediator.Send(new GetWiFiNetworks(), token);
        return result.IsSuccess ? Ok(result.Value) : BadRequest();
    }

    /// <summary>
    ///     List the saved Wi-Fi networks.
    /// </summary>
    [HttpGet("wifi/known")]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(IEnumerable<WifiKnownNetwork>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<IActionResult> GetKnown(CancellationToken token)
    {
        var result = await _mediator.Send(new GetKnownWiFiNetworks(), token);
        return result.IsSuccess ? Ok(result.Value) : BadRequest();
    }

    /// <summary>
    ///     Tell whether a Wi-Fi connection is active.
    /// </summary>
    [HttpGet("wifi/status")]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<IActionResult> GetStatus(CancellationToken token)
    {
        // Answers a bare JSON true or false.
        var result = await _mediator.Send(new GetWiFiStatus(), token);
        return result.IsSuccess ? Ok(result.Value) : BadRequest();
    }

    /// <summary>
    ///     Connect to a Wi-Fi network; answers the connect state.
    /// </summary>
    [HttpPost("wifi/connect")]
    [Consumes(MediaTypeNames.Application.Json)]
    [Produces(MediaTypeNames.Application.Json)]
    [ProducesResponseType(typeof(WiFiConnectState), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(Validation.ApiValidationProblemDetails), StatusCodes.Status422UnprocessableEntity)]
    public async Task<IActionResult> Connect([FromBody][Required] ConnectToWiFiRequestDto body, CancellationToken token)
    {
        // The password is passed on as the char array it was bound to, together with the hidden
        // flag, unchanged.
        var result = await _mediator.Send(new ConnectToWiFi(body.ssid, body.password, body.hidden), token);
        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }

        // This check runs only after success is ruled out. A failed result that carries validation
        // problem details answers 422 with those details, and any other failure answers 400.
        if (result.HasValidationProblem(out var validationProblemDetails))
        {
            return UnprocessableEntity(validationProblemDetails);
        }

        return BadRequest();
    }

    /// <summary>
    ///     Disconnect from the Wi-Fi network named by ssid; password and hidden are not read.
    /// </summary>
    [HttpPost("wifi/disconnect")]
    [Consumes(MediaTypeNames.Application.Json)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<IActionResult> Disconnect([FromBody][Required] ConnectToWiFiRequestDto body, CancellationToken token)
    {
        // Only ssid is taken from the shared connect body. A client may still send password and
        // hidden, but they are dropped here.
        var result = await _mediator.Send(new DisconnectFromWiFi(body.ssid), token);
        return result.IsSuccess ? NoContent() : BadRequest();
    }

    /// <summary>
    ///     Forget a saved Wi-Fi network.
    /// </summary>
    [HttpDelete("wifi/{ssid}")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<IActionResult> Forget([FromRoute][Required] string ssid, CancellationToken token)
    {
        // The ssid comes from the route segment, not from a body. Success answers 204 and any
        // failure answers 400.
        var result = await _mediator.Send(new ForgetWiFi(ssid), token);
        return result.IsSuccess ? NoContent() : BadRequest();
    }
}
