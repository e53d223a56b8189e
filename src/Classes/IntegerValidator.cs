/*
 * Checks whether an edit box's value parses as a 32-bit integer and reports a validation result. A
 * null value is treated as the empty string, so it fails.
 */
using System.Globalization;
using System.Windows.Controls;

namespace MovieStudio.Classes
{
    /// <summary>
    /// Validator class for edit boxes for integer numbers
    /// </summary>
    public class IntegerValidator:ValidationRule
    {
       
        /// <summary>
        /// The cultureInfo argument is not used, because int.TryParse parses with the current
        /// culture. Text such as "3.5", or a number outside the int range such as "3000000000",
        /// fails.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string valueAsString = "";
            if (value != null)
            {
                valueAsString = value.ToString();
            }
            
            int tmp;
            if (int.TryParse(valueAsString, out tmp))
            {
                return new ValidationResult(true, "");
            }
            else
            {
                return new ValidationResult(false, "Validation failed");
            }
        }
    }   
}
