/*
 * Gives the user a specialist link plus one mock patient at each facility where it holds an owner
 * link, unless it already holds a specialist link there. The mock patient is assigned to that
 * specialist. The user's links are read once into a list, and the new specialists, users and
 * patients are queued on the repositories. A single save at the end writes them all. For example,
 * an owner of facilities A and B who is already a specialist at A gets a new specialist and
 * patient at B only.
 */
using FluentResults;
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Messaging;

namespace WelreNo.CyleZo.API.Commands;

/// <summary>
/// Makes the user a specialist, with one mock patient, at each facility it owns where it is not
/// one yet.
/// </summary>
public sealed class AddFacilitySpecialistPatientInformationMockDataHandler : ICommandHandler<AddFacilitySpecialistPatientInformationMockData>
{
    private readonly IManyToManyJunctionRepository<UserFacility> _userFacilityRepository;
    private readonly IRepository<Specialist> _specialistRepository;
    private readonly IRepository<Patient> _patientRepository;
    private readonly IRepository<User> _userRepository;
    private readonly IUnitOfWork _unitOfWork;

    public AddFacilitySpecialistPatientInformationMockDataHandler(
        IManyToManyJunctionRepository<UserFacility> userFacilityRepository, IRepository<Specialist> specialistRepository,
        IRepository<Patient> patientRepository, IRepository<User> userRepository, IUnitOfWork unitOfWork)
    {
        _userFacilityRepository = userFacilityRepository;
        _specialistRepository = specialistRepository;
        _patientRepository = patientRepository;
        _userRepository = userRepository;
        _unitOfWork = unitOfWork;
    }

    public async ValueTask<Result> Handle(AddFacilitySpecialistPatientInformationMockData request, CancellationToken cancellationToken)
    {
        var links = await _userFacilityRepository.ToListAsync(q => q.Where(uf => uf.UserId == request.UserProfileId),
            cancellationToken);

        // The specialist check runs against the list loaded above, so it only sees links that were
        // stored before this call.
        foreach (var owned in links.Where(uf => uf.Role == Role.Owner))
        {
            if (links.Any(uf => uf.Role == Role.Specialist && uf.FacilityId == owned.FacilityId))
            {
                continue;
            }

            var specialist = new Specialist
            {
                UserFacility = new UserFacility { User = owned.User, Facility = owned.Facility, Role = Role.Specialist },
            };
            _specialistRepository.Add(specialist);

            // The "N" format writes the Guid as 32 hex digits without hyphens, so each mock
            // patient gets a distinct username.
            var patientUser = new User { Name = "Mock patient", Username = $"mock-patient-{Guid.NewGuid():N}" };
            _userRepository.Add(patientUser);
            _patientRepository.Add(new Patient
            {
                UserFacility = new UserFacility { User = patientUser, Facility = owned.Facility, Role = Role.Patient },
                Specialist = specialist,
            });
        }

        // This save runs even when no facility needed data, and the result is Ok in that case too.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Result.Ok();
    }
}
