/*
 * Reasons a validation fails; None, the zero value, means no error.
 */
namespace BeldeRen.LandaZo.Revit.Addin.Core.Enums
{
    public enum ValidationErrorType
    {
        None,
        NotRegistered,
        InvalidUser,
        ApiUnreachable
    }
}
