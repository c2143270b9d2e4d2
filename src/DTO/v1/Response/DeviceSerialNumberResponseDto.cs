/*
 * Wraps the device's serial number in a JSON object for answering.
 */
namespace WelreNo.CyleZo.API.DTO.v1.Response;

public class DeviceSerialNumberResponseDto
{
    public string SerialNumber { get; set; } = string.Empty;
}
