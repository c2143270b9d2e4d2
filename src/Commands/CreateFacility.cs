/*
 * Creates a facility during registration, after checking the welcome card code against the device
 * serial number. The most recently created user that has no patient link becomes the owner, and
 * the facility is saved with its owner link. The owner is then signed in, and the mock-data
 * command is sent through the mediator with the owner's Uuid. The response carries the new
 * facility's Uuid.
 */
using FluentResults;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1.Request;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Services.Device;
using WelreNo.CyleZo.API.Session;

namespace WelreNo.CyleZo.API.Commands;

/// <summary>
/// Represents a command to create a facility owned by the last registered user.
/// </summary>
public sealed record CreateFacility(CreateFacilityRequestDto Body) : ICommand<CreateFacilityResponse>;

public sealed record CreateFacilityResponse(Guid FacilityId);

/// <summary>
/// Only checks that both fields are present; whether the code matches is decided in the handler.
/// </summary>
public sealed class CreateFacilityValidator : AbstractValidator<CreateFacility>
{
    public CreateFacilityValidator()
    {
        RuleFor(x => x.Body.Name).NotEmpty();
        RuleFor(x => x.Body.WelcomeCardCode).NotEmpty();
    }
}

/// <summary>
/// Represents the <see cref="CreateFacility"/> handler: the welcome card code must be the device's
/// serial number; the owner is signed in and gets its mock specialist data.
/// </summary>
public sealed class CreateFacilityHandler : ICommandHandler<CreateFacility, CreateFacilityResponse>
{
    private readonly IRepository<User> _userRepository;
    private readonly IUuidRepository<Facility> _facilityRepository;
    private readonly IManyToManyJunctionRepository<UserFacility> _userFacilityRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IDeviceSerialNumberService _deviceSerialNumberService;
    private readonly ISessionManager _sessionManager;
    private readonly global::Mediator.IMediator _mediator;

    public CreateFacilityHandler(IRepository<User> userRepository, IUuidRepository<Facility> facilityRepository,
        IManyToManyJunctionRepository<UserFacility> userFacilityRepository, IUnitOfWork unitOfWork,
        IDeviceSerialNumberService deviceSerialNumberService, ISessionManager sessionManager,
        global::Mediator.IMediator mediator)
    {
        _userRepository = userRepository;
        _facilityRepository = facilityRepository;
        _userFacilityRepository = userFacilityRepository;
        _unitOfWork = unitOfWork;
        _deviceSerialNumberService = deviceSerialNumberService;
        _sessionManager = sessionManager;
        _mediator = mediator;
    }

    public async ValueTask<Result<CreateFacilityResponse>> Handle(CreateFacility request, CancellationToken cancellationToken)
    {
        var serialNumber = await _deviceSerialNumberService.GetSerialNumberAsync(cancellationToken);
        // This is plain string equality, so the code must match the serial number exactly,
        // including case.
        if (request.Body.WelcomeCardCode != serialNumber)
        {
            return Result.Fail(new InvalidWelcomeCardCodeError());
        }

        // Users that this API makes as patients are not registered accounts.
        var owner = await _userRepository.FirstOrDefaultAsync(q => q
            .Where(u => !u.UserFacilities.Any(uf => uf.Role == Role.Patient)).OrderByDescending(u => u.Id), cancellationToken);
        // The highest Id is taken as the latest registration; if every user has a patient link,
        // there is no owner to attach.
        if (owner is null)
        {
            return Result.Fail(new UserIdNotFoundError());
        }

        var facility = new Facility { Name = request.Body.Name };
        _facilityRepository.Add(facility);
        _userFacilityRepository.Add(new UserFacility { User = owner, Facility = facility, Role = Role.Owner });
        // Saved before the mock data runs, because that handler finds owned facilities by querying
        // the user's stored links.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        await _sessionManager.CreateSessionAsync(owner.Uuid, cancellationToken);
        var mockData = await _mediator.Send(new AddFacilitySpecialistPatientInformationMockData(owner.Uuid), cancellationToken);
        // A failure here is returned as is, while the facility and owner link stay saved and the
        // session stays created.
        if (mockData.IsFailed)
        {
            return mockData;
        }

        return new CreateFacilityResponse(facility.Uuid);
    }
}
