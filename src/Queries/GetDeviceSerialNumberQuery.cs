/*
 * Returns the device serial number from the serial number service, wrapped in a DTO and a
 * successful result; the query itself carries no input.
 */
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Services.Device;
using FluentResults;

namespace WelreNo.CyleZo.API.Queries;

public sealed record GetDeviceSerialNumber : IQuery<DeviceSerialNumberResponseDto>;

public class GetDeviceSerialNumberHandler : IQueryHandler<GetDeviceSerialNumber, DeviceSerialNumberResponseDto>
{
    private readonly IDeviceSerialNumberService _deviceSerialNumberService;
    
    public GetDeviceSerialNumberHandler(IDeviceSerialNumberService deviceSerialNumberService)
    {
        _deviceSerialNumberService = deviceSerialNumberService;
    }

    public async ValueTask<Result<DeviceSerialNumberResponseDto>> Handle(GetDeviceSerialNumber request,
        CancellationToken cancellationToken)
    {
        // The service call is awaited before the DTO is built, and with no catch here any
        // exception it throws propagates instead of becoming a failed result.
        return new DeviceSerialNumberResponseDto
        {
            SerialNumber = await _deviceSerialNumberService.GetSerialNumberAsync(cancellationToken)
        }.ToResult();
    }
}
