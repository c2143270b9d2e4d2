/*
 * Carries a patient's height and weight; either one may be absent.
 */
namespace WelreNo.CyleZo.API.DTO.v0;

public class PatientPhysicalMeasurementsDTO
{
    public double? Height { get; set; }
    public double? Weight { get; set; }
}
