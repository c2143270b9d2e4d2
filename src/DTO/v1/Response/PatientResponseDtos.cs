namespace WelreNo.CyleZo.API.DTO.v1.Response;

/// <summary>A patient in a list: Id is the patient's, UserProfileId its user's.</summary>
public class PatientResponseDto
{
    public Guid Id { get; set; }
    public Guid UserProfileId { get; set; }
    public string Name { get; set; } = string.Empty;
}

/// <summary>A patient just created.</summary>
public class PatientInfoResponseDto : PatientResponseDto;

/// <summary>A patient's record at its facility.</summary>
public class FacilityPatientInfoResponseDto : PatientResponseDto
{
    public Guid FacilityId { get; set; }
    public string? GoalOfPhysiotherapy { get; set; }
    public string? Description { get; set; }
    public Dictionary<string, object?>? AdditionalData { get; set; }
}
