/*
 * Property-level DataAnnotations check that rejects a missing value, with the error message built
 * from the supplied field name.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace garvoTor.Discovery.Validation
{
    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredValidationAttribute : ValidationAttribute
    {
        public RequiredValidationAttribute(string fieldName)
        {
            ErrorMessage = fieldName + " is required";   
        }

        protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
        {
            // The text form is tested rather than the object alone, so a whitespace-only string
            // such as "  " fails as well as null.
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
            {
                return new ValidationResult(ErrorMessage);
            }
            return ValidationResult.Success;
        }
    }
}
