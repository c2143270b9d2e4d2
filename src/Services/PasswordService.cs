/*
 * Hashes and checks passwords with PBKDF2-SHA256. The salt comes from ICryptographicService, which
 * fills byte arrays from IRandomSystem. A hash is stored as one string of iteration count, salt
 * and hash, joined by dots.
 */
using System.Security.Cryptography;
using Testably.Abstractions;

namespace WelreNo.CyleZo.API.Services;

public interface ICryptographicService
{
    byte[] GetRandomBytes(int count);
}

public sealed class CryptographicService(IRandomSystem randomSystem) : ICryptographicService
{
    public byte[] GetRandomBytes(int count)
    {
        var bytes = new byte[count];
        randomSystem.GetBytes(bytes);
        return bytes;
    }
}

public interface IPasswordService
{
    string GetPasswordHash(char[] password);

    bool VerifyPassword(char[] password, string passwordHash);
}

/// <summary>PBKDF2 with a random salt; the password is never turned into a string.</summary>
public sealed class PasswordHasherCloneService(ICryptographicService cryptographicService) : IPasswordService
{
    private const int Iterations = 100_000;
    private const int HashSize = 32;

    public string GetPasswordHash(char[] password)
    {
        // Each call draws a fresh 16-byte salt, so hashing the same password twice gives different
        // strings; VerifyPassword reads the salt back out of the string.
        var salt = cryptographicService.GetRandomBytes(16);
        var hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, HashSize);
        // For example, 100000 iterations, a 16-byte salt and a 32-byte hash give "100000."
        // followed by 24 and then 44 Base64 characters, separated by a dot. Base64 never contains
        // a dot, so the split in VerifyPassword finds exactly three parts.
        return $"{Iterations}.{Convert.ToBase64String(salt)}.{Convert.ToBase64String(hash)}";
    }

    public bool VerifyPassword(char[] password, string passwordHash)
    {
        var parts = passwordHash.Split('.');
        // The iteration count and the hash length come from the stored string, so hashes made with
        // other settings still verify. A wrong number of parts or a non-numeric count returns
        // false, but invalid Base64 makes FromBase64String throw.
        if (parts.Length != 3 || !int.TryParse(parts[0], out var iterations))
        {
            return false;
        }

        var expected = Convert.FromBase64String(parts[2]);
        var actual = Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(parts[1]), iterations,
            HashAlgorithmName.SHA256, expected.Length);
        // FixedTimeEquals takes the same time however early the bytes first differ.
        return CryptographicOperations.FixedTimeEquals(actual, expected);
    }
}
