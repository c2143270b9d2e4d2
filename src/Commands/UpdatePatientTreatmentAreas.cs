/*
 * Declares a command pairing an id with a set of treatment area names.
 */
using WelreNo.CyleZo.API.Messaging;
using FluentResults;

namespace WelreNo.CyleZo.API.Commands;

public sealed record UpdatePatientTreatmentAreas(Guid Id, IEnumerable<string> TreatmentAreas) :
    ICommand<UpdatePatientTreatmentAreasResponse>;
