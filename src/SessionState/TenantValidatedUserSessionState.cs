using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using TELTATRO.Common.Logging;
using TELTATRO.Common.SessionState;
using TELTATRO.Common.Tenancy;
using TELTATRO.Identity.Client.Tenancy;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;

namespace TELTATRO.WebInfrastructure.SessionState
{
    /// <summary>
    /// Decorator over any <see cref="IUserSessionState"/> (typically a cookie-
    /// backed instance wrapped in identity-derivation) that re-validates the
    /// active tenant code and data store name against the authenticated
    /// principal's own id_token claims before returning them. If the stored
    /// values are not authorized for the principal — e.g. tampered after
    /// issuance — resets to the principal's own tenant/store rather than
    /// trusting the cookie.
    /// </summary>
    public class TenantValidatedUserSessionState : IUserSessionState
    {
        private readonly IUserSessionState _inner;
        private readonly AuthenticationStateProvider _authenticationStateProvider;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ITenantCatalog _tenantCatalog;
        private readonly IErrorLogger _errorLogger;

        // One catalog lookup per tenant code for the lifetime of this instance.
        private readonly Dictionary<string, Task<Tenant>> _tenantCache =
            new(StringComparer.OrdinalIgnoreCase);

        public TenantValidatedUserSessionState(
            IUserSessionState inner,
            AuthenticationStateProvider authenticationStateProvider,
            IHttpContextAccessor httpContextAccessor,
            ITenantCatalog tenantCatalog,
            IErrorLogger errorLogger)
        {
            _inner = inner;
            _authenticationStateProvider = authenticationStateProvider;
            _httpContextAccessor = httpContextAccessor;
            _tenantCatalog = tenantCatalog;
            _errorLogger = errorLogger;
        }

        /// <inheritdoc />
        public async Task<string> GetActiveTenantCode()
        {
            // With no authenticated principal nothing is validated and the tenant reads as empty,
            // even when a value is stored.
            var principal = await GetPrincipal();
            if (principal == null)
            {
                return string.Empty;
            }

            var storedTenantCode = await _inner.GetActiveTenantCode();
            // An empty stored code is returned as empty and never reset; only a non-empty code
            // that fails the membership check is replaced.
            if (string.IsNullOrEmpty(storedTenantCode))
            {
                return string.Empty;
            }

            if (principal.IsMemberOf(storedTenantCode))
            {
                return storedTenantCode;
            }

            // Rewrites the stored tenant and returns the replacement, so the caller already gets
            // the principal's own tenant from this call.
            return await SelfHealTenantCode(principal, storedTenantCode);
        }

        /// <inheritdoc />
        public async Task<string> GetActiveDataStoreName()
        {
            // Order matters: resolve/validate the principal's own tenant first
            // (which also deletes a tampered SelectedTenantCode cookie), *then*
            // read the raw stored store — so the store lookup is scoped to the
            // same, validated tenant context.
            var tenantCode = await GetActiveTenantCode();
            // Without a validated tenant no store is reported, whatever the inner state holds.
            if (string.IsNullOrEmpty(tenantCode))
            {
                return string.Empty;
            }

            var storedStoreName = await _inner.GetActiveDataStoreName();
            if (string.IsNullOrEmpty(storedStoreName))
            {
                return string.Empty;
            }

            // Store names match case-insensitively against the tenant's configurations. A tenant
            // the catalog failed to load has none, so any stored name counts as unregistered.
            if (await IsStoreRegisteredToTenant(tenantCode, storedStoreName))
            {
                return storedStoreName;
            }

            // The property name passed here is the one deleted, so the primary and secondary
            // stores each clear only their own value.
            return await SelfHealDataStoreName(
                tenantCode, storedStoreName, "SelectedDataStoreName",
                store => _inner.SetActiveDataStore(store));
        }

        /// <inheritdoc />
        public async Task<string> GetActiveSecondaryDataStoreName()
        {
            var tenantCode = await GetActiveTenantCode();
            if (string.IsNullOrEmpty(tenantCode))
            {
                return string.Empty;
            }

            var storedStoreName = await _inner.GetActiveSecondaryDataStoreName();
            if (string.IsNullOrEmpty(storedStoreName))
            {
                return string.Empty;
            }

            if (await IsStoreRegisteredToTenant(tenantCode, storedStoreName))
            {
                return storedStoreName;
            }

            // Same checks as the primary store, against the same validated tenant; only the
            // deleted property and the setter differ.
            return await SelfHealDataStoreName(
                tenantCode, storedStoreName, "SelectedSecondaryDataStoreName",
                store => _inner.SetActiveSecondaryDataStore(store));
        }

        /// <inheritdoc />
        public Task<string> GetUserPropertyValue(string keyName) =>
            _inner.GetUserPropertyValue(keyName);

        /// <inheritdoc />
        public Task<TELTATRO.Common.Identity.UserInfo> GetActiveUserInfo() =>
            _inner.GetActiveUserInfo();

