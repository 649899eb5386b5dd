using System.Security.Claims;

namespace TELTATRO.Identity.Client.Tenancy;

/// <summary>
/// An organization the principal belongs to; its Name is the tenant code.
/// </summary>
public sealed record Organization(string Name);

public static class OrganizationClaims
{
    public const string ClaimType = "organization";

    /// <summary>
    /// One "organization" claim per membership, in the order listed; the first is the principal's
    /// own tenant.
    /// </summary>
    public static IEnumerable<Organization> GetOrganizations(this ClaimsPrincipal principal) =>
        principal.FindAll(ClaimType).Select(claim => new Organization(claim.Value));

    public static bool IsMemberOf(this ClaimsPrincipal principal, string tenantCode) =>
        principal.GetOrganizations().Any(o => string.Equals(o.Name, tenantCode, StringComparison.OrdinalIgnoreCase));
}
