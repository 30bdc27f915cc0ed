/*
 * Property-level DataAnnotations check that accepts a value only when its text parses as a 32-bit
 * int, with the error message built from the supplied field name.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace garvoTor.Discovery.Validation
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NumericValidationAttribute : ValidationAttribute
    {
        public NumericValidationAttribute(string fieldName)
        {
            ErrorMessage = fieldName + " must be a numeric value.";
        }

        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            // Null or empty text passes unchecked, but whitespace-only text reaches the parse and
            // fails.
            if (!string.IsNullOrEmpty(value?.ToString()))
            {
                // "-7" passes, while "12.5" fails as non-integer and "2147483648" fails by
                // overflowing int.
                if (!int.TryParse(value.ToString(), out _))
                {
                    return new ValidationResult(ErrorMessage);
                }
            }
            return ValidationResult.Success;
        }
    }
}
