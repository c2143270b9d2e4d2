namespace WelreNo.CyleZo.API.DTO.v1.Filters;

/// <summary>Keeps the facility's patients whose name contains Name, when set.</summary>
public class FacilityPatientsFilterRequestDto
{
    public string? Name { get; set; }
}

/// <summary>Keeps the specialist's patients whose name contains SearchKey, when set.</summary>
public class PatientsFilterDto
{
    public string? SearchKey { get; set; }
}
