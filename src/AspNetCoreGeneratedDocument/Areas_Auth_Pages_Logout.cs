/*
 * Renders the Logout page as a Razor page served at the /Logout route and bound to LogoutModel.
 * ExecuteAsync writes one newline and sets the page title in view data. It then writes the heading
 * followed by two newlines, so the output is fixed markup with no model data. The framework fills
 * the injected helper properties before rendering. ViewData and Model reach the bound LogoutModel
 * through the current PageContext. Warning 1591, about missing XML docs on public members, is
 * suppressed for the whole file.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.RazorPages;
#nullable restore
#line (1,17)-(1,28) "D:\Projects\_B3.Net9\TELTATRO.Net.WebInfrastructure\Areas\Auth\Pages\Logout.cshtml"

    using TELTATRO.WebInfrastructure.Areas.Auth.Pages;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("RouteTemplate", "/Logout")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Areas/Auth/Pages/Logout.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Areas_Auth_Pages_Logout : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Nothing here is awaited, so the method completes synchronously; warning 1998 is disabled
        /// around it for that reason.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\n");
#nullable restore
#line (2,8)-(3,1) "D:\Projects\_B3.Net9\TELTATRO.Net.WebInfrastructure\Areas\Auth\Pages\Logout.cshtml"
  
    // Sets the "Title" entry before the heading is written, so anything reading that key later in
    // the request sees "Logout".
    ViewData["Title"] = "Logout";

#line default
#line hidden
#nullable disable
            WriteLiteral("\n<h1>Logout</h1>\n\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Set by the framework after construction; default! only quiets the nullable warning until
        /// then.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<LogoutModel> Html { get; private set; } = default!;
        /// <summary>
        /// Casts the context's view data to the typed dictionary. It yields null while PageContext
        /// is unset, so Model can only be read during page execution.
        /// </summary>
        public ViewDataDictionary<LogoutModel> ViewData => (ViewDataDictionary<LogoutModel>)PageContext?.ViewData;
        public LogoutModel Model => ViewData.Model;
    }
}
#pragma warning restore 1591
