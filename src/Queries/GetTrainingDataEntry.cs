/*
 * Passes a training Guid and an entry id straight to the training storage service and returns its
 * stream result unchanged.
 */
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Services;
using FluentResults;

namespace WelreNo.CyleZo.API.Queries;

/// <summary>
/// Requests the contents of one data entry of a finished training.
/// </summary>
public sealed record GetTrainingDataEntry(Guid TrainingId, string EntryId) : IQuery<Stream>;

public sealed class GetTrainingDataEntryHandler : IQueryHandler<GetTrainingDataEntry, Stream>
{
    private readonly ITrainingStorageService _trainingStorageService;

    public GetTrainingDataEntryHandler(ITrainingStorageService trainingStorageService)
    {
        _trainingStorageService = trainingStorageService;
    }

    /// <summary>
    /// GetContents is synchronous, so its Result is wrapped in a completed ValueTask; any failure
    /// it reports reaches the caller as it is.
    /// </summary>
    public ValueTask<Result<Stream>> Handle(GetTrainingDataEntry request, CancellationToken cancellationToken) =>
        ValueTask.FromResult(_trainingStorageService.GetContents(request.TrainingId, request.EntryId));
}
