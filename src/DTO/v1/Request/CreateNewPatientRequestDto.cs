/*
 * Carries the name for a new patient, empty when not sent.
 */
namespace WelreNo.CyleZo.API.DTO.v1.Request;

public class CreateNewPatientRequestDto
{
    public string Name { get; set; } = string.Empty;
}
