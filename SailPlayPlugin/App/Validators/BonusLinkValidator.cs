using FluentValidation;

namespace SailPlayPlugin.App.Validators
{
    /// <summary>
    /// Ссылка на бонус МТС Премиум: ссылка с идентификатором (GUID)
    /// </summary>
    public class BonusLinkValidator : AbstractValidator<string>
    {
        public BonusLinkValidator()
        {
            // Anchored only at the start: anything may come between the scheme and the GUID, and
            // any text may follow it, e.g. a query string.
            RuleFor(link => link)
                .NotEmpty()
                .Matches(@"^https?://\S*[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}")
                .OverridePropertyName("BonusLink");
        }
    }
}
