/*
 * Error types that handlers put into failed FluentResults results, each with a parameterless
 * constructor and one fixed message passed to the base Error. Callers tell the failures apart by
 * type, as ResultExtensions does for ValidationError. The message is the same for every instance,
 * so nothing about the request, such as the missing id, is carried.
 */
using FluentResults;

namespace WelreNo.CyleZo.API.Errors;

public sealed class UnauthorizedUserError() : Error("The user is not authorized.");

public sealed class UserIdNotFoundError() : Error("The user was not found.");

public sealed class FacilityIdNotFoundError() : Error("The facility was not found.");

public sealed class SpecialistIdNotFoundError() : Error("The specialist was not found.");

public sealed class PatientIdNotFoundError() : Error("The patient was not found.");

public sealed class TrainingIdNotFoundError() : Error("The training was not found.");

public sealed class TrainingTemplateIdNotFoundError() : Error("The training template was not found.");

public sealed class TrainingNotStartedError() : Error("The training has not started.");

public sealed class TrainingFinishedError() : Error("The training has finished.");

public sealed class TrainingDataEntryCountError() : Error("A training takes 1 to 20 data entries at once.");

public sealed class InvalidWelcomeCardCodeError() : Error("The welcome card code is not valid.");

public sealed class JsonDeserializationError() : Error("The stored data could not be read.");

public sealed class InvalidCredentialsError() : Error("The username or password is wrong.");
