/*
 * Starts a training for the signed-in caller, who must hold a specialist link at the facility of
 * the training's patient. That link is looked up first, then the specialist row that points at it.
 * The training then records that specialist and the current UTC time as its start.
 */
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using FluentResults;
using Microsoft.EntityFrameworkCore;

namespace WelreNo.CyleZo.API.Commands;

public sealed partial class StartTrainingHandler
{
    public async ValueTask<Result> Handle(StartTraining request, CancellationToken cancellationToken)
    {
        var sessionClaims = await _sessionStore.GetSessionClaimAsync(cancellationToken);
        if (sessionClaims is null)
        {
            return Result.Fail(new UnauthorizedUserError());
        }

        var training = await _trainingsRepository.GetByIdAsync(request.TrainingId, q => q.Include(t => t.Patient),
            cancellationToken);
        if (training is null)
        {
            return Result.Fail(new TrainingIdNotFoundError());
        }

        // The caller's specialist link at the facility of the training's patient.
        Guid userId = sessionClaims.UserId;
        var facilityId = training.Patient.UserFacility.FacilityId;
        var userFacility = await _userFacilitiesRepository.SingleOrDefaultAsync(x =>
            x.UserId == userId && x.FacilityId == facilityId && x.Role == Role.Specialist, cancellationToken);
        // The second query is skipped when there is no specialist link, so a caller who is only an
        // owner there gets the specialist-not-found error.
        var specialist = userFacility is null
            ? null
            : await _specialistsRepository.SingleOrDefaultAsync(x => x.UserFacilityId == userFacility.Id, cancellationToken);
        if (specialist is null)
        {
            return Result.Fail(new SpecialistIdNotFoundError());
        }

        // Both values are overwritten on each call.
        training.Specialist = specialist;
        training.StartedAt = _dateTimeProvider.UtcNow;

        await _unitOfWork.SaveChangesAsync(cancellationToken);
        return Result.Ok();
    }
}
