/*
 * Applies a partial update to a patient's goal, description and additional data. Handle checks the
 * session and user, then loads the patient with its facility link and checks Owner access to that
 * facility. After that it runs the three field updaters and saves only if none of them failed. A
 * null field in the request leaves the stored value unchanged. Additional data is merged key by
 * key into the stored JSON rather than replaced.
 */
using System.Text.Json;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1.Request;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Extensions;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Session;
using FluentResults;
using Microsoft.EntityFrameworkCore;

namespace WelreNo.CyleZo.API.Commands;

public sealed record UpdatePatient(Guid PatientId, UpdatePatientRequestDto Body) : ICommand<FacilityPatientInfoResponseDto>;

public sealed class UpdatePatientHandler : ICommandHandler<UpdatePatient, FacilityPatientInfoResponseDto>
{
    private readonly IUuidRepository<User> _userRepository;
    private readonly IUuidRepository<Patient> _patientRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ISessionStore _sessionStore;

    public UpdatePatientHandler(IUuidRepository<User> userRepository, IUuidRepository<Patient> patientRepository,
        IUnitOfWork unitOfWork, ISessionStore sessionStore)
    {
        _userRepository = userRepository;
        _patientRepository = patientRepository;
        _unitOfWork = unitOfWork;
        _sessionStore = sessionStore;
    }

    public async ValueTask<Result<FacilityPatientInfoResponseDto>> Handle(UpdatePatient request,
        CancellationToken cancellationToken)
    {
        var sessionClaims = await _sessionStore.GetSessionClaimAsync(cancellationToken);
        if (sessionClaims is null)
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        // The pattern both tests for null and binds the loaded user for the rest of the method.
        if (await _userRepository.GetByIdAsync(sessionClaims.UserId, cancellationToken) is not { } user)
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        // Including UserFacility.Facility is required because the access check below reads the
        // facility's Uuid from the patient.
        var patient =
            await _patientRepository.GetByIdAsync(request.PatientId, p => p.AddIncludeForPatientResponseDto()
                .Include(v => v.UserFacility.Facility), cancellationToken);
        if (patient is null)
        {
            // A missing patient is reported before any access check, since the owning facility is
            // only known once the patient is loaded.
            return Result.Fail(new PatientIdNotFoundError());
        }

        var hasAccess = sessionClaims.HasAccessToFacility(patient.UserFacility.Facility.Uuid, Role.Owner);
        if (!hasAccess)
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        // All three updaters run before the merged result is checked, so fields can already be
        // changed on the patient when one fails; saving is skipped in that case.
        var mergedResult = Result.Merge(UpdateGoalOfPhysiotherapy(patient, request.Body.GoalOfPhysiotherapy),
            UpdateDescription(patient, request.Body.Description),
            UpdateAdditionalData(patient, request.Body.AdditionalData));
        if (mergedResult.IsFailed)
        {
            return mergedResult;
        }

        await _unitOfWork.SaveChangesAsync(cancellationToken);
        return Result.Ok(patient.ToFacilityPatientInfo());
    }

    /// <summary>
    /// Null means the field was not sent, so the current goal is kept.
    /// </summary>
    private static Result UpdateGoalOfPhysiotherapy(Patient patient, string? goalOfPhysiotherapy)
    {
        if (goalOfPhysiotherapy is null)
        {
            return Result.Ok();
        }

        patient.GoalOfPhysiotherapy = goalOfPhysiotherapy;

        return Result.Ok();
    }

    /// <summary>
    /// Null keeps the current description; an empty string still overwrites it.
    /// </summary>
    private static Result UpdateDescription(Patient patient, string? description)
    {
        if (description is null)
        {
            return Result.Ok();
        }

        patient.Description = description;
        return Result.Ok();
    }

    private static Result UpdateAdditionalData(Patient patient,
        Dictionary<string, object?>? additionalData)
    {
        if (additionalData is null)
        {
            return Result.Ok();
        }

        // The stored data is held as JSON bytes and decoded into a dictionary so that individual
        // keys can be updated.
        var patientAdditionalData = patient.AdditionalData is null
            ? new Dictionary<string, object?>()
            : JsonSerializer.Deserialize<Dictionary<string, object?>>(patient.AdditionalData);

        // A stored JSON literal null deserializes to null and is reported as a deserialization
        // error instead of being treated as empty.
        if (patientAdditionalData is null)
        {
            return Result.Fail(new JsonDeserializationError());
        }

        // Incoming keys overwrite, and all other stored keys are kept. For example, stored
        // {"a":1,"b":2} with request {"b":3,"c":null} gives {"a":1,"b":3,"c":null}; a null value
        // is stored rather than removing the key.
        foreach (var (key, value) in additionalData)
        {
            patientAdditionalData[key] = value;
        }

        patient.AdditionalData = JsonSerializer.SerializeToUtf8Bytes(patientAdditionalData);

        return Result.Ok();
    }
}
