/*
 * Small helpers over System.IO.Abstractions that build directory and file handles and create them
 * on demand.
 */
using System.IO.Abstractions;

namespace WelreNo.CyleZo.API.Extensions;

public static class FileSystemExtensions
{
    public static IDirectoryInfo GetDirectory(this IFileSystem fileSystem, string path) => fileSystem.DirectoryInfo.New(path);

    /// <summary>
    /// Uses the directory's own FileSystem rather than one passed in, so a child path stays on the
    /// same real or mock file system. Neither GetDirectory nor GetFile creates anything on disk.
    /// </summary>
    public static IDirectoryInfo GetDirectory(this IDirectoryInfo directory, string name) =>
        directory.FileSystem.DirectoryInfo.New(directory.FileSystem.Path.Combine(directory.FullName, name));

    public static IFileInfo GetFile(this IDirectoryInfo directory, string name) =>
        directory.FileSystem.FileInfo.New(directory.FileSystem.Path.Combine(directory.FullName, name));

    public static void CreateIfNotExist(this IDirectoryInfo directory)
    {
        if (!directory.Exists) directory.Create();
    }

    /// <summary>Creates the file if it is missing; empties an existing one only when <paramref name="truncate"/>.</summary>
    public static void Touch(this IFileInfo file, bool truncate) =>
        file.Open(truncate ? FileMode.Create : FileMode.OpenOrCreate).Dispose();
}
