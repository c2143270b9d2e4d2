namespace WelreNo.CyleZo.API.DTO.v1.Request;

/// <summary>Fields left null stay as they are; AdditionalData is merged key by key.</summary>
public class UpdatePatientRequestDto
{
    public string? GoalOfPhysiotherapy { get; set; }
    public string? Description { get; set; }
    public Dictionary<string, object?>? AdditionalData { get; set; }
}
