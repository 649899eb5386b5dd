/*
 * Registers the component loader as a singleton and starts loading. AddDynamicComponents gives the
 * loader a validator that checks each component's [Inject] properties against the service
 * collection. UseDynamicComponents must come after it; it resolves the loader and calls
 * LoadComponents, which is when validation actually runs.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.Common.Logging;
using TELTATRO.WebInfrastructure.DynamicComponent;
using TELTATRO.WebInfrastructure.Validators;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.WebInfrastructure.Extensions;

public static class ServicesExtensions
{
    [RequiresUnreferencedCode("Calls System.Reflection.Assembly.GetTypes()")]
    public static void AddDynamicComponents(
        this IServiceCollection services, IErrorLogger errorLogger, string dynamicComponentsFolder)
    {
        // The lambda keeps a reference to the collection, so services registered after this call
        // but before loading still count.
        var dependencyValidator = new ComponentDependencyValidator(type => ValidateDependenciesFor(services, type));
        services.AddSingleton<IComponentLoader>(new ComponentLoader(dependencyValidator, errorLogger, dynamicComponentsFolder));
    }

    public static void UseDynamicComponents(this IApplicationBuilder app)
    {
        // GetService returns null when nothing is registered, so the missing setup call surfaces
        // here as an exception.
        var componentLoader = app.ApplicationServices.GetService<IComponentLoader>();
        if (componentLoader is null)
        {
            throw new InvalidOperationException("Dynamic components are not registered! Please call AddDynamicComponents at ConfigureServices!");
        }

        componentLoader.LoadComponents();
    }

    private static void ValidateDependenciesFor(this IServiceCollection services, Type type)
    {
        // GetProperties returns only public properties, so [Inject] on a non-public property is
        // not checked.
        var requiredInjections = type.GetProperties()
            .Where(prop => prop.GetCustomAttribute(typeof(InjectAttribute)) != null)
            .Select(x => x.PropertyType)
            .ToList();

        // Types are matched by full name, so a same-named type from another loaded assembly counts
        // as registered. A closed generic also matches its open generic registration.
        List<string> missingFullyQualifiedInjections = requiredInjections
            .Where(injection => services.All(s => s.ServiceType.FullName != injection.FullName
                && (!injection.IsConstructedGenericType || s.ServiceType.FullName != injection.GetGenericTypeDefinition().FullName)))
            .Select(x => x.FullName)
            .ToList();

        // Every missing type name is reported in one exception, which aborts LoadComponents.
        if (missingFullyQualifiedInjections.Any())
        {
            throw new MissingDependenciesException(
                "Some services that are required in component '" +
                type.FullName + "' are not registered.",
                missingFullyQualifiedInjections
            );
        }
    }
}