        /// <inheritdoc />
        public Task SetActiveTenant(Tenant tenant) => SetActiveTenant(tenant.Code);

        /// <inheritdoc />
        public async Task SetActiveTenant(string tenantCode)
        {
            // A write made while no principal is resolvable yet is a seed-time
            // write and is allowed through; once a principal resolves, the
            // tenant switch is validated against its memberships.
            var principal = await GetPrincipal();
            if (principal == null)
            {
                _errorLogger.AddToSystemLog(
                    $"TenantValidatedUserSessionState: seeding SetActiveTenant('{tenantCode}') — no principal resolvable yet (seed-time write, allowed through).",
                    LogMetaData.Create(tenantCode ?? string.Empty));
                await _inner.SetActiveTenant(tenantCode);
                return;
            }

            // A rejected switch is logged and dropped without an exception, so the caller cannot
            // tell from the return whether the write took effect.
            if (string.IsNullOrEmpty(tenantCode) || !principal.IsMemberOf(tenantCode))
            {
                _errorLogger.AddWarningToErrorLog(
                    $"TenantValidatedUserSessionState: rejected SetActiveTenant('{tenantCode}') — principal '{principal.Identity?.Name}' is not a member of that tenant.",
                    LogMetaData.Create(tenantCode ?? string.Empty));
                return;
            }

            await _inner.SetActiveTenant(tenantCode);
        }

        /// <inheritdoc />
        public Task SetActiveDataStore(DataStoreConfiguration dataStoreConfiguration) =>
            SetActiveDataStore(dataStoreConfiguration.Name);

        /// <inheritdoc />
        public async Task SetActiveDataStore(string dataStoreName)
        {
            // A seed-time write has no principal to validate against and is
            // allowed through. Once a user is signed in, GetPrincipal resolves
            // and validation applies.
            if (await GetPrincipal() == null)
            {
                _errorLogger.AddToSystemLog(
                    $"TenantValidatedUserSessionState: seeding SetActiveDataStore('{dataStoreName}') — no principal resolvable yet (seed-time write, allowed through).",
                    LogMetaData.None);
                await _inner.SetActiveDataStore(dataStoreName);
                return;
            }

            // Reading the tenant here may itself reset a tampered tenant before the store is
            // checked against it.
            var tenantCode = await GetActiveTenantCode();
            if (string.IsNullOrEmpty(tenantCode) || !await IsStoreRegisteredToTenant(tenantCode, dataStoreName))
            {
                _errorLogger.AddWarningToErrorLog(
                    $"TenantValidatedUserSessionState: rejected SetActiveDataStore('{dataStoreName}') — not registered to active tenant '{tenantCode}'.",
                    LogMetaData.Create(tenantCode));
                // As with tenants, a rejected store write returns silently.
                return;
            }

            await _inner.SetActiveDataStore(dataStoreName);
        }

        /// <inheritdoc />
        public Task SetActiveSecondaryDataStore(DataStoreConfiguration secondaryDataStore) =>
            SetActiveSecondaryDataStore(secondaryDataStore.Name);

        /// <inheritdoc />
        public async Task SetActiveSecondaryDataStore(string secondaryDataStoreName)
        {
            // A seed-time write has no principal to validate against and is
            // allowed through. Once a user is signed in, GetPrincipal resolves
            // and validation applies.
            if (await GetPrincipal() == null)
            {
                _errorLogger.AddToSystemLog(
                    $"TenantValidatedUserSessionState: seeding SetActiveSecondaryDataStore('{secondaryDataStoreName}') — no principal resolvable yet (seed-time write, allowed through).",
                    LogMetaData.None);
                await _inner.SetActiveSecondaryDataStore(secondaryDataStoreName);
                return;
            }

            var tenantCode = await GetActiveTenantCode();
            if (string.IsNullOrEmpty(tenantCode) || !await IsStoreRegisteredToTenant(tenantCode, secondaryDataStoreName))
            {
                _errorLogger.AddWarningToErrorLog(
                    $"TenantValidatedUserSessionState: rejected SetActiveSecondaryDataStore('{secondaryDataStoreName}') — not registered to active tenant '{tenantCode}'.",
                    LogMetaData.Create(tenantCode));
                return;
            }

            await _inner.SetActiveSecondaryDataStore(secondaryDataStoreName);
        }

        /// <inheritdoc />
        public Task DeactivateSecondaryDataStore() =>
            _inner.DeactivateSecondaryDataStore();

        /// <inheritdoc />
        public Task SetUserPropertyValue(string keyName, string value) =>
            _inner.SetUserPropertyValue(keyName, value);

        /// <inheritdoc />
        public Task DeleteUserProperty(string keyName) =>
            _inner.DeleteUserProperty(keyName);

        /// <inheritdoc />
        public Task SetActiveUserInfo(TELTATRO.Common.Identity.UserInfo userInfo) =>
            _inner.SetActiveUserInfo(userInfo);

