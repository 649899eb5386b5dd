/*
 * Tests the library's sign-in pieces. The /Login and /Logout Razor Pages run in an in-memory test
 * host against a scheme registered under the OpenID Connect name, and that scheme reports what it
 * was asked to do through response headers. bUnit renders the LoginLink, LogoutLink,
 * RedirectToLogin and UserNotAuthorized components and checks their markup or their navigation.
 * Together the cases fix which redirect targets pass unchanged and which fall back to "/".
 */
using System.Security.Claims;
using System.Text.Encodings.Web;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TELTATRO.WebInfrastructure.Areas.Auth.Pages;
using TELTATRO.WebInfrastructure.Components.Auth;

namespace TELTATRO.WebInfrastructure.Tests;

public class AuthTests
{
    // Stands in for the sign-in provider: a request with a "Test-User" header is signed in; a
    // challenge and a sign-out answer with headers that say what they were given.
    private sealed class TestScheme(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder), IAuthenticationSignOutHandler
    {
        /// <summary>
        /// Authenticates only when the Test-User header is present, using its value as the Name
        /// claim. Without the header, NoResult makes /Login see a signed-out user.
        /// </summary>
        protected override Task<AuthenticateResult> HandleAuthenticateAsync() =>
            Task.FromResult(Request.Headers.TryGetValue("Test-User", out var name)
                ? AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, name!)], Scheme.Name)), Scheme.Name))
                : AuthenticateResult.NoResult());

        /// <summary>
        /// Puts the RedirectUri the page challenged with into a Challenged header instead of
        /// redirecting, so a test can read the target.
        /// </summary>
        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            Response.Headers["Challenged"] = properties.RedirectUri;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Puts the sign-out's RedirectUri into a Signed-Out header for the test to read.
        /// </summary>
        public Task SignOutAsync(AuthenticationProperties? properties)
        {
            Response.Headers["Signed-Out"] = properties?.RedirectUri;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Starts a fresh in-memory host for each test. The returned client sends its requests straight
    /// to that host, with no network.
    /// </summary>
    private static async Task<HttpClient> StartHost()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        // Adds the assembly that holds LoginModel, so that its compiled /Login and /Logout pages
        // are found and mapped.
        builder.Services.AddRazorPages().AddApplicationPart(typeof(LoginModel).Assembly);
        // The recording scheme takes the OpenID Connect name and is the default scheme, so
        // UseAuthentication runs its HandleAuthenticateAsync on every request.
        builder.Services.AddAuthentication(OpenIdConnectDefaults.AuthenticationScheme)
            .AddCookie()
            .AddScheme<AuthenticationSchemeOptions, TestScheme>(OpenIdConnectDefaults.AuthenticationScheme, null);
        var app = builder.Build();
        app.UseAuthentication();
        app.MapRazorPages();
        await app.StartAsync();
        return app.GetTestClient();
    }

    /// <summary>
    /// Each case gives the redirectUri passed to /Login and the target it must challenge with.
    /// Local paths and absolute URLs on the test host's own localhost pass unchanged; an empty
    /// target, a /_blazor path or another host becomes "/".
    /// </summary>
    [Theory]
    [InlineData("/orders?id=1", "/orders?id=1")]
    [InlineData("http://localhost/orders", "http://localhost/orders")]
    [InlineData("", "/")]
    [InlineData("/_blazor/negotiate", "/")]
    [InlineData("https://elsewhere.test/orders", "/")]
    public async Task Login_SignedOut_ChallengesWithOwnSiteTargetOnly(string redirectUri, string expected)
    {
        var client = await StartHost();

        // Escaping keeps the query of a target such as /orders?id=1 inside the single redirectUri
        // parameter.
        var response = await client.GetAsync("/Login?redirectUri=" + Uri.EscapeDataString(redirectUri));

        // Single also checks that the page challenged exactly once.
        Assert.Equal(expected, response.Headers.GetValues("Challenged").Single());
    }

    [Fact]
    public async Task Login_SignedIn_RedirectsWithoutChallenge()
    {
        var client = await StartHost();
        // The header makes TestScheme authenticate the request, so the page sees a signed-in user
        // named ada.
        client.DefaultRequestHeaders.Add("Test-User", "ada");

        var response = await client.GetAsync("/Login?redirectUri=/orders");

        // A signed-in user is redirected straight to the target through Location, and no challenge
        // is issued.
        Assert.Equal("/orders", response.Headers.Location!.OriginalString);
        Assert.False(response.Headers.Contains("Challenged"));
    }

    [Fact]
    public async Task Logout_SignsOutOfTheSchemeAndTheCookie()
    {
        var client = await StartHost();

        var response = await client.GetAsync("/Logout");

        Assert.Equal("/", response.Headers.GetValues("Signed-Out").Single());
        // Besides the scheme's sign-out, the cookie scheme's cookie must be cleared: it is set to
        // an empty value with an expiry in 1970, the Unix epoch.
        Assert.Contains(response.Headers.GetValues("Set-Cookie"), cookie => cookie.StartsWith(".AspNetCore.Cookies=;") && cookie.Contains("1970"));
    }

    [Fact]
    public void LoginAndLogoutLinks_CarryTheScheme()
    {
        using var context = new BunitContext();

        var login = context.Render<LoginLink>(p => p.Add(x => x.AuthenticationScheme, "oidc").AddChildContent("Sign in"));
        var logout = context.Render<LogoutLink>(p => p.Add(x => x.AuthenticationScheme, "oidc").AddChildContent("Sign out"));

        // The chosen scheme must travel in the page URL as the authenticationScheme query
        // parameter.
        Assert.Equal("/Login?authenticationScheme=oidc", login.Find("a").GetAttribute("href"));
        Assert.Equal("/Logout?authenticationScheme=oidc", logout.Find("a").GetAttribute("href"));
    }

    /// <summary>
    /// The whole target, query and fragment included, is URL-encoded into RedirectUri; for example,
    /// "/orders" becomes %2Forders. Empty and /_blazor targets become "/", encoded as %2F.
    /// </summary>
    [Theory]
    [InlineData("/orders", "/Login?RedirectUri=%2Forders")]
    [InlineData("/orders?id=1&tab=2#top", "/Login?RedirectUri=%2Forders%3Fid%3D1%26tab%3D2%23top")]
    [InlineData("", "/Login?RedirectUri=%2F")]
    [InlineData("/_blazor", "/Login?RedirectUri=%2F")]
    public async Task RedirectToLogin_NavigatesToLoginWithOwnTarget(string redirectUri, string expected)
    {
        using var context = new BunitContext();
        var navigation = context.Services.GetRequiredService<BunitNavigationManager>();

        context.Render<RedirectToLogin>(p => p.Add(x => x.RedirectURI, redirectUri));

        // The component waits a moment after its first render before it navigates.
        for (var wait = 0; wait < 50 && navigation.History.Count == 0; wait++)
        {
            await Task.Delay(100);
        }
        // Exactly one navigation must have happened.
        var navigated = Assert.Single(navigation.History);
        Assert.Equal(expected, navigated.Uri);
        // ForceLoad makes the browser send a full request, so the server-side /Login page handles
        // it rather than the Blazor router.
        Assert.True(navigated.Options.ForceLoad);
    }

    [Fact]
    public void UserNotAuthorized_ShowsItsText()
    {
        using var context = new BunitContext();

        // Only the fixed text is checked.
        Assert.Contains("You are not authorized to access this page.", context.Render<UserNotAuthorized>().Markup);
    }
}
