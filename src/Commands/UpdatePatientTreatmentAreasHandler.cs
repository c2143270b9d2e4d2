/*
 * Replaces a patient's treatment areas through the treatment-area repository. It returns the
 * resulting areas together with whether the repository reported them as newly created.
 */
using WelreNo.CyleZo.API.Messaging;
using WelreNo.CyleZo.API.Mocks;
using FluentResults;

namespace WelreNo.CyleZo.API.Commands;

public sealed record UpdatePatientTreatmentAreasResponse(IEnumerable<string> TreatmentAreas, bool Created);

public sealed class UpdatePatientTreatmentAreasHandler : ICommandHandler<UpdatePatientTreatmentAreas,
    UpdatePatientTreatmentAreasResponse>
{
    private readonly IPatientTreatmentAreaRepository _repository;

    public UpdatePatientTreatmentAreasHandler(IPatientTreatmentAreaRepository repository)
    {
        _repository = repository;
    }

    public ValueTask<Result<UpdatePatientTreatmentAreasResponse>> Handle(UpdatePatientTreatmentAreas request,
        CancellationToken cancellationToken)
    {
        var result = _repository.Update(request.Id, request.TreatmentAreas);

        // The work is synchronous, so the Ok result is wrapped in a completed ValueTask; this
        // handler never returns a failure.
        return ValueTask.FromResult(Result.Ok(new UpdatePatientTreatmentAreasResponse(result.Value, result.Created)));
    }
}
