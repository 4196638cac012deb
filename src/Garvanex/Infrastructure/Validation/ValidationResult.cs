/*
 * Outcome of a validation, as IValidator returns it and IErrorSource keeps its latest.
 */
namespace Garvanex.Infrastructure.Validation;

public class ValidationResult
{
}
