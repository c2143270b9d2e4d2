/*
 * Returns, page by page, the trainings of the patients linked to one user profile. The handler
 * first confirms that the user exists. It then loads all matching trainings, shaped for the
 * response mapping and ordered by descending Id, maps them, and pages the mapped list.
 */
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1;
using WelreNo.CyleZo.API.DTO.v1.Common;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Extensions;
using WelreNo.CyleZo.API.Messaging;
using FluentResults;

namespace WelreNo.CyleZo.API.Queries;

/// <summary>
/// Lists the trainings of the patients that a user profile is, newest first, one page at a time.
/// </summary>
public sealed record GetRecentTrainings(Guid UserProfileId, PageableDto Pageable)
    : IQuery<PagedPayloadDto<TrainingResponseDto>>;

public sealed class GetRecentTrainingsHandler : IQueryHandler<GetRecentTrainings, PagedPayloadDto<TrainingResponseDto>>
{
    private readonly IUuidRepository<User> _userRepository;
    private readonly IUuidRepository<Training> _trainingRepository;

    public GetRecentTrainingsHandler(IUuidRepository<User> userRepository, IUuidRepository<Training> trainingRepository)
    {
        _userRepository = userRepository;
        _trainingRepository = trainingRepository;
    }

    public async ValueTask<Result<PagedPayloadDto<TrainingResponseDto>>> Handle(GetRecentTrainings request,
        CancellationToken cancellationToken)
    {
        // An unknown profile gives UserIdNotFoundError rather than an empty page, so callers can
        // tell the two cases apart.
        if (await _userRepository.GetByIdAsync(request.UserProfileId, cancellationToken) is null)
        {
            return Result.Fail(new UserIdNotFoundError());
        }

        // A training matches through its patient's UserFacility link, so every patient whose link
        // names this user adds its trainings to one list. A higher Id comes first, which is what
        // the summary calls newest.
        var trainings = await _trainingRepository.ToListAsync(q => q.AddIncludeForTrainingResponseDto()
            .Where(t => t.Patient.UserFacility.UserId == request.UserProfileId)
            .OrderByDescending(t => t.Id), cancellationToken);

        return trainings.Select(t => t.ToTrainingResponseDto()).ToPagedPayload(request.Pageable);
    }
}
