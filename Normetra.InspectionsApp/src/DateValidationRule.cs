namespace Normetra.InspectionsApp
{
    using System;
    using System.Globalization;
    using System.Windows.Controls;

    public class DateValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            DateTime? date;

            try
            {
                // An `as` cast never throws, so any non-DateTime value becomes null and is
                // rejected below.
                date = value as DateTime?;
            }
            catch (Exception)
            {
                return new ValidationResult(false, $"Please enter a valid date.");
            }

            if (date == null)
            {
                return new ValidationResult(false, $"Please enter a valid date.");
            }

            // Today is midnight, so a time later today also counts as being in the future.
            if (date.Value > DateTime.Today)
            {
                return new ValidationResult(false, $"Please enter a date not in the future.");
            }

            return ValidationResult.ValidResult;
        }
    }
}
