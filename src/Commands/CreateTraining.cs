/*
 * Schedules a training by linking an existing patient and an existing training template in a new
 * training row. The row is saved and returned mapped to its response shape. ScheduledDate and
 * Comment are stored as given and may be null.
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
/// Represents a command to schedule a training of a template for a patient.
/// </summary>
public sealed record CreateTraining
(
    Guid PatientId,
    Guid TrainingTemplateId,
    DateTime? ScheduledDate,
    string? Comment
) : ICommand<TrainingResponseDto>;

/// <summary>
/// NotEmpty on a Guid rejects Guid.Empty, so both ids must be set.
/// </summary>
public sealed class CreateTrainingValidator : AbstractValidator<CreateTraining>
{
    public CreateTrainingValidator()
    {
        RuleFor(x => x.PatientId).NotEmpty();
        RuleFor(x => x.TrainingTemplateId).NotEmpty();
    }
}

public sealed class CreateTrainingHandler : ICommandHandler<CreateTraining, TrainingResponseDto>
{
    private readonly IUuidRepository<Training> _trainingRepository;
    private readonly IUuidRepository<Patient> _patientRepository;
    private readonly IUuidRepository<TrainingTemplate> _trainingTemplateRepository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateTrainingHandler(IUuidRepository<Training> trainingRepository, IUuidRepository<Patient> patientRepository,
        IUuidRepository<TrainingTemplate> trainingTemplateRepository, IUnitOfWork unitOfWork)
    {
        _trainingRepository = trainingRepository;
        _patientRepository = patientRepository;
        _trainingTemplateRepository = trainingTemplateRepository;
        _unitOfWork = unitOfWork;
    }

    public async ValueTask<Result<TrainingResponseDto>> Handle(CreateTraining request, CancellationToken cancellationToken)
    {
        // The patient is checked first, so when both ids are unknown the patient error is the one
        // returned.
        if (await _patientRepository.GetByIdAsync(request.PatientId, cancellationToken) is not { } patient)
        {
            return Result.Fail(new PatientIdNotFoundError());
        }

        if (await _trainingTemplateRepository.GetByIdAsync(request.TrainingTemplateId, cancellationToken) is not { } template)
        {
            return Result.Fail(new TrainingTemplateIdNotFoundError());
        }

        // The training is created without start or finish times; StartTraining and FinishTraining
        // set StartedAt and FinishedAt later.
        var training = new Training
        {
            Patient = patient,
            TrainingTemplate = template,
            ScheduledDate = request.ScheduledDate,
            Comment = request.Comment,
        };
        _trainingRepository.Add(training);

        await _unitOfWork.SaveChangesAsync(cancellationToken);
        // Mapped after the save, from the entity just written.
        return training.ToTrainingResponseDto();
    }
}
