/*
 * Validates component types by handing each one to the Action<Type> supplied at construction, so
 * the actual rule comes from whoever builds the validator.
 */
namespace TELTATRO.WebInfrastructure.Validators;

public interface IComponentDependencyValidator
{
    void Validate(Type component);
}

public class ComponentDependencyValidator : IComponentDependencyValidator
{
    private readonly Action<Type> _validate;

    public ComponentDependencyValidator(Action<Type> validate)
    {
        _validate = validate;
    }

    /// <summary>
    /// Whatever the delegate throws reaches the caller unchanged.
    /// </summary>
    public void Validate(Type component)
    {
        _validate.Invoke(component);
    }
}
