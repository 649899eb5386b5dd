/*
 * Logout page model; it stores the logger received through its primary constructor in a read-only
 * field and declares nothing else.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Logging;

namespace TELTATRO.WebInfrastructure.Areas.Auth.Pages;

public partial class LogoutModel(ILogger<LogoutModel> logger) : PageModel
{
    private readonly ILogger _logger = logger;
}
