/*
 * Finds plugin component types in DLLs from a configured folder and builds instances of them on
 * request. LoadComponents must run first. It copies every top-level DLL into a fresh shadow
 * subfolder and loads the copies. It then passes each concrete IDynamicComponent type to the
 * validator and stores the list in Components. The query methods construct a new instance of every
 * stored type on each call, then filter by menu item kind, visibility, name or page. Before
 * loading, or when no types were found, they return an empty sequence or null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.Common.Logging;
using TELTATRO.Common.Navigation;
using TELTATRO.WebInfrastructure.Validators;

namespace TELTATRO.WebInfrastructure.DynamicComponent;

/// <summary>
/// This attribute makes trimming-aware builds warn callers, because reflection here needs types
/// that trimming could remove.
/// </summary>
[RequiresUnreferencedCode("Calls System.Reflection.Assembly.GetTypes()")]
public class ComponentLoader(IComponentDependencyValidator dependencyValidator, IErrorLogger errorLogger, string dynamicComponentsFolder)
    : IComponentLoader
{
    /// <summary>
    /// This one prefix both names the new session folder and matches old ones for deletion.
    /// </summary>
    private const string _shadowFolderPrefix = "_shadow_";

    /// <summary>
    /// Holds "_shadow_" plus a GUID with its dashes removed (32 hex digits), set on each
    /// LoadComponents run.
    /// </summary>
    private string? _sessionID;

    /// <summary>
    /// Null until a LoadComponents run completes; each successful run replaces the whole list.
    /// </summary>
    public IEnumerable<Type>? Components { get; private set; }

    public void LoadComponents()
    {
        // With no folder set, only a warning is logged and Components keeps its previous value,
        // which is null on a first call.
        if (string.IsNullOrWhiteSpace(dynamicComponentsFolder))
        {
            errorLogger.AddToSystemLog("WARNING: DynamicComponentsFolder is not set.  No components will be loaded.");
            return;
        }
        
        // Cleanup shadow folders from previous sessions
        foreach (var oldSessionFolder in Directory.EnumerateDirectories(dynamicComponentsFolder, _shadowFolderPrefix + "*"))
        {
            // Any exception is swallowed, so a folder that cannot be deleted stays and loading
            // continues. This runs before the new folder exists, so the current session folder is
            // never removed here.
            try { Directory.Delete(oldSessionFolder, recursive: true); } catch { }
        }

        // Create a new folder for this generation of assemblies
        _sessionID = _shadowFolderPrefix + Guid.NewGuid().ToString().Replace("-", "");
        var components = new List<Type>();
        var shadowFolder = Path.Combine(dynamicComponentsFolder, _sessionID);

        // Create the shadow folder if it doesn't exist
        if (!Directory.Exists(shadowFolder))
        {
            Directory.CreateDirectory(shadowFolder);
        }

        // Copy all DLLs from the dynamic components folder to the shadow folder
        foreach (var dllPath in Directory.EnumerateFiles(dynamicComponentsFolder, "*.dll"))
        {
            // Only DLLs directly in the folder are copied, because EnumerateFiles searches just
            // the top level, so shadow subfolders are skipped.
            var fileName = Path.GetFileName(dllPath);
            var destinationPath = Path.Combine(shadowFolder, fileName);
            File.Copy(dllPath, destinationPath, true);
        }

        // Load assemblies from the shadow folder
        foreach (var assembly in LoadAssemblies(shadowFolder))
        {
            foreach (var type in GetTypesWithInterface(assembly))
            {
                // If Validate throws, the loop stops before Components is assigned, leaving the
                // earlier list in place.
                dependencyValidator.Validate(type);
                components.Add(type);
            }
        }

        Components = components;
    }

    public IEnumerable<TopMenuItem> GetTopMenuItems(bool getHiddenItems = false)
    {
        if (Components is null || !Components.Any())
        {
            return Array.Empty<TopMenuItem>();
        }

        // The query is deferred, so every enumeration of the result constructs all components
        // again.
        var componentInstances = Components.Select(x => CreateInstance(x)).Where(x => x.MenuItem is TopMenuItem);

        if (!getHiddenItems)
        {
            // Items whose Display is false are dropped unless getHiddenItems is true.
            componentInstances = componentInstances.Where(x => x.MenuItem.Display);
        }

        return componentInstances.Select(x => x.MenuItem).Cast<TopMenuItem>();
    }
    
    public IEnumerable<SecondaryMenuItem> GetSecondaryMenuItems(bool getHiddenItems = false)
    {
        if (Components is null || !Components.Any())
        {
            return [];
        }

        var componentInstances = Components.Select(x => CreateInstance(x)).Where(x => x.MenuItem is SecondaryMenuItem);

        if (!getHiddenItems)
        {
            componentInstances = componentInstances.Where(x => x.MenuItem.Display);
        }

        return componentInstances.Select(x => x.MenuItem).Cast<SecondaryMenuItem>();
    }
    
    /// <summary>
    /// Returns the component instances themselves, not their menu items.
    /// </summary>
    public IEnumerable<IDynamicComponent> GetFunctionalMenuItemComponents(bool getHiddenItems = false)
    {
        if (Components is null || !Components.Any())
        {
            return [];
        }

        var componentInstances = Components.Select(x => CreateInstance(x)).Where(x => x.MenuItem is FunctionalMenuItem);

        if (!getHiddenItems)
        {
            componentInstances = componentInstances.Where(x => x.MenuItem.Display);
        }

        return componentInstances;
    }

    public IDynamicComponent? GetComponentByName(string name)
    {
        if (Components is null || !Components.Any())
        {
            return null;
        }

        // SingleOrDefault returns null when no name matches and throws InvalidOperationException
        // when two components share a name.
        return Components.Select(x => CreateInstance(x)).SingleOrDefault(x => x.Name == name);
    }
    
    public IDynamicComponent? GetComponentByPage(string page)
    {
        if (Components is null || !Components.Any())
        {
            return null;
        }

        return Components.Select(x => CreateInstance(x)).SingleOrDefault(x => x.Page == page);
    }

    /// <summary>
    /// Activator.CreateInstance needs a public parameterless constructor. Generic component types
    /// are closed over string before they are constructed.
    /// </summary>
    private static IDynamicComponent CreateInstance(Type type)
    {
        object? componentInstance;

        if (type.IsGenericType)
        {
            // We need to use string for the User ID so that we can fit our current paradigm of claims use.
            componentInstance = Activator.CreateInstance(type.MakeGenericType(typeof(string)));
        }
        else
        {
            componentInstance = Activator.CreateInstance(type);
        }
        
        return (IDynamicComponent)componentInstance!;
    }

    private static IEnumerable<Assembly> LoadAssemblies(string path)
    {
        // ToList loads every copied DLL at this point rather than lazily.
        return Directory.GetFiles(path, "*.dll")
            .Select(dll => Assembly.LoadFile(dll))
            .ToList();
    }

    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
    {
        if (assembly is null)
        {
            throw new ArgumentNullException("assembly");
        }

        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            // When some types fail to load, the ones that did load are kept and the null entries
            // for the failures are dropped.
            return e.Types.Where(t => t != null)!;
        }
    }

    private static IEnumerable<Type> GetTypesWithInterface(Assembly asm)
    {
        return GetLoadableTypes(asm)
            .Where(type => typeof(IDynamicComponent).IsAssignableFrom(type) && !type.IsAbstract)
            .ToList();
    }
}
