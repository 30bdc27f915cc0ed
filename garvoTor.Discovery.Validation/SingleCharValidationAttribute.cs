/*
 * Property-level DataAnnotations check that accepts a value whose text form is exactly one
 * character, with the error message built from the supplied field name.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace garvoTor.Discovery.Validation
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SingleCharValidationAttribute : ValidationAttribute
    {
        public SingleCharValidationAttribute(string fieldName)
        {
            ErrorMessage = fieldName + " must be a single character.";
        }

        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            // Null or empty text passes; a lone space counts as one character and passes too.
            if (!string.IsNullOrEmpty(value?.ToString()))
            {
                // Length counts UTF-16 code units, so "ab" fails and a character stored as a
                // surrogate pair also fails.
                if (value.ToString()?.Length != 1)
                {
                    return new ValidationResult(ErrorMessage);
                }
            }
            return ValidationResult.Success;
        }
    }
}
