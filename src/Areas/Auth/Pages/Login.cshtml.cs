/*
 * Login page model whose only state is the logger passed to its primary constructor.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Logging;

namespace TELTATRO.WebInfrastructure.Areas.Auth.Pages;

public partial class LoginModel(ILogger<LoginModel> logger) : PageModel
{
    private readonly ILogger _logger = logger;
}
