/*
 * Shows a "Redirecting..." heading and, once rendered, sends the browser to the /Login page with
 * the return address in the query string.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TELTATRO.WebInfrastructure.Components.Auth
{
    public class RedirectToLogin : ComponentBase
    {
        [Inject]
        private NavigationManager NavManager { get; set; } = default!;

        [Parameter]
        public string RedirectURI { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Redirecting...</h3>");
        }

        /// <summary>
        /// Runs after each render, so navigation starts only once the heading is shown.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // An empty, blank or "_blazor"-containing address is replaced by "/".
            if (string.IsNullOrWhiteSpace(RedirectURI) || RedirectURI.Contains("_blazor"))
            {
                RedirectURI = "/";
            }
            // After a 200 ms wait, NavigateTo is marshalled onto the renderer's synchronization
            // context.
            await Task.Delay(200);
            await InvokeAsync(() =>
            {
                // forceLoad true makes a full page load, so the server handles /Login;
                // "/orders?id=5" becomes "/Login?RedirectUri=%2Forders%3Fid%3D5".
                NavManager.NavigateTo("/Login?RedirectUri=" + Uri.EscapeDataString(RedirectURI), true);
            });
        }
    }
}
