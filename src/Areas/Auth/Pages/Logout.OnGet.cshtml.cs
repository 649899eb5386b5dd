/*
 * Signs the user out of the given remote scheme and asks it to return to the site root. It then
 * clears the local cookie session.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace TELTATRO.WebInfrastructure.Areas.Auth.Pages;

public partial class LogoutModel : PageModel
{
    public async Task OnGetAsync(string authenticationScheme = OpenIdConnectDefaults.AuthenticationScheme)
    {
        await HttpContext.SignOutAsync(authenticationScheme, new AuthenticationProperties { RedirectUri = "/" });
        await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
    }
}
