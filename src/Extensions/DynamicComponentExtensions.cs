/*
 * Builds a RenderFragment that renders a new component of the same runtime type as the given
 * IDynamicComponent, passing the dictionary entries as its parameters. Before building it,
 * reflection over the type's public properties checks the dictionary in three passes: required
 * names are present, every name is a [Parameter] property, and each non-null value's type equals
 * the property type. The first failing pass throws DynamicComponentParameterException listing the
 * offending names. Only the instance's type is used, so its current property values are not
 * carried into the rendered component.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using TELTATRO.Common.DynamicComponent;
using Microsoft.AspNetCore.Components;

namespace TELTATRO.WebInfrastructure.Extensions;

/// <summary>
/// Reflection-based runtime rendering of an arbitrary Blazor component type.
/// </summary>
public static class DynamicComponentExtensions
{
    public static RenderFragment GenerateUI(this IDynamicComponent component,
        IDictionary<string, object> parameters)
    {
        // Prepare the list of parameters supported by the component
        List<(string name, Type type)> availableParams = component
            .GetType()
            .GetProperties()
            .Where(prop => prop.GetCustomAttribute(typeof(ParameterAttribute)) != null)
            .Select(x => (x.Name, x.PropertyType))
            .ToList();

        // Check whether all required parameters are specified
        var missingParams = component
            .GetType()
            .GetProperties()
            .Where(prop => prop.GetCustomAttribute(typeof(RequiredAttribute)) != null)
            .Select(x => x.Name)
            .Where(p => !parameters.Keys.Contains(p))
            .ToList();
        // A required name is any property with [Required], even without [Parameter], and an entry
        // with a null value still counts as present.
        if (missingParams.Any())
        {
            throw new DynamicComponentParameterException(
                "Some required parameters are not specified.",
                missingParams);
        }

        // Check whether only supported parameters are specified
        var unsupportedParams = parameters.Keys.Except(availableParams.Select(x => x.name)).ToList();
        // Except uses ordinal string comparison, so the key "title" does not match a property
        // named "Title".
        if (unsupportedParams.Any())
        {
            throw new DynamicComponentParameterException(
                "Some parameters are not supported.",
                unsupportedParams);
        }

        // Check whether all specified parameters are of the exact match in their types
        var invalidParamTypes = availableParams
            .Where(param => parameters.Any(x =>
                x.Key == param.name && x.Value is not null && x.Value.GetType() != param.type))
            .Select(x => x.name)
            .ToList();
        // The match is exact, so a derived type for a base-typed property fails, as does a long
        // for an int property: {"Count": 5L} against int Count throws naming Count.
        if (invalidParamTypes.Any())
        {
            throw new DynamicComponentParameterException(
                "Some parameters are invalid.",
                invalidParamTypes);
        }

        var lineNumber = 5;
        return builder =>
        {
            builder.OpenComponent(4, component.GetType());
            foreach (var param in parameters)
            {
                builder.AddAttribute(lineNumber++, param.Key, param.Value);
            }

            builder.CloseComponent();
        };
    }
}
