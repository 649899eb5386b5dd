// Stand-in for the identity provider (an OpenID Connect sign-in service), which isn't rebuilt here.
// Registered under the scheme that /Login and /Logout default to: a challenge signs the configured
// user in with the cookie scheme and returns to the challenge's RedirectUri; a sign-out returns to
// its RedirectUri. There is no password and no provider.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using TELTATRO.Identity.Client.Tenancy;

namespace TELTATRO.WebInfrastructure.Stubs;

/// <summary>
/// The user that every challenge signs in.
/// </summary>
public sealed class StandInSignInOptions : AuthenticationSchemeOptions
{
    public string Name { get; set; } = string.Empty;
    public string NameIdentifier { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string GivenName { get; set; } = string.Empty;
    public string Surname { get; set; } = string.Empty;
    public string[] Organizations { get; set; } = [];
    public string[] Roles { get; set; } = [];
}

public sealed class StandInSignInHandler(IOptionsMonitor<StandInSignInOptions> options, ILoggerFactory logger, UrlEncoder encoder)
    : AuthenticationHandler<StandInSignInOptions>(options, logger, encoder), IAuthenticationSignOutHandler
{
    // The cookie scheme authenticates the signed-in user.
    protected override Task<AuthenticateResult> HandleAuthenticateAsync() => Task.FromResult(AuthenticateResult.NoResult());

    protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        var claims = new List<Claim>
        {
            new(ClaimTypes.Name, Options.Name),
            new(ClaimTypes.NameIdentifier, Options.NameIdentifier),
            new(ClaimTypes.Email, Options.Email),
            new(ClaimTypes.GivenName, Options.GivenName),
            new(ClaimTypes.Surname, Options.Surname),
        };
        claims.AddRange(Options.Organizations.Select(organization => new Claim(OrganizationClaims.ClaimType, organization)));
        claims.AddRange(Options.Roles.Select(role => new Claim(ClaimTypes.Role, role)));

        await Context.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(new ClaimsIdentity(claims, Scheme.Name)));
        Response.Redirect(properties.RedirectUri ?? "/");
    }

    public Task SignOutAsync(AuthenticationProperties? properties)
    {
        Response.Redirect(properties?.RedirectUri ?? "/");
        return Task.CompletedTask;
    }
}
