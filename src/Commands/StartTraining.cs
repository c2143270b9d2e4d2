/*
 * Defines the command that starts an instance of a training, identified only by the training's
 * Guid, together with the dependencies its handler is built with. The handler keeps session
 * access, uuid-keyed repositories, a junction repository, a unit of work and a clock in readonly
 * fields. None of the constructor arguments is null-checked, so a missing dependency shows up only
 * when its field is first used.
 */
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Session;

namespace WelreNo.CyleZo.API.Commands;

/// <summary>
/// Represents a command to start an instance of a <see cref="Training"/>.
/// </summary>
public sealed record StartTraining
(
    Guid TrainingId
) : ICommand;

/// <summary>
/// Represents the <see cref="StartTraining"/> handler
/// </summary>
public sealed partial class StartTrainingHandler : ICommandHandler<StartTraining>
{
    private readonly ISessionStore _sessionStore;
    private readonly IUuidRepository<Training> _trainingsRepository;
    private readonly IUuidRepository<Specialist> _specialistsRepository;
    private readonly IUuidRepository<Patient> _patientsRepository;
    /// <summary>
    /// User-facility links use a junction repository instead of the uuid-keyed kind, matching their
    /// role as a many-to-many link entity.
    /// </summary>
    private readonly IManyToManyJunctionRepository<UserFacility> _userFacilitiesRepository;
    private readonly IUuidRepository<Facility> _facilitiesRepository;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// Time is read through an injected provider instead of the system clock, so it can be
    /// substituted where the handler is built.
    /// </summary>
    private readonly IDateTimeProvider _dateTimeProvider;

    public StartTrainingHandler
    (
        ISessionStore sessionStore,
        IUuidRepository<Training> trainingsRepository,
        IUuidRepository<Specialist> specialistsRepository,
        IUuidRepository<Patient> patientsRepository,
        IManyToManyJunctionRepository<UserFacility> userFacilitiesRepository,
        IUuidRepository<Facility> facilitiesRepository,
        IUnitOfWork unitOfWork,
        IDateTimeProvider dateTimeProvider
    )
    {
        _sessionStore = sessionStore;
        _trainingsRepository = trainingsRepository;
        _specialistsRepository = specialistsRepository;
        _patientsRepository = patientsRepository;
        _userFacilitiesRepository = userFacilitiesRepository;
        _facilitiesRepository = facilitiesRepository;
        _unitOfWork = unitOfWork;
        _dateTimeProvider = dateTimeProvider;
    }
}
