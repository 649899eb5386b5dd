using TELTATRO.WebInfrastructure.Example.Components;
using TELTATRO.WebInfrastructure.Extensions;
using TELTATRO.WebInfrastructure.Stubs;

var builder = WebApplication.CreateBuilder(args);
// Serves the framework's and the library's static assets when run from the build output.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();

var errorLogger = new HostErrorLogger();
var dynamicComponentsFolder = Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["DynamicComponentsFolder"] ?? "");
builder.Services.AddDynamicComponents(errorLogger, dynamicComponentsFolder);

var app = builder.Build();
errorLogger.Logger = app.Services.GetRequiredService<ILogger<HostErrorLogger>>();

app.UseDynamicComponents();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
