/*
 * Immutable command record that carries a single user profile id as its only payload.
 */
using WelreNo.CyleZo.API.Messaging;

namespace WelreNo.CyleZo.API.Commands;

public sealed record AddFacilitySpecialistPatientInformationMockData(
    Guid UserProfileId
) : ICommand;
