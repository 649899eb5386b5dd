using TELTATRO.Common.DynamicComponent;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.WebInfrastructure.Validators;

public interface IComponentDependencyValidator
{
    void Validate(Type component);
}

/// <summary>
/// Validate returns nothing, so the action must throw to reject a component.
/// </summary>
public class ComponentDependencyValidator(Action<Type> validationAction) : IComponentDependencyValidator
{
    public void Validate(Type component)
    {
        validationAction(component);
    }
}
