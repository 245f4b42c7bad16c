using FluentValidation;

namespace SailPlayPlugin.App.Validators
{
    /// <summary>
    /// Номер карты гостя: цифры, не больше 10 (как на клавиатуре ввода карты)
    /// </summary>
    public class CardNumberValidator : AbstractValidator<string>
    {
        public CardNumberValidator()
        {
            // One to ten digits and nothing else; "12345678901" (11 digits) fails.
            RuleFor(cardNumber => cardNumber)
                .NotEmpty()
                .Matches(@"^\d{1,10}$")
                .OverridePropertyName("CardNumber");
        }
    }
}
