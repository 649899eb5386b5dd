/*
 * Mutable holder for an XSRF token, access and refresh tokens, and an expiry time.
 */
namespace TELTATRO.WebInfrastructure.Auth;

public class TokenProvider
{
    public string? XsrfToken { get; set; }
    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
}
