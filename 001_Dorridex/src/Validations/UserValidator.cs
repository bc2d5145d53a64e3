using Dorridex.Models;
using Dorridex.Resources;
using FluentValidation;

namespace Dorridex.Validations
{
    /// <summary>
    /// Checks the profile step (first name, age, gender); with a password it also checks the
    /// sign-up step (e-mail and password).
    /// </summary>
    public class UserValidator : AbstractValidator<IUser>
    {
        public UserValidator()
        {
            RuleFor(u => u.FirstName).NotEmpty().WithMessage(Strings.ValidationFirstName);
            RuleFor(u => u.Age).GreaterThan(0).WithMessage(Strings.ValidationAge);
            RuleFor(u => u.Gender).NotEqual(GenderType.Undefined).WithMessage(Strings.ValidationGender);
        }

        public UserValidator(string password) : this()
        {
            RuleFor(u => u.Email).NotEmpty().WithMessage(Strings.ValidationEmail).EmailAddress().WithMessage(Strings.ValidationEmail);
            RuleFor(u => password).NotEmpty().OverridePropertyName("Password").WithMessage(Strings.ValidationPassword);
        }
    }
}
