using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Razor.Hosting;

// Registers the compiled /Login and /Logout pages, so that a host that adds Razor Pages finds them.
[assembly: ProvideApplicationPartFactory("Microsoft.AspNetCore.Mvc.ApplicationParts.ConsolidatedAssemblyApplicationPartFactory, Microsoft.AspNetCore.Mvc.Razor")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Areas_Auth_Pages_Login), "mvc.1.0.razor-page", "/Areas/Auth/Pages/Login.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Areas_Auth_Pages_Logout), "mvc.1.0.razor-page", "/Areas/Auth/Pages/Logout.cshtml")]
