/*
 * Rejects values that are not a DateTime or that lie after today, for use in WPF binding
 * validation.
 */
namespace Normetra.InspectionsApp
{
    using System;
    using System.Globalization;
    using System.Windows.Controls;

    public class DateValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Any non-DateTime value becomes null and is rejected below.
            var date = value as DateTime?;

            if (date == null)
            {
                return new ValidationResult(false, "Please enter a valid date.");
            }

            // Today is midnight, so a value later today that carries a time, such as today at
            // 10:00, also counts as future.
            if (date.Value > DateTime.Today)
            {
                return new ValidationResult(false, "Please enter a date not in the future.");
            }

            return ValidationResult.ValidResult;
        }
    }
}
