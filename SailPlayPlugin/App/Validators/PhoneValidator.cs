using FluentValidation;

namespace SailPlayPlugin.App.Validators
{
    /// <summary>
    /// Телефон гостя: 7XXXXXXXXXX (допускается + в начале)
    /// </summary>
    public class PhoneValidator : AbstractValidator<string>
    {
        public PhoneValidator()
        {
            // Exactly 11 digits starting with 7, with an optional leading "+"; a leading 8 fails.
            RuleFor(phone => phone)
                .NotEmpty()
                .Matches(@"^\+?7\d{10}$")
                .OverridePropertyName("Phone");
        }
    }
}
