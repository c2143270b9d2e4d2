/*
 * Keeps one value per id in process memory for the patient measurement and treatment area
 * repositories. Nothing is persisted, so values last only while the instance lives. The id cache
 * types carry no members.
 */
using System.Collections.Concurrent;
using WelreNo.CyleZo.API.DTO.v0;

namespace WelreNo.CyleZo.API.Mocks;

/// <summary>The stored value, and whether this update was the first for its id.</summary>
public sealed record MockUpdateResult<T>(T Value, bool Created);

/// <summary>Keeps one value per id in memory.</summary>
public abstract class InMemoryMockRepository<T>
{
    private readonly ConcurrentDictionary<Guid, T> _values = new();

    /// <summary>
    /// TryAdd decides Created: it is true only for the first value stored under the id, and later
    /// calls overwrite the value and report false. The value passed in is echoed back, not read
    /// from the dictionary.
    /// </summary>
    public MockUpdateResult<T> Update(Guid id, T value)
    {
        var created = _values.TryAdd(id, value);
        if (!created)
        {
            _values[id] = value;
        }

        return new MockUpdateResult<T>(value, created);
    }
}

public interface IPatientPhysicalMeasurementsRepository
{
    MockUpdateResult<PatientPhysicalMeasurementsDTO> Update(Guid patientCardId, PatientPhysicalMeasurementsDTO measurements);
}

public sealed class PatientPhysicalMeasurementsRepositoryMock :
    InMemoryMockRepository<PatientPhysicalMeasurementsDTO>, IPatientPhysicalMeasurementsRepository;

public interface IPatientTreatmentAreaRepository
{
    MockUpdateResult<IEnumerable<string>> Update(Guid patientId, IEnumerable<string> treatmentAreas);
}

public sealed class PatientTreatmentAreaRepositoryMock :
    InMemoryMockRepository<IEnumerable<string>>, IPatientTreatmentAreaRepository;

public interface IPatientCardIdCache;

public interface IUserProfileIdCache;

public sealed class IdCache : IPatientCardIdCache, IUserProfileIdCache;
