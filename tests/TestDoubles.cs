/*
 * Supplies test doubles: three concrete components implementing IDynamicComponent, each giving a
 * name, a page key and a menu item, one abstract base that derives the page from the name, and an
 * error logger that records every message in a list.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using TELTATRO.Common.DynamicComponent;
using TELTATRO.Common.Logging;
using TELTATRO.Common.Navigation;

namespace TELTATRO.WebInfrastructure.Tests;

// This test assembly doubles as the plug-in: a copy of it in a folder is what the loader loads.
public class ReportComponent : ComponentBase, IDynamicComponent
{
    public string Name => "Report";
    public string Page => "report";
    /// <summary>
    /// A new menu item is built on every read, so two reads never return the same instance.
    /// </summary>
    public MenuItem MenuItem => new FunctionalMenuItem { Display = true };

    [Inject]
    public NavigationManager Navigation { get; set; } = default!;

    // Hosts register loggers as the open generic ILogger<>.
    [Inject]
    public ILogger<ReportComponent> Logger { get; set; } = default!;

    /// <summary>
    /// Title is both a component parameter and marked Required for validation, and it starts as an
    /// empty string.
    /// </summary>
    [Parameter, Required]
    public string Title { get; set; } = "";

    [Parameter]
    public int Count { get; set; }

    /// <summary>
    /// With Title "Sales" and Count 3, this renders "Sales: 3".
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, $"{Title}: {Count}");
}

// An abstract base in the plug-in is not itself a component.
public abstract class MenuComponentBase : ComponentBase, IDynamicComponent
{
    public abstract string Name { get; }
    /// <summary>
    /// The name is lowercased with the invariant culture, so Dashboard maps to "dashboard".
    /// </summary>
    public string Page => Name.ToLowerInvariant();
    public abstract MenuItem MenuItem { get; }
}

public class DashboardComponent : MenuComponentBase
{
    public override string Name => "Dashboard";
    public override MenuItem MenuItem => new TopMenuItem { Display = true };
}

public class SettingsComponent : MenuComponentBase
{
    public override string Name => "Settings";
    /// <summary>
    /// This is the only double whose menu item has Display set to false.
    /// </summary>
    public override MenuItem MenuItem => new SecondaryMenuItem { Display = false };
}

public sealed class RecordingErrorLogger : IErrorLogger
{
    public List<string> Entries { get; } = [];

    public void AddToSystemLog(string message, LogMetaData? metaData = null) => Entries.Add(message);
    public void AddToErrorLog(string message, LogMetaData? metaData = null) => Entries.Add(message);
    /// <summary>
    /// When no message is passed, the exception's own message is recorded instead.
    /// </summary>
    public void AddToErrorLog(Exception exception, string? message = null, LogMetaData? metaData = null) => Entries.Add(message ?? exception.Message);
    public void AddWarningToErrorLog(string message, LogMetaData? metaData = null) => Entries.Add(message);
}
