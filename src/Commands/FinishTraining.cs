/*
 * Finishes a training in two steps. The storage service first commits the training's data entries.
 * Only if that succeeds is the finish time set from the date-time provider and saved.
 */
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Services;
using FluentResults;

namespace WelreNo.CyleZo.API.Commands;

/// <summary>
/// Represents a command to finish a training; its data entries are committed and become readable.
/// </summary>
public sealed record FinishTraining(Guid TrainingId) : ICommand;

/// <summary>
/// Uses only the training id from the request; the training row is loaded to confirm it exists and
/// to record when it finished.
/// </summary>
public sealed class FinishTrainingHandler : ICommandHandler<FinishTraining>
{
    private readonly IUuidRepository<Training> _trainingRepository;
    private readonly ITrainingStorageService _trainingStorageService;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IDateTimeProvider _dateTimeProvider;

    public FinishTrainingHandler(IUuidRepository<Training> trainingRepository,
        ITrainingStorageService trainingStorageService, IUnitOfWork unitOfWork, IDateTimeProvider dateTimeProvider)
    {
        _trainingRepository = trainingRepository;
        _trainingStorageService = trainingStorageService;
        _unitOfWork = unitOfWork;
        _dateTimeProvider = dateTimeProvider;
    }

    public async ValueTask<Result> Handle(FinishTraining request, CancellationToken cancellationToken)
    {
        // An unknown id fails before anything is committed.
        if (await _trainingRepository.GetByIdAsync(request.TrainingId, cancellationToken) is not { } training)
        {
            return Result.Fail(new TrainingIdNotFoundError());
        }

        // A training already committed (finished before) fails here and keeps its finish time.
        var commitResult = _trainingStorageService.Commit(request.TrainingId);
        if (commitResult.IsFailed)
        {
            return commitResult;
        }

        // Set after the commit, so a failed commit leaves FinishedAt as it was. The provider
        // supplies UTC time.
        training.FinishedAt = _dateTimeProvider.UtcNow;
        await _unitOfWork.SaveChangesAsync(cancellationToken);
        return Result.Ok();
    }
}
