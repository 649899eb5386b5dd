/*
 * Runs a sample host for the library. It sets up Razor components with interactive server
 * rendering, and cookie authentication whose challenges and sign-outs go to StandInSignInHandler
 * under the OpenID Connect scheme name. It also loads plug-in components from a configured folder
 * and registers tenant-validated session state with a configured cookie prefix.
 */
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using TELTATRO.Common.Logging;
using TELTATRO.Common.Tenancy;
using TELTATRO.WebInfrastructure.Example.Components;
using TELTATRO.WebInfrastructure.Extensions;
using TELTATRO.WebInfrastructure.SessionState;
using TELTATRO.WebInfrastructure.Stubs;

var builder = WebApplication.CreateBuilder(args);
// Serves the framework's and the library's static assets when run from the build output.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddRazorPages();
builder.Services.AddCascadingAuthenticationState();
// The cookie keeps the signed-in user between requests. Challenges and sign-outs go to the handler
// registered under the OpenID Connect name, which takes its user from the "SignIn" settings
// section.
builder.Services.AddAuthentication(options =>
    {
        options.DefaultScheme = CookieAuthenticationDefaults.AuthenticationScheme;
        options.DefaultChallengeScheme = OpenIdConnectDefaults.AuthenticationScheme;
        options.DefaultSignOutScheme = OpenIdConnectDefaults.AuthenticationScheme;
    })
    .AddCookie()
    .AddScheme<StandInSignInOptions, StandInSignInHandler>(OpenIdConnectDefaults.AuthenticationScheme,
        options => builder.Configuration.GetSection("SignIn").Bind(options));

// Created before the host is built so that plug-in loading can already log. Entries written before
// Logger is set below are dropped.
var errorLogger = new HostErrorLogger();
// When the setting is absent, Path.Combine with an empty second part gives the content root
// itself.
var dynamicComponentsFolder = Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["DynamicComponentsFolder"] ?? "");
builder.Services.AddDynamicComponents(errorLogger, dynamicComponentsFolder);

builder.Services.AddHttpContextAccessor();
builder.Services.AddSingleton<IErrorLogger>(errorLogger);
builder.Services.AddSingleton<ITenantCatalog, ConfiguredTenantCatalog>();
builder.Services.AddTenantValidatedUserSessionState(new UserSessionStateOptions { CookiePrefix = builder.Configuration["CookiePrefix"] ?? "" });

var app = builder.Build();
// The host's logger can only be resolved once the host is built.
errorLogger.Logger = app.Services.GetRequiredService<ILogger<HostErrorLogger>>();

// Loads the plug-ins at startup, before any request is served.
app.UseDynamicComponents();
// Authentication runs first so that authorization sees the signed-in user.
app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorPages();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
