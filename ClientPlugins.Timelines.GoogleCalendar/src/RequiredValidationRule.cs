/*
 * WPF rule that fails with a fixed message when the value's text is empty; any non-empty text
 * passes.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class RequiredValidationRule : ValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        var result = new ValidationResult(true, null);
        // Null becomes an empty string, so the ToString call below cannot throw.
        var str = value ?? string.Empty;

        if (str.ToString().Length <= 0)
        {
            result = new ValidationResult(false, "This field is mandatory.");
            return result;
        }

        return result;
    }
}
