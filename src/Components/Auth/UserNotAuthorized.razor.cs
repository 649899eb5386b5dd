/*
 * Component that renders a fixed message, inside a div and label, telling the user they may not
 * access the page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TELTATRO.WebInfrastructure.Components.Auth;

public class UserNotAuthorized : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div><label>You are not authorized to access this page.</label></div>");
    }
}
