/*
 * Reads one training by its Guid, shaped for its response, and maps it to TrainingResponseDto; an
 * unknown id gives TrainingIdNotFoundError.
 */
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Extensions;
using WelreNo.CyleZo.API.Messaging;
using FluentResults;

namespace WelreNo.CyleZo.API.Queries;

/// <summary>
/// Requests one training, identified by its Guid.
/// </summary>
public sealed record GetTraining(Guid TrainingId) : IQuery<TrainingResponseDto>;

public sealed class GetTrainingHandler : IQueryHandler<GetTraining, TrainingResponseDto>
{
    private readonly IUuidRepository<Training> _trainingRepository;

    public GetTrainingHandler(IUuidRepository<Training> trainingRepository)
    {
        _trainingRepository = trainingRepository;
    }

    public async ValueTask<Result<TrainingResponseDto>> Handle(GetTraining request, CancellationToken cancellationToken)
    {
        // This is the same include step GetRecentTrainings uses, so both queries hand the mapping
        // the same shape of entity.
        var training = await _trainingRepository.GetByIdAsync(request.TrainingId,
            q => q.AddIncludeForTrainingResponseDto(), cancellationToken);

        // The mapped DTO converts implicitly into a successful Result.
        return training is null
            ? Result.Fail(new TrainingIdNotFoundError())
            : training.ToTrainingResponseDto();
    }
}
