/*
 * Appends the request stream to one data entry of a training. It passes the training id, entry id
 * and stream to the storage service and returns that service's result.
 */
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Services;
using FluentResults;

namespace WelreNo.CyleZo.API.Commands;

/// <summary>
/// Represents a command to append data to a prepared entry of a training.
/// </summary>
public sealed record UploadTrainingDataEntry
(
    Guid TrainingId,
    string EntryId,
    Stream Data
) : ICommand;

public sealed class UploadTrainingDataEntryHandler : ICommandHandler<UploadTrainingDataEntry>
{
    private readonly ITrainingStorageService _trainingStorageService;

    public UploadTrainingDataEntryHandler(ITrainingStorageService trainingStorageService)
    {
        _trainingStorageService = trainingStorageService;
    }

    /// <summary>
    /// The storage call is synchronous, so its result is wrapped in a ValueTask; the handler does
    /// not dispose the stream.
    /// </summary>
    public ValueTask<Result> Handle(UploadTrainingDataEntry request, CancellationToken cancellationToken) =>
        new(_trainingStorageService.Append(request.TrainingId, request.EntryId, request.Data));
}
