/*
 * Tests plug-in loading end to end. The test assembly is copied into a fresh temporary folder as
 * Plugin.dll and registered with that folder; UseDynamicComponents then loads it, and the resolved
 * IComponentLoader is queried for menu items and components. Further cases cover a service the
 * plug-ins inject that is not registered, an empty folder setting, and the checks GenerateUI makes
 * on its parameters.
 */
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.WebInfrastructure.Extensions;

namespace TELTATRO.WebInfrastructure.Tests;

public class DynamicComponentTests : IDisposable
{
    /// <summary>
    /// The bUnit context supplies the services the loader is registered in and renders the
    /// generated UI. xUnit disposes it after each test through Dispose.
    /// </summary>
    private readonly BunitContext _context = new();
    /// <summary>
    /// Collects log entries so that tests can look for a warning in them.
    /// </summary>
    private readonly RecordingErrorLogger _errorLogger = new();

    private static string PluginFolder()
    {
        // Each call makes a new temporary subfolder, so no test sees another test's plug-in copy.
        var folder = Directory.CreateTempSubdirectory("plugins").FullName;
        // Because the test assembly is loaded again from a copy under another name, its component
        // types differ from the ones compiled into the tests.
        File.Copy(typeof(ReportComponent).Assembly.Location, Path.Combine(folder, "Plugin.dll"));
        return folder;
    }

    // The host's part: register with a folder, then load at startup.
    private IComponentLoader StartHost()
    {
        // Registration takes only the folder. The plug-ins are loaded by UseDynamicComponents on
        // the next line, before the loader is queried.
        _context.Services.AddDynamicComponents(_errorLogger, PluginFolder());
        // An ApplicationBuilder over the bUnit services plays the part of the host's startup
        // pipeline.
        new ApplicationBuilder(_context.Services).UseDynamicComponents();
        return _context.Services.GetRequiredService<IComponentLoader>();
    }

    [Fact]
    public void Host_LoadsPluginFolderAndRendersComponentOfPageWithParameters()
    {
        var loader = StartHost();

        var component = loader.GetComponentByPage("report")!;
        // Parameters are passed by name, and the markup shows Title and Count as "Sales: 3".
        var rendered = _context.Render(component.GenerateUI(new Dictionary<string, object> { ["Title"] = "Sales", ["Count"] = 3 }));

        // The component comes from the copied Plugin.dll, not from the tests' own ReportComponent
        // type.
        Assert.NotEqual(typeof(ReportComponent), component.GetType());
        Assert.Equal("Sales: 3", rendered.Markup);
    }

    [Fact]
    public void Loader_ListsMenuItemsOfEachKindAndHiddenOnlyWhenAsked()
    {
        var loader = StartHost();

        // The plug-in holds one displayed top item, one secondary item with Display false that
        // appears only when hidden items are asked for, and one displayed functional component
        // named Report.
        Assert.Single(loader.GetTopMenuItems());
        Assert.Empty(loader.GetSecondaryMenuItems());
        Assert.Single(loader.GetSecondaryMenuItems(getHiddenItems: true));
        Assert.Equal("Report", Assert.Single(loader.GetFunctionalMenuItemComponents()).Name);
    }

    [Fact]
    public void Loader_FindsComponentsByNameAndPage()
    {
        var loader = StartHost();

        Assert.Equal("dashboard", loader.GetComponentByName("Dashboard")!.Page);
        Assert.Equal("Settings", loader.GetComponentByPage("settings")!.Name);
        Assert.Null(loader.GetComponentByName("Nothing"));
        Assert.Null(loader.GetComponentByPage("nothing"));
    }

    [Fact]
    public void UnregisteredInjectedService_StopsTheLoad()
    {
        // Unlike the bUnit services, a bare ServiceCollection has no NavigationManager, which a
        // plug-in component injects.
        var services = new ServiceCollection();
        services.AddDynamicComponents(_errorLogger, PluginFolder());

        // Loading throws MissingDependenciesException, and its message names the full type that is
        // missing.
        var ex = Assert.Throws<MissingDependenciesException>(() => new ApplicationBuilder(services.BuildServiceProvider()).UseDynamicComponents());
        Assert.Contains("Microsoft.AspNetCore.Components.NavigationManager", ex.Message);
    }

    [Fact]
    public void UnsetFolder_LoadsNothingAndLogsWarning()
    {
        var services = new ServiceCollection();
        // An empty folder setting does not throw. Nothing is loaded, and a warning is logged.
        services.AddDynamicComponents(_errorLogger, "");
        var provider = services.BuildServiceProvider();
        new ApplicationBuilder(provider).UseDynamicComponents();
        var loader = provider.GetRequiredService<IComponentLoader>();

        Assert.Empty(loader.GetFunctionalMenuItemComponents(getHiddenItems: true));
        Assert.Null(loader.GetComponentByPage("report"));
        Assert.Contains(_errorLogger.Entries, entry => entry.Contains("DynamicComponentsFolder is not set"));
    }

    [Fact]
    public void GenerateUI_RejectsMissingRequiredUnsupportedAndWrongTypedParameters()
    {
        // Created directly, without the loader, so that only GenerateUI's checks are tested.
        var component = new ReportComponent();

        // Count without the required Title, an unknown Colour, and Count given as the string "3"
        // instead of an int each throw DynamicComponentParameterException.
        var missing = Assert.Throws<DynamicComponentParameterException>(() => component.GenerateUI(new Dictionary<string, object> { ["Count"] = 1 }));
        var unsupported = Assert.Throws<DynamicComponentParameterException>(() => component.GenerateUI(new Dictionary<string, object> { ["Title"] = "t", ["Colour"] = "red" }));
        var wrongType = Assert.Throws<DynamicComponentParameterException>(() => component.GenerateUI(new Dictionary<string, object> { ["Title"] = "t", ["Count"] = "3" }));

        // Each message ends with the name of the parameter at fault.
        Assert.EndsWith("Title", missing.Message);
        Assert.EndsWith("Colour", unsupported.Message);
        Assert.EndsWith("Count", wrongType.Message);
    }

    public void Dispose() => _context.Dispose();
}
