/*
 * Declares the per-training storage contract that GetTrainingDataEntry reads through GetContents.
 * Every method reports failure through a FluentResults Result, and the two error types carry fixed
 * messages for a training that is already committed and for an entry that is not registered.
 */
using FluentResults;

namespace WelreNo.CyleZo.API.Services;

/// <summary>Keeps the data entries of each training as files in the training's folder.</summary>
public interface ITrainingStorageService
{
    Result<string> NewEntry(Guid trainingId, string entryId);
    Result Clear(Guid trainingId, string entryId);
    Task<Result> Append(Guid trainingId, string entryId, Stream data);
    Result Commit(Guid trainingId);
    Result Rollback(Guid trainingId);
    Result<Stream> GetContents(Guid trainingId, string entryId);
}

public sealed class TrainingStorageServiceTrainingAlreadyCommitedError() : Error("The training's data is already committed.");

public sealed class TrainingStorageServiceEntryNotRegisteredError() : Error("The training data entry is not registered.");
