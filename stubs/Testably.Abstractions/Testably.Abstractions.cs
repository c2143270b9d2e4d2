// Stand-in for the Testably.Abstractions package, which no registry here serves: only the members
// that the API uses. The file system hands on to TestableIO's FileSystem.
using System.IO.Abstractions;

namespace Testably.Abstractions;

/// <summary>The real file system.</summary>
public sealed class RealFileSystem : FileSystem, IFileSystem
{
}

/// <summary>Source of randomness.</summary>
public interface IRandomSystem
{
    /// <summary>Fills the buffer with cryptographically strong random bytes.</summary>
    void GetBytes(byte[] buffer);
}

/// <summary>Randomness from the operating system.</summary>
public sealed class RealRandomSystem : IRandomSystem
{
    public void GetBytes(byte[] buffer) => System.Security.Cryptography.RandomNumberGenerator.Fill(buffer);
}
