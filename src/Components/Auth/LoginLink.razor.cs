/*
 * Renders an anchor to the /Login page that carries the chosen authentication scheme in its query
 * string and wraps the caller's child content.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TELTATRO.WebInfrastructure.Components.Auth;

public class LoginLink : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public string AuthenticationScheme { get; set; } = default!;
    
    [Parameter]
    [EditorRequired]
    public RenderFragment ChildContent { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the renderer can match frames across renders when
        // diffing.
        builder.OpenElement(0, "a");
        // The scheme is appended as is; "Cookies" gives href
        // "/Login?authenticationScheme=Cookies".
        builder.AddAttribute(1, "href", "/Login?authenticationScheme=" + AuthenticationScheme);
        builder.AddContent(2, ChildContent);
        builder.CloseElement();
    }
}
