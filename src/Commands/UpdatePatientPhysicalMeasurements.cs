/*
 * Replaces a patient card's physical measurements through the repository and returns the stored
 * measurements with a flag saying whether they were created. The handler completes synchronously
 * and has no failure path of its own.
 */
using WelreNo.CyleZo.API.DTO.v0;
using WelreNo.CyleZo.API.Extensions;
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Mocks;
using FluentResults;

namespace WelreNo.CyleZo.API.Commands;

public sealed record UpdatePatientPhysicalMeasurements(Guid PatientCardId,
    PatientPhysicalMeasurementsDTO Measurements) : ICommand<UpdatePatientPhysicalMeasurementsResponse>;

public sealed record UpdatePatientPhysicalMeasurementsResponse(PatientPhysicalMeasurementsDTO Measurements,
    bool Created);

public sealed class UpdatePatientPhysicalMeasurementsHandler : ICommandHandler<UpdatePatientPhysicalMeasurements,
    UpdatePatientPhysicalMeasurementsResponse>
{
    private readonly IPatientPhysicalMeasurementsRepository _repository;

    public UpdatePatientPhysicalMeasurementsHandler(IPatientPhysicalMeasurementsRepository repository)
    {
        // The repository is checked at construction time, so a missing dependency fails here
        // rather than during Handle.
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
    }

    public ValueTask<Result<UpdatePatientPhysicalMeasurementsResponse>> Handle(
        UpdatePatientPhysicalMeasurements request, CancellationToken cancellationToken)
    {
        // The cancellation token is not passed on, and the call is synchronous.
        var result = _repository.Update(request.PatientCardId, request.Measurements);

        return ValueTask.FromResult(Result.Ok(
            new UpdatePatientPhysicalMeasurementsResponse(result.Value, result.Created)));
    }
}
