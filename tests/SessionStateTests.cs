/*
 * Tests the tenant-validated session state as AddTenantValidatedUserSessionState registers it. The
 * browser's cookies are kept in a dictionary behind IJSRuntime, the principal is fixed, and each
 * test can replace the catalog lookup. The cases show the rules the state keeps. The tenant cookie
 * must name one of the principal's organization claims or it falls back to the first claim. Store
 * cookies must name a store the active tenant registers. Setters refuse what these rules refuse,
 * and an anonymous principal reads empty. Further cases cover CookieHandler falling back to HTTP
 * headers when JS interop throws, and the UserInfo cookie.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using TELTATRO.Common.Identity;
using TELTATRO.Common.Logging;
using TELTATRO.Common.SessionState;
using TELTATRO.Common.Tenancy;
using TELTATRO.WebInfrastructure.SessionState;

namespace TELTATRO.WebInfrastructure.Tests;

public class SessionStateTests
{
    // The browser's cookies as the JS functions keep them; Broken stands for a prerender, when JS
    // interop throws.
    private sealed class CookieJar : IJSRuntime
    {
        /// <summary>
        /// Keyed by the full cookie name, prefix included.
        /// </summary>
        public Dictionary<string, string> Cookies { get; } = [];
        public bool Broken { get; set; }

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args)
        {
            if (Broken)
            {
                throw new InvalidOperationException("JavaScript interop calls cannot be issued at this time.");
            }

            // Every call passes the cookie name first, and setCookie passes the value second; any
            // further arguments are ignored.
            var name = (string)args![0]!;
            switch (identifier)
            {
                case "getCookie":
                    // A missing cookie reads as null, cast through object to the requested type.
                    return ValueTask.FromResult((TValue)(object)Cookies.GetValueOrDefault(name)!);
                case "setCookie":
                    Cookies[name] = (string)args[1]!;
                    break;
                case "deleteCookie":
                    Cookies.Remove(name);
                    break;
            }
            // setCookie, deleteCookie and any other identifier return the type's default.
            return ValueTask.FromResult(default(TValue)!);
        }

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) =>
            InvokeAsync<TValue>(identifier, args);
    }

    /// <summary>
    /// Gives the session state the same principal on every call.
    /// </summary>
    private sealed class FixedAuthenticationState(ClaimsPrincipal user) : AuthenticationStateProvider
    {
        public override Task<AuthenticationState> GetAuthenticationStateAsync() => Task.FromResult(new AuthenticationState(user));
    }

    /// <summary>
    /// Sends each catalog lookup through a delegate, so that a test can make it throw.
    /// </summary>
    private sealed class TestCatalog(Func<string, Tenant?> lookup) : ITenantCatalog
    {
        public Task<Tenant?> GetTenantByCode(string tenantCode) => Task.FromResult(lookup(tenantCode));
    }

    /// <summary>
    /// Makes the response look already started, so headers can no longer be added to it.
    /// </summary>
    private sealed class StartedResponse : HttpResponseFeature
    {
        public override bool HasStarted => true;
    }

    /// <summary>
    /// Maps each store name to a configuration of the same name; for example, "acme-main" maps to
    /// Name "acme-main".
    /// </summary>
    private static Tenant TenantWithStores(string code, params string[] stores) =>
        new() { Code = code, DataStoreConfigurations = stores.ToDictionary(store => store, store => new DataStoreConfiguration { Name = store }) };

    /// <summary>
    /// ACME registers one store and GLOBEX two, and no tenant has the code INITECH.
    /// </summary>
    private static readonly Tenant[] Tenants = [TenantWithStores("ACME", "acme-main"), TenantWithStores("GLOBEX", "globex-main", "globex-archive")];

    /// <summary>
    /// A principal in ACME and then GLOBEX, so ACME is its own tenant, with any extra claims
    /// appended. The "Test" authentication type marks it as authenticated.
    /// </summary>
    private static ClaimsPrincipal Member(params Claim[] claims) =>
        new(new ClaimsIdentity(
            [new Claim(ClaimTypes.Name, "ada"), new Claim("organization", "ACME"), new Claim("organization", "GLOBEX"), .. claims],
            "Test"));

    /// <summary>
    /// No authentication type is given, so IsAuthenticated is false and there are no organization
    /// claims.
    /// </summary>
    private static readonly ClaimsPrincipal Anonymous = new(new ClaimsIdentity());

    private readonly CookieJar _jar = new();
    private readonly DefaultHttpContext _httpContext = new();
    private readonly RecordingErrorLogger _errorLogger = new();

    // The session state as the library registers it, for this principal and catalog.
    private IUserSessionState SessionState(ClaimsPrincipal user, Func<string, Tenant?>? lookup = null)
    {
        var services = new ServiceCollection();
        services.AddSingleton<IJSRuntime>(_jar);
        services.AddSingleton<IHttpContextAccessor>(new HttpContextAccessor { HttpContext = _httpContext });
        services.AddSingleton<IErrorLogger>(_errorLogger);
        // By default the lookup compares codes exactly and is case-sensitive.
        services.AddSingleton<ITenantCatalog>(new TestCatalog(lookup ?? (code => Tenants.FirstOrDefault(t => t.Code == code))));
        services.AddSingleton<AuthenticationStateProvider>(new FixedAuthenticationState(user));
        // The "App." prefix appears in every cookie name the state writes.
        services.AddTenantValidatedUserSessionState(new UserSessionStateOptions { CookiePrefix = "App." });
        // A new provider for each call gives each state its own service instances.
        return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IUserSessionState>();
    }

    [Fact]
    public async Task Member_ChoosesTenantAndStore_StoredInPrefixedCookies()
    {
        var state = SessionState(Member());

        // GLOBEX is the principal's second organization, so choosing it is allowed, and
        // globex-archive is one of its stores.
        await state.SetActiveTenant("GLOBEX");
        await state.SetActiveDataStore("globex-archive");

        Assert.Equal("GLOBEX", await state.GetActiveTenantCode());
        Assert.Equal("globex-archive", await state.GetActiveDataStoreName());
        Assert.Equal("GLOBEX", _jar.Cookies["App.SelectedTenantCode"]);
        Assert.Equal("globex-archive", _jar.Cookies["App.SelectedDataStoreName"]);
    }

    [Fact]
    public async Task NonMemberTenantCookie_IsResetToOwnTenant()
    {
        // A tenant cookie naming INITECH, a tenant the principal does not belong to.
        _jar.Cookies["App.SelectedTenantCode"] = "INITECH";
        var state = SessionState(Member());

        // The read falls back to ACME, the first organization claim, rewrites the cookie to ACME,
        // and logs the rejected code.
        Assert.Equal("ACME", await state.GetActiveTenantCode());
        Assert.Equal("ACME", _jar.Cookies["App.SelectedTenantCode"]);
        Assert.Contains(_errorLogger.Entries, entry => entry.Contains("'INITECH' is not one of principal"));
    }

    [Fact]
    public async Task UnregisteredStoreCookies_AreResetToTenantsRegisteredStore()
    {
        // The tenant is valid, but both store cookies name GLOBEX stores that ACME does not
        // register.
        _jar.Cookies["App.SelectedTenantCode"] = "ACME";
        _jar.Cookies["App.SelectedDataStoreName"] = "globex-main";
        _jar.Cookies["App.SelectedSecondaryDataStoreName"] = "globex-archive";
        var state = SessionState(Member());

        // The primary and secondary reads both fall back to acme-main, ACME's only store, and both
        // cookies are rewritten to it.
        Assert.Equal("acme-main", await state.GetActiveDataStoreName());
        Assert.Equal("acme-main", await state.GetActiveSecondaryDataStoreName());
        Assert.Equal("acme-main", _jar.Cookies["App.SelectedDataStoreName"]);
        Assert.Equal("acme-main", _jar.Cookies["App.SelectedSecondaryDataStoreName"]);
    }

    [Fact]
    public async Task Setters_IgnoreNonMemberTenantAndUnregisteredStore()
    {
        _jar.Cookies["App.SelectedTenantCode"] = "ACME";
        _jar.Cookies["App.SelectedDataStoreName"] = "acme-main";
        var state = SessionState(Member());

        // INITECH is not a membership and globex-main is not an ACME store, so all three calls
        // leave the cookies as they were and create no secondary cookie.
        await state.SetActiveTenant("INITECH");
        await state.SetActiveDataStore("globex-main");
        await state.SetActiveSecondaryDataStore("globex-main");

        Assert.Equal("ACME", _jar.Cookies["App.SelectedTenantCode"]);
        Assert.Equal("acme-main", _jar.Cookies["App.SelectedDataStoreName"]);
        Assert.False(_jar.Cookies.ContainsKey("App.SelectedSecondaryDataStoreName"));
    }

    [Fact]
    public async Task NoPrincipal_WritesPassAndReadsAreEmpty()
    {
        var state = SessionState(Anonymous);

        // With no principal, the setters write without checking the tenant.
        await state.SetActiveTenant("INITECH");
        await state.SetActiveDataStore("initech-main");

        Assert.Equal("INITECH", _jar.Cookies["App.SelectedTenantCode"]);
        // Although the cookie holds INITECH, the getters give empty strings, not null, for the
        // anonymous principal.
        Assert.Equal("", await state.GetActiveTenantCode());
        Assert.Equal("", await state.GetActiveDataStoreName());
    }

    [Fact]
    public async Task FailedCatalogLookup_LeavesNoStoreRegistered()
    {
        _jar.Cookies["App.SelectedTenantCode"] = "ACME";
        _jar.Cookies["App.SelectedDataStoreName"] = "acme-main";
        // Every catalog lookup throws, so the state cannot learn ACME's stores.
        var state = SessionState(Member(), _ => throw new TimeoutException("catalog down"));

        // After this call and the read below, the store cookie is gone, the read gives an empty
        // string, and the failure is logged with the tenant code.
        await state.SetActiveDataStore("acme-main");

        Assert.Equal("", await state.GetActiveDataStoreName());
        Assert.False(_jar.Cookies.ContainsKey("App.SelectedDataStoreName"));
        Assert.Contains(_errorLogger.Entries, entry => entry.Contains("could not load tenant 'ACME'"));
    }

    [Fact]
    public async Task UserInfo_ComesFromEitherClaimShape()
    {
        // This principal uses the long ClaimTypes URIs, and its user name ada comes from Member's
        // Name claim.
        var longNames = await SessionState(Member(
            new Claim(ClaimTypes.NameIdentifier, "u-1"), new Claim(ClaimTypes.Email, "ada@example.test"),
            new Claim(ClaimTypes.GivenName, "Ada"), new Claim(ClaimTypes.Surname, "Lovelace"))).GetActiveUserInfo();
        // This principal uses the short OpenID Connect claim names, with preferred_username as the
        // user name and sub as the id.
        var shortNames = await SessionState(new ClaimsPrincipal(new ClaimsIdentity(
            [new Claim("sub", "u-2"), new Claim("preferred_username", "grace"), new Claim("email", "grace@example.test"),
             new Claim("given_name", "Grace"), new Claim("family_name", "Hopper")], "Test"))).GetActiveUserInfo();
        // An anonymous principal still gives a UserInfo, with Username null.
        var anonymous = await SessionState(Anonymous).GetActiveUserInfo();

        Assert.Equal(("u-1", "ada", "ada@example.test", "Ada", "Lovelace"),
            (longNames.UserID, longNames.Username, longNames.Email, longNames.FirstName, longNames.LastName));
        Assert.Equal(("u-2", "grace", "grace@example.test", "Grace", "Hopper"),
            (shortNames.UserID, shortNames.Username, shortNames.Email, shortNames.FirstName, shortNames.LastName));
        Assert.Null(anonymous.Username);
    }

    [Fact]
    public async Task CookieHandler_UsesHttpCookiesWhenJsInteropThrows()
    {
        // JS interop throws as it does in a prerender, so the handler has to work through the HTTP
        // request and response.
        _jar.Broken = true;
        // Cookie values are URL-encoded in the header, so %20 reads back as a space.
        _httpContext.Request.Headers.Cookie = "App.Theme=dark%20blue";
        var handler = new CookieHandler(_jar, new HttpContextAccessor { HttpContext = _httpContext }, _errorLogger);

        Assert.Equal("dark blue", await handler.GetCookieValue("App.Theme"));
        // The third argument, true, shows up as the secure attribute of the cookie.
        await handler.SetCookieValue("App.Theme", "light grey", true);
        await handler.DeleteCookie("App.Old");

        var setCookies = _httpContext.Response.Headers.SetCookie.ToArray();
        // The value is encoded again on the way out, with the space written as %20.
        Assert.Contains(setCookies, cookie => cookie!.StartsWith("App.Theme=light%20grey;") && cookie.Contains("secure"));
        // A deleted cookie is written with an empty value and an expiry in 1970.
        Assert.Contains(setCookies, cookie => cookie!.StartsWith("App.Old=;") && cookie.Contains("1970"));
    }

    [Fact]
    public async Task CookieHandler_SkipsWriteWhenResponseHasStarted()
    {
        _jar.Broken = true;
        // Once the response has started, no Set-Cookie header can be added. The handler logs an
        // error and does not throw.
        _httpContext.Features.Set<IHttpResponseFeature>(new StartedResponse());
        var handler = new CookieHandler(_jar, new HttpContextAccessor { HttpContext = _httpContext }, _errorLogger);

        await handler.SetCookieValue("App.Theme", "dark", true);

        Assert.Equal(0, _httpContext.Response.Headers.SetCookie.Count);
        Assert.Contains(_errorLogger.Entries, entry => entry.Contains("cannot set cookie 'App.Theme'"));
    }

    [Fact]
    public async Task BlazoredUserInfoCookie_ReadsBackWhatWasWritten_EmptyOrBrokenGivesEmpty()
    {
        // Built directly, with no principal or catalog. Its user info is kept in a single cookie
        // named UserInfo, with no prefix.
        var state = new BlazoredUserSessionState(_jar, new HttpContextAccessor { HttpContext = _httpContext }, _errorLogger);

        // Before anything is written the cookie is absent, and the read gives an empty UserInfo,
        // not null.
        var empty = await state.GetActiveUserInfo();
        await state.SetActiveUserInfo(new UserInfo { UserID = "u-1", Username = "ada", Email = "ada@example.test" });
        var written = await state.GetActiveUserInfo();
        // A cookie that is not valid JSON also reads as an empty UserInfo instead of throwing.
        _jar.Cookies["UserInfo"] = "{broken";
        var broken = await state.GetActiveUserInfo();

        Assert.Null(empty.Username);
        Assert.Equal(("u-1", "ada", "ada@example.test"), (written.UserID, written.Username, written.Email));
        Assert.Null(broken.Username);
    }
}
