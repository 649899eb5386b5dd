/*
 * Registers session state as a three-layer chain, with PrincipalUserInfoSessionState outermost,
 * TenantValidatedUserSessionState in the middle and the cookie-backed BlazoredUserSessionState
 * innermost, so every call passes through the outer layers before reaching cookies.
 */
using TELTATRO.Common.Logging;
using TELTATRO.Common.SessionState;
using TELTATRO.Common.Tenancy;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.WebInfrastructure.SessionState
{
    /// <summary>
    /// Registers an application's canonical <see cref="IUserSessionState"/>
    /// implementation, wrapped in <see cref="TenantValidatedUserSessionState"/>.
    /// </summary>
    public static class TenantValidatedUserSessionStateExtensions
    {
        /// <summary>
        /// Registers <see cref="IUserSessionState"/> as a Scoped service: a
        /// cookie-backed <c>BlazoredUserSessionState</c> wrapped in
        /// <see cref="TenantValidatedUserSessionState"/>, itself wrapped in
        /// <c>PrincipalUserInfoSessionState</c>.
        /// </summary>
        public static IServiceCollection AddTenantValidatedUserSessionState(
            this IServiceCollection services,
            UserSessionStateOptions? options = null)
        {
            // The options are registered before the factory so that its GetService call finds
            // them; with no argument the defaults leave cookie names unprefixed.
            services.AddSingleton(options ?? new UserSessionStateOptions());
            // Scoped gives one chain per scope, so the validator's tenant lookup cache is shared
            // only within that scope; any GetRequiredService dependency that is not registered
            // makes resolving IUserSessionState throw.
            services.AddScoped<IUserSessionState>(sp => new PrincipalUserInfoSessionState(
                    new TenantValidatedUserSessionState(
                        new BlazoredUserSessionState(
                            sp.GetRequiredService<Microsoft.JSInterop.IJSRuntime>(),
                            sp.GetRequiredService<IHttpContextAccessor>(),
                            sp.GetRequiredService<IErrorLogger>(),
                            sp.GetService<UserSessionStateOptions>()),
                        sp.GetRequiredService<AuthenticationStateProvider>(),
                        sp.GetRequiredService<IHttpContextAccessor>(),
                        sp.GetRequiredService<ITenantCatalog>(),
                        sp.GetRequiredService<IErrorLogger>()),
                    sp.GetRequiredService<AuthenticationStateProvider>()));
            return services;
        }
    }
}
