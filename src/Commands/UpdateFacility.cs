using WelreNo.CyleZo.API.DTO.v1.Request;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Messaging;

namespace WelreNo.CyleZo.API.Commands;

/// <summary>
/// Represents a command to update a facility.
/// </summary>
public sealed record UpdateFacility
(
    Guid FacilityId,
    UpdateFacilityRequestDto Body
) : ICommand<FacilityInfoResponseDto>;
