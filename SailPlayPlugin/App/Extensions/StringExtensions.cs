using SailPlayPlugin.App.Helpers;

namespace SailPlayPlugin.App.Extensions
{
    /// <summary>
    /// Lets resource keys be localized inline, e.g. "string_loyalty_program".GetCultureString().
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Локализованная строка по ключу
        /// </summary>
        public static string GetCultureString(this string key) => CultureHelper.GetCultureString(key);
    }
}
