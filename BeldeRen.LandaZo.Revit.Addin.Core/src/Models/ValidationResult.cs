/*
 * Result of a user validation, built through four factory methods. Success is the only one that
 * sets IsValid and IsRegistered to true; the others set both to false and give the reason in
 * ErrorType.
 */
using BeldeRen.LandaZo.Revit.Addin.Core.Enums;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
#pragma warning disable CS8618 // Non-nullable property must contain a value
    public class ValidationResult
    {
        public bool IsValid { get; set; }
        public bool IsRegistered { get; set; }
        public string Message { get; set; }
        public ValidationErrorType ErrorType { get; set; }

        public static ValidationResult Success()
        {
            // ErrorType keeps its zero value, ValidationErrorType.None, and Message stays null.
            return new ValidationResult
            {
                IsValid = true,
                IsRegistered = true
            };
        }

        public static ValidationResult NotRegistered()
        {
            return new ValidationResult
            {
                IsValid = false,
                IsRegistered = false,
                ErrorType = ValidationErrorType.NotRegistered
            };
        }

        /// <summary>
        /// ApiError is the only factory that sets Message, and it maps the failure to
        /// ApiUnreachable.
        /// </summary>
        public static ValidationResult ApiError(string message)
        {
            return new ValidationResult
            {
                IsValid = false,
                IsRegistered = false,
                Message = message,
                ErrorType = ValidationErrorType.ApiUnreachable
            };
        }

        /// <summary>
        /// An invalid user is also reported as not registered, just as NotRegistered is, so callers
        /// must tell the two apart by ErrorType.
        /// </summary>
        public static ValidationResult InvalidUser()
        {
            return new ValidationResult
            {
                IsValid = false,
                IsRegistered = false,
                ErrorType = ValidationErrorType.InvalidUser
            };
        }
    }
#pragma warning restore CS8618
}
