/*
 * Declares a class whose only member is a parameterless constructor with an empty body.
 */
using TELTATRO.Common.DynamicComponent;
using TELTATRO.WebInfrastructure.Validators;
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.WebInfrastructure.Commands;

public class ReloadDynamicComponents
{
    public ReloadDynamicComponents()
    {
    }
}
