/*
 * Event data pairing an error source with its validation result; the constructor sets both once,
 * and the private setters leave handlers only reading them.
 */
using System;
using Garvanex.Infrastructure.Annotations;
using Garvanex.Infrastructure.Validation;

namespace Garvanex.Infrastructure.Bindings
{
    public class ValidatingEventArgs : EventArgs
    {
        [UsedImplicitly]
        public IErrorSource ErrorSource { get; private set; }
        public ValidationResult ValidationResult { get; private set; }

        public ValidatingEventArgs(IErrorSource errorSource, ValidationResult validationResult)
        {
            ErrorSource = errorSource;
            ValidationResult = validationResult;
        }
    }
}
