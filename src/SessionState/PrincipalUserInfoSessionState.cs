using System.Security.Claims;
using TELTATRO.Common.Identity;
using TELTATRO.Common.SessionState;
using TELTATRO.Common.Tenancy;
using Microsoft.AspNetCore.Components.Authorization;

namespace TELTATRO.WebInfrastructure.SessionState;

/// <summary>
/// Decorator over <see cref="IUserSessionState"/> that sources
/// <see cref="IUserSessionState.GetActiveUserInfo"/> from the supplied
/// <see cref="AuthenticationStateProvider"/>'s current <see cref="ClaimsPrincipal"/>.
///
/// <para>
/// Deliberately overrides ONLY <see cref="IUserSessionState.GetActiveUserInfo"/> — tenancy,
/// data-store, secondary-store and generic user-property calls are forwarded unchanged to the
/// inner instance. <see cref="IUserSessionState.SetActiveUserInfo"/> is a no-op.
/// </para>
///
/// <para>
/// Claim shape consumed (first-wins per field):
/// </para>
/// <list type="bullet">
/// <item><c>UserID</c>     ⇐ <c>http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier</c> | <c>sub</c></item>
/// <item><c>Username</c>   ⇐ <c>Identity.Name</c> | <c>preferred_username</c> | <c>http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress</c> | <c>email</c></item>
/// <item><c>Email</c>      ⇐ <c>http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress</c> | <c>email</c></item>
/// <item><c>FirstName</c>  ⇐ <c>http://schemas.xmlsoap.org/ws/2005/05/identity/claims/givenname</c> | <c>given_name</c></item>
/// <item><c>LastName</c>   ⇐ <c>http://schemas.xmlsoap.org/ws/2005/05/identity/claims/surname</c> | <c>family_name</c></item>
/// </list>
///
/// <para>
/// Anonymous users, or a provider that cannot supply a state, yield a default <see cref="UserInfo"/>.
/// </para>
/// </summary>
public sealed class PrincipalUserInfoSessionState : IUserSessionState
{
    private readonly IUserSessionState _inner;
    private readonly AuthenticationStateProvider _authenticationStateProvider;

    /// <summary>
    /// Both dependencies are held as given. Every call except the user-info pair goes to inner.
    /// </summary>
    public PrincipalUserInfoSessionState(IUserSessionState inner, AuthenticationStateProvider authenticationStateProvider)
    {
        _inner = inner;
        _authenticationStateProvider = authenticationStateProvider;
    }

    public async Task<UserInfo> GetActiveUserInfo()
    {
        var principal = await ReadPrincipal();
        // A null principal, a null identity and an unauthenticated identity all land here, because
        // the test compares against true.
        if (principal?.Identity?.IsAuthenticated != true)
        {
            return new UserInfo();
        }

        // Each field takes the first non-blank claim in list order. For example, a nameidentifier
        // of "42" beats a sub of "abc".
        return new UserInfo
        {
            UserID = FirstClaim(principal,
                "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier",
                "sub"),
            Username = string.IsNullOrWhiteSpace(principal.Identity!.Name)
                ? FirstClaim(principal, "preferred_username",
                    "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress",
                    "email")
                : principal.Identity!.Name,
            Email = FirstClaim(principal,
                "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress",
                "email"),
            FirstName = FirstClaim(principal,
                "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/givenname",
                "given_name"),
            LastName = FirstClaim(principal,
                "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/surname",
                "family_name"),
        };
    }

    private async Task<ClaimsPrincipal?> ReadPrincipal()
    {
        // A provider that cannot supply a state is treated as an anonymous user.
        try
        {
            var state = await _authenticationStateProvider.GetAuthenticationStateAsync();
            // A null state is also treated as anonymous.
            return state?.User;
        }
        catch (InvalidOperationException)
        {
            // Only InvalidOperationException is absorbed; other provider errors propagate to the
            // caller.
            return null;
        }
    }

    private static string? FirstClaim(ClaimsPrincipal principal, params string[] claimTypes)
    {
        foreach (var type in claimTypes)
        {
            var value = principal.FindFirst(type)?.Value;
            // Blank values are skipped, so a whitespace-only claim lets the next type win. If
            // every type is blank or absent, the result is null.
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
        }
        return null;
    }

    /// <summary>
    /// Tenancy, store and property calls are forwarded unchanged, so these values still come from
    /// the inner state.
    /// </summary>
    public Task<string?> GetActiveTenantCode() => _inner.GetActiveTenantCode();
    public Task<string?> GetActiveDataStoreName() => _inner.GetActiveDataStoreName();
    public Task<string?> GetActiveSecondaryDataStoreName() => _inner.GetActiveSecondaryDataStoreName();
    public Task<string?> GetUserPropertyValue(string keyName) => _inner.GetUserPropertyValue(keyName);
    public Task SetActiveTenant(Tenant tenant) => _inner.SetActiveTenant(tenant);
    public Task SetActiveTenant(string tenantCode) => _inner.SetActiveTenant(tenantCode);
    public Task SetActiveDataStore(DataStoreConfiguration dataStoreConfiguration) => _inner.SetActiveDataStore(dataStoreConfiguration);
    public Task SetActiveDataStore(string dataStoreName) => _inner.SetActiveDataStore(dataStoreName);
    public Task SetActiveSecondaryDataStore(DataStoreConfiguration secondaryDataStore) => _inner.SetActiveSecondaryDataStore(secondaryDataStore);
    public Task SetActiveSecondaryDataStore(string secondaryDataStoreName) => _inner.SetActiveSecondaryDataStore(secondaryDataStoreName);
    public Task DeactivateSecondaryDataStore() => _inner.DeactivateSecondaryDataStore();
    public Task SetUserPropertyValue(string keyName, string value) => _inner.SetUserPropertyValue(keyName, value);
    public Task DeleteUserProperty(string keyName) => _inner.DeleteUserProperty(keyName);

    // No-op: user info is read from the live principal, so nothing is persisted here.
    public Task SetActiveUserInfo(UserInfo userInfo) => Task.CompletedTask;
}
