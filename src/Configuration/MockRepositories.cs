/*
 * Registers in-memory mocks and an id cache as singletons, so their data is shared across requests
 * for the life of the process.
 */
using WelreNo.CyleZo.API.Mocks;

namespace WelreNo.CyleZo.API.Configuration;

public static class MockRepositories
{
    public static IServiceCollection AddMockRepositories(this IServiceCollection services)
    {
        services.AddSingleton<IPatientPhysicalMeasurementsRepository, PatientPhysicalMeasurementsRepositoryMock>();
        services.AddSingleton<IPatientTreatmentAreaRepository, PatientTreatmentAreaRepositoryMock>();
        // These two registrations are separate singletons, so each interface gets its own IdCache
        // instance.
        services.AddSingleton<IPatientCardIdCache, IdCache>();
        services.AddSingleton<IUserProfileIdCache, IdCache>();

        return services;
    }
}
