/*
 * Handles a GET to the login page. It first replaces an unusable return address with the site
 * root. An already signed-in user is then sent straight to that address, and anyone else gets an
 * authentication challenge that comes back to it afterwards.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace TELTATRO.WebInfrastructure.Areas.Auth.Pages;

public partial class LoginModel : PageModel
{
    public async Task OnGetAsync(string redirectUri, string authenticationScheme = OpenIdConnectDefaults.AuthenticationScheme)
    {
        // Blank targets, anything containing "_blazor", and addresses that point off this site all
        // fall back to the root.
        if (string.IsNullOrWhiteSpace(redirectUri) || redirectUri.Contains("_blazor") || !IsOwnSiteUri(redirectUri))
        {
            redirectUri = Url.Content("/");
        }
        if (HttpContext.User.Identity?.IsAuthenticated ?? false)
        {
            Response.Redirect(redirectUri);
            return;
        }
        // The chosen scheme's handler takes over the response, and RedirectUri is where it returns
        // after sign-in.
        await HttpContext.ChallengeAsync(authenticationScheme, new AuthenticationProperties { RedirectUri = redirectUri });
    }

    private bool IsOwnSiteUri(string uri)
    {
        if (Url.IsLocalUrl(uri))
        {
            return true;
        }

        // An absolute address passes only with http or https and an authority equal to the request
        // host, compared ignoring case; the authority includes any non-default port, so a
        // different port fails.
        return Uri.TryCreate(uri, UriKind.Absolute, out var absolute)
            && (absolute.Scheme == Uri.UriSchemeHttps || absolute.Scheme == Uri.UriSchemeHttp)
            && string.Equals(absolute.Authority, Request.Host.Value, StringComparison.OrdinalIgnoreCase);
    }
}
