using TELTATRO.Common.Components;

namespace TELTATRO.WebInfrastructure.Validators;

public class ComponentDependencyValidator : IComponentDependencyValidator
{
    private readonly Action<Type> _validateFunc;

    public ComponentDependencyValidator(Action<Type> validate)
    {
        _validateFunc = validate;
    }

    public void Validate(Type component)
    {
        _validateFunc.Invoke(component);
    }
}
