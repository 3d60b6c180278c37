/*
 * Marks a bound field invalid when its value is null, not a string, empty or only whitespace,
 * returning a required-field message.
 */
namespace Normetra.InspectionsApp
{
    using System.Globalization;
    using System.Windows.Controls;

    public class NotEmptyValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var str = value as string;
            if (string.IsNullOrWhiteSpace(str))
            {
                return new ValidationResult(false, "This field is required.");
            }

            return ValidationResult.ValidResult;
        }
    }
}
