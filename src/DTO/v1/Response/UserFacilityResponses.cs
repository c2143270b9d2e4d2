/*
 * Shapes the signed-in user's profile together with its linked facilities. Also shapes a
 * facility's name and its patient count as answered to clients.
 */
using WelreNo.CyleZo.API.Entities.Models;

namespace WelreNo.CyleZo.API.DTO.v1.Response;

public class UserInfoResponseDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to an empty sequence, so the JSON carries [] rather than null when the property is
    /// left unset.
    /// </summary>
    public IEnumerable<FacilityInfoResponseDto> Facilities { get; set; } = Array.Empty<FacilityInfoResponseDto>();
}

public class FacilityInfoResponseDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>The caller's roles at this facility.</summary>
    public IEnumerable<Role> Roles { get; set; } = Array.Empty<Role>();
}

public class FacilityNameResponseDto
{
    public string Name { get; set; } = string.Empty;
}

public class FacilityStatisticsResponseDto
{
    public int PatientCount { get; set; }
}
