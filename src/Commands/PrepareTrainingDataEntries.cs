/*
 * Creates storage entries for a training, one per requested entry id, and returns the values that
 * storage produced for them as response objects. Entries are created in request order. The first
 * entry that fails stops the loop, triggers a rollback for the whole training and returns that
 * failure's error instead of any entries.
 */
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Services;
using FluentResults;

namespace WelreNo.CyleZo.API.Commands;

/// <summary>
/// Represents a command to prepare the data entries of a training.
/// </summary>
public sealed record PrepareTrainingDataEntries
(
    Guid TrainingId,
    string[] EntryIds
) : ICommand<IEnumerable<TrainingDataEntryResponseDto>>;

/// <summary>
/// Represents the <see cref="PrepareTrainingDataEntries"/> handler.
/// </summary>
public sealed class PrepareTrainingDataEntriesHandler : ICommandHandler<PrepareTrainingDataEntries, IEnumerable<TrainingDataEntryResponseDto>>
{
    private readonly ITrainingStorageService _trainingStorageService;

    public PrepareTrainingDataEntriesHandler
    (
        ITrainingStorageService trainingStorageService
    )
    {
        _trainingStorageService = trainingStorageService;
    }

    // Process the request
    public async ValueTask<Result<IEnumerable<TrainingDataEntryResponseDto>>> Handle(
        PrepareTrainingDataEntries request,
        CancellationToken cancellationToken
    )
    {
        // Valid counts are 1 through 20 inclusive; for example, 21 ids fail with
        // TrainingDataEntryCountError before storage is touched.
        if (request.EntryIds.Length == 0 || request.EntryIds.Length > 20) return Result.Fail(new TrainingDataEntryCountError());

        var entries = new List<TrainingDataEntryResponseDto>();

        foreach (var entryId in request.EntryIds)
        {
            var result = _trainingStorageService.NewEntry(request.TrainingId, entryId);

            if (!result.IsSuccess)
            {
                // Rollback is called for the whole training, so it also covers entries created in
                // earlier iterations of this loop.
                _trainingStorageService.Rollback(request.TrainingId);

                // Only the first error of the failed result is passed on; any others are dropped.
                return Result.Fail(result.Errors.First());
            }

            entries.Add(new TrainingDataEntryResponseDto
            {
                Id = result.Value
            });
        }

        return entries;
    }
}