        /// <summary>
        /// Resolves the authenticated principal. Skips unauthenticated candidates
        /// and falls back to the HTTP context user when no valid Blazor
        /// authentication state is available — e.g. inside a Razor Pages
        /// view/tag-helper/layout of a request where no Blazor circuit is bound
        /// (<see cref="AuthenticationState"/> resolution otherwise surfaces as an
        /// InvalidOperationException swallowed here).
        /// </summary>
        private async Task<ClaimsPrincipal> GetPrincipal()
        {
            try
            {
                // An authenticated Blazor user wins. An unauthenticated one falls through to the
                // HTTP context rather than being returned.
                var user = (await _authenticationStateProvider.GetAuthenticationStateAsync())?.User;
                if (user?.Identity?.IsAuthenticated == true)
                {
                    return user;
                }
            }
            catch (InvalidOperationException)
            {
                // No Blazor authentication state for this request.
            }

            // HttpContext is null when no request is in flight, and then there is no principal.
            var httpContextUser = _httpContextAccessor.HttpContext?.User;
            return httpContextUser?.Identity?.IsAuthenticated == true ? httpContextUser : null;
        }

        /// <summary>
        /// Stored tenant code is no longer one of the principal's memberships
        /// (cookie tampered after issuance) — discard it and reset to the
        /// principal's own tenant, logging the incident.
        /// </summary>
        private async Task<string> SelfHealTenantCode(
            ClaimsPrincipal principal, string tamperedTenantCode)
        {
            // The memberships are joined only for the log message.
            var memberships = string.Join(",", principal.GetOrganizations().Select(o => o.Name));
            _errorLogger.AddWarningToErrorLog(
                $"TenantValidatedUserSessionState: session tenant '{tamperedTenantCode}' is not one of principal '{principal.Identity?.Name}''s memberships ({memberships}) — likely cookie tampering. Resetting to the principal's own tenant.",
                LogMetaData.Create(tamperedTenantCode));

            // The tampered value is deleted first, so it is gone even when the principal has no
            // tenant to fall back to.
            await _inner.DeleteUserProperty("SelectedTenantCode");

            // The principal's own tenant is the first organization it lists.
            var ownTenant = principal.GetOrganizations().FirstOrDefault();
            if (ownTenant == null || string.IsNullOrEmpty(ownTenant.Name))
            {
                return string.Empty;
            }

            await _inner.SetActiveTenant(ownTenant.Name);
            return ownTenant.Name;
        }

        private async Task<string> SelfHealDataStoreName(
            string tenantCode,
            string tamperedStoreName,
            string cookiePropertyName,
            Func<string, Task> setActiveStore)
        {
            _errorLogger.AddWarningToErrorLog(
                $"TenantValidatedUserSessionState: session data store '{tamperedStoreName}' is not registered to active tenant '{tenantCode}' — likely cookie tampering. Resetting to the tenant's registered store.",
                LogMetaData.Create(tenantCode));

            await _inner.DeleteUserProperty(cookiePropertyName);

            // The fallback is whichever configuration the tenant's dictionary yields first.
            var registeredStore = await GetDefaultRegisteredStore(tenantCode);
            if (registeredStore == null)
            {
                return string.Empty;
            }

            // The callback targets the inner state directly, so the replacement skips this class's
            // validation and cannot loop back into self-healing.
            await setActiveStore(registeredStore.Name);
            return registeredStore.Name;
        }

        private async Task<bool> IsStoreRegisteredToTenant(string tenantCode, string storeName)
        {
            var tenant = await GetTenantCached(tenantCode);
            return tenant?.DataStoreConfigurations?.Values
                .Any(ds => ds.Name.Equals(storeName, StringComparison.OrdinalIgnoreCase)) ?? false;
        }

        private async Task<DataStoreConfiguration?> GetDefaultRegisteredStore(string tenantCode)
        {
            var tenant = await GetTenantCached(tenantCode);
            return tenant?.DataStoreConfigurations?.Values.FirstOrDefault();
        }

        private Task<Tenant?> GetTenantCached(string tenantCode)
        {
            // The task is cached rather than its result, so concurrent lookups for one code share
            // a single catalog call. Codes that differ only in case share an entry.
            if (!_tenantCache.TryGetValue(tenantCode, out var task))
            {
                task = FetchTenant(tenantCode);
                _tenantCache[tenantCode] = task;
            }
            return task;
        }

        /// <summary>
        /// A failed lookup is logged and yields null. That null stays cached for this instance's
        /// lifetime, so the tenant has no registered stores until a new scope.
        /// </summary>
        private async Task<Tenant?> FetchTenant(string tenantCode)
        {
            try
            {
                return await _tenantCatalog.GetTenantByCode(tenantCode);
            }
            catch (Exception ex)
            {
                _errorLogger.AddToErrorLog(ex,
                    $"TenantValidatedUserSessionState: could not load tenant '{tenantCode}' from the catalog.",
                    LogMetaData.Create(tenantCode));
                return null;
            }
        }
    }
}
