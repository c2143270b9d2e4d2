/*
 * Maps Patient entities to the two patient response DTOs, with an include helper that loads the
 * navigation both mappers read.
 */
using System.Text.Json;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;
using Microsoft.EntityFrameworkCore;

namespace WelreNo.CyleZo.API.Extensions;

public static class PatientExtensions
{
    /// <summary>Loads what the patient response DTOs read: the patient's user.</summary>
    public static IQueryable<Patient> AddIncludeForPatientResponseDto(this IQueryable<Patient> query) =>
        query.Include(p => p.UserFacility.User);

    /// <summary>
    /// Reads patient.UserFacility.User, so the query must have gone through
    /// AddIncludeForPatientResponseDto. Id is the patient's public Uuid, while UserProfileId is the
    /// UserFacility's UserId.
    /// </summary>
    public static PatientResponseDto ToPatientInfoDto(this Patient patient) => new()
    {
        Id = patient.Uuid,
        UserProfileId = patient.UserFacility.UserId,
        Name = patient.UserFacility.User.Name,
    };

    /// <summary>
    /// AdditionalData stays null when none is stored; otherwise the stored JSON is read back into a
    /// string-keyed dictionary.
    /// </summary>
    public static FacilityPatientInfoResponseDto ToFacilityPatientInfo(this Patient patient) => new()
    {
        Id = patient.Uuid,
        UserProfileId = patient.UserFacility.UserId,
        Name = patient.UserFacility.User.Name,
        FacilityId = patient.UserFacility.FacilityId,
        GoalOfPhysiotherapy = patient.GoalOfPhysiotherapy,
        Description = patient.Description,
        AdditionalData = patient.AdditionalData is null
            ? null
            : JsonSerializer.Deserialize<Dictionary<string, object?>>(patient.AdditionalData),
    };
}
