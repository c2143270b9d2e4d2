/*
 * Validation rules for facility commands: an updated facility needs a non-empty name, and an owner
 * password must be non-empty.
 */
namespace WelreNo.CyleZo.API.Commands;

public sealed class UpdateFacilityValidator : AbstractValidator<UpdateFacility>
{
    public UpdateFacilityValidator()
    {
        RuleFor(x => x.Body.Name).NotEmpty();
    }
}

public sealed class SetFacilityOwnerPasswordValidator : AbstractValidator<SetFacilityOwnerPassword>
{
    public SetFacilityOwnerPasswordValidator()
    {
        RuleFor(x => x.Password).NotEmpty();
    }
}
