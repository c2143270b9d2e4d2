/*
 * Stores training data as files, one directory per training id under a base path, with one file
 * per entry id. A file named "commit" marks a training as finished. Before it exists, NewEntry,
 * Append, Clear and Rollback may change entry files, and Commit creates it. Once it exists, those
 * five calls fail and only GetContents can read entries. Entry ids that GetEntryFile rejects fail
 * as not registered, and every failure is returned as a FluentResults error instead of an
 * exception.
 */
using System.IO.Abstractions;
using WelreNo.CyleZo.API.Extensions;
using WelreNo.CyleZo.API.Options;
using FluentResults;

namespace WelreNo.CyleZo.API.Services;
public sealed class TrainingStorageService : ITrainingStorageService {
    private const string TrainingDataPath = "/var/local/welreno/exo-clinic-backend/trainings/";
    private const string TrainingDataCommitFileName = "commit";

    private readonly IFileSystem _fileSystem;
    private readonly string trainingDataPath;

    public TrainingStorageService(IFileSystem fileSystem, TrainingStorageOptions options) {
        _fileSystem = fileSystem;
        // A null Directory option falls back to the fixed default path.
        trainingDataPath = options.Directory ?? TrainingDataPath;
    }

    public Result<string> NewEntry(Guid trainingId, string entryId) {
        var directory = GetTrainingDataDirectory(trainingId);
        var commitFile = directory.GetFile(TrainingDataCommitFileName);
        if (commitFile.Exists) return Result.Fail(new TrainingStorageServiceTrainingAlreadyCommitedError());
        var newEntry = GetEntryFile(directory, entryId);
        if (newEntry == null) return Result.Fail(new TrainingStorageServiceEntryNotRegisteredError());
        // Creating the file is what registers an entry; Append and Clear then require it to exist.
        newEntry.Touch(false);
        return entryId;
    }

    public Result Clear(Guid trainingId, string entryId) {
        var directory = GetTrainingDataDirectory(trainingId);
        var commitFile = directory.GetFile(TrainingDataCommitFileName);
        if (commitFile.Exists) return Result.Fail(new TrainingStorageServiceTrainingAlreadyCommitedError());
        var file = GetEntryFile(directory, entryId);
        if (file == null || !file.Exists) return Result.Fail(new TrainingStorageServiceEntryNotRegisteredError());
        file.Delete();
        return Result.Ok();
    }

    public async Task<Result> Append(Guid trainingId, string entryId, Stream data) {
        var directory = GetTrainingDataDirectory(trainingId);
        var commitFile = directory.GetFile(TrainingDataCommitFileName);
        if (commitFile.Exists) return Result.Fail(new TrainingStorageServiceTrainingAlreadyCommitedError());
        var file = GetEntryFile(directory, entryId);
        if (file == null || !file.Exists) return Result.Fail(new TrainingStorageServiceEntryNotRegisteredError());
        // FileMode.Append positions writes at the end, so repeated Append calls add data after
        // what earlier calls wrote.
        await using var stream = file.Open(FileMode.Append);
        await data.CopyToAsync(stream);
        return Result.Ok();
    }

    public Result Commit(Guid trainingId) {
        var directory = GetTrainingDataDirectory(trainingId);
        var commitFile = directory.GetFile(TrainingDataCommitFileName);
        if (commitFile.Exists) return Result.Fail(new TrainingStorageServiceTrainingAlreadyCommitedError());
        commitFile.Touch(false);
        return Result.Ok();
    }

    public Result Rollback(Guid trainingId) {
        var directory = GetTrainingDataDirectory(trainingId);
        var commitFile = directory.GetFile(TrainingDataCommitFileName);
        if (commitFile.Exists) return Result.Fail(new TrainingStorageServiceTrainingAlreadyCommitedError());
        // Removes every file directly in the training directory but leaves the directory itself.
        foreach (var file in directory.GetFiles()) {
            file.Delete();
        }
        return Result.Ok();
    }

    public Result<Stream> GetContents(Guid trainingId, string entryId) {
        var directory = GetTrainingDataDirectory(trainingId);
        var commitFile = directory.GetFile(TrainingDataCommitFileName);
        var file = GetEntryFile(directory, entryId);
        // Entries are readable only after Commit. Before that, and for a missing or rejected
        // entry, the same not-registered error is returned.
        if (!commitFile.Exists || file == null || !file.Exists) return Result.Fail(new TrainingStorageServiceEntryNotRegisteredError());
        // The returned stream is left open for the caller to dispose.
        return file.OpenRead();
    }

    private IFileInfo? GetEntryFile(IDirectoryInfo directory, string entryId) {
        if (string.IsNullOrEmpty(entryId)) return null;
        var file = directory.GetFile(entryId);
        // The full paths of the training directory and of the file's parent are compared
        // ordinally, with trailing separators trimmed. An id such as "sub/x" gives a parent of
        // "<id>/sub", which differs, so null is returned.
        var expected = Path.TrimEndingDirectorySeparator(_fileSystem.Path.GetFullPath(directory.FullName));
        var actual = Path.TrimEndingDirectorySeparator(_fileSystem.Path.GetFullPath(file.DirectoryName ?? string.Empty));
        return string.Equals(expected, actual, StringComparison.Ordinal) ? file : null;
    }

    private IDirectoryInfo GetTrainingDataDirectory(Guid trainingId) {
        var baseDir = _fileSystem.GetDirectory(trainingDataPath);
        var directory = baseDir.GetDirectory(trainingId.ToString());
        // This runs on every call, GetContents included, so even a read can find the training
        // directory absent here.
        if (!directory.Exists) directory.CreateIfNotExist();
        return directory;
    }
}
