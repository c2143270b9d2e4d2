/*
 * Edits a training that has started and not yet finished. The training is loaded with the related
 * data its response needs, its state is checked and an optional new template is looked up. Comment
 * and data are replaced only when the request supplies them, and the saved training is returned
 * mapped to its response shape.
 */
using WelreNo.CyleZo.API.Abstractions;
using WelreNo.CyleZo.API.DTO.v1.Response;
using WelreNo.CyleZo.API.Entities.Models;
using WelreNo.CyleZo.API.Errors;
using WelreNo.CyleZo.API.Extensions;
using WelreNo.CyleZo.API.Messaging;
using FluentResults;

namespace WelreNo.CyleZo.API.Commands;

/// <summary>
/// Represents a command to change a started, unfinished training; null fields stay as they are.
/// </summary>
public sealed record UpdateTraining
(
    Guid TrainingId,
    Guid? TrainingTemplateId,
    string? Comment,
    string? Data
) : ICommand<TrainingResponseDto>;

public sealed class UpdateTrainingValidator : AbstractValidator<UpdateTraining>
{
    public UpdateTrainingValidator()
    {
        // A null id passes, since null is not equal to Guid.Empty; only an explicit empty Guid is
        // rejected.
        RuleFor(x => x.TrainingTemplateId).NotEqual(Guid.Empty);
    }
}

public sealed class UpdateTrainingHandler : ICommandHandler<UpdateTraining, TrainingResponseDto>
{
    private readonly IUuidRepository<Training> _trainingRepository;
    private readonly IUuidRepository<TrainingTemplate> _trainingTemplateRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateTrainingHandler(IUuidRepository<Training> trainingRepository,
        IUuidRepository<TrainingTemplate> trainingTemplateRepository, IUnitOfWork unitOfWork)
    {
        _trainingRepository = trainingRepository;
        _trainingTemplateRepository = trainingTemplateRepository;
        _unitOfWork = unitOfWork;
    }

    public async ValueTask<Result<TrainingResponseDto>> Handle(UpdateTraining request, CancellationToken cancellationToken)
    {
        var training = await _trainingRepository.GetByIdAsync(request.TrainingId,
            q => q.AddIncludeForTrainingResponseDto(), cancellationToken);
        if (training is null)
        {
            return Result.Fail(new TrainingIdNotFoundError());
        }

        // Because of the check order, an unstarted training gives the not-started error even if it
        // also has a finish time.
        if (training.StartedAt is null)
        {
            return Result.Fail(new TrainingNotStartedError());
        }

        if (training.FinishedAt is not null)
        {
            return Result.Fail(new TrainingFinishedError());
        }

        if (request.TrainingTemplateId is { } templateId)
        {
            if (await _trainingTemplateRepository.GetByIdAsync(templateId, cancellationToken) is not { } template)
            {
                return Result.Fail(new TrainingTemplateIdNotFoundError());
            }

            training.TrainingTemplate = template;
        }

        // Null keeps the stored value, so these fields cannot be cleared to null here. An empty
        // string does replace them: Comment "" overwrites "left knee" with "".
        training.Comment = request.Comment ?? training.Comment;
        training.Data = request.Data ?? training.Data;

        await _unitOfWork.SaveChangesAsync(cancellationToken);
        return training.ToTrainingResponseDto();
    }
}
