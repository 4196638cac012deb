/*
 * Validation source exposing its latest result, events around validation, and its data object
 * sources with a change event.
 */
namespace Garvanex.Infrastructure.Bindings;

using System;
using System.Collections.Generic;

public interface IErrorSource
{
    /// <summary>
    /// Fully qualified to name the Validation namespace type, which is not imported here.
    /// </summary>
    Garvanex.Infrastructure.Validation.ValidationResult LastValidationResult { get; }

    event EventHandler<ValidatingEventArgs> ValidationError;

    event EventHandler Validated;

    event EventHandler<ValidatingEventArgs> Validating;

    IEnumerable<DataObjectSource> GetDataObjectSources();

    event EventHandler DataObjectSourcesChanged;
}
