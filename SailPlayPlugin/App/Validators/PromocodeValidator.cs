using FluentValidation;

namespace SailPlayPlugin.App.Validators
{
    /// <summary>
    /// Промокод: до 12 символов без пробелов, не телефон, не номер карты и не телефон гостя
    /// </summary>
    public class PromocodeValidator : AbstractValidator<string>
    {
        public PromocodeValidator(string userPhone)
        {
            // Anything that would also pass as a phone or card number is rejected, so "1234" is
            // not a promocode. It must also differ from the guest's own phone.
            RuleFor(promocode => promocode)
                .NotEmpty()
                .MaximumLength(12)
                .Matches(@"^\S+$")
                .NotEqual(userPhone)
                .Must(promocode => !new PhoneValidator().Validate(promocode).IsValid)
                .Must(promocode => !new CardNumberValidator().Validate(promocode).IsValid)
                .OverridePropertyName("Promocode");
        }
    }
}
