namespace Garvanex.Infrastructure.Validation;

public interface IValidator
{
    ValidationResult Validate(object @object);

    ValidationResult Validate(object @object, string propertyName);
}
