namespace TELTATRO.WebInfrastructure.Validators;

public interface IComponentDependencyValidator
{
    void Validate(Type component);
}

/// <summary>
/// Validate returns nothing, so the action must throw to reject a component.
/// </summary>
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
