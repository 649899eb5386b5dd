/*
 * Holds the signed-in user's id, user name, e-mail and names, and any of these may be null.
 */
namespace TELTATRO.Common.Identity;

public class UserInfo
{
    public string? UserID { get; set; }
    public string? Username { get; set; }
    public string? Email { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
}
