using TELTATRO.Common.Navigation;

namespace TELTATRO.Common.DynamicComponent;

/// <summary>
/// A plug-in Blazor component that a host lists in its menus and renders on its page.
/// </summary>
public interface IDynamicComponent
{
    string Name { get; }

    string Page { get; }

    MenuItem MenuItem { get; }
}
