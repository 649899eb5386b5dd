/*
 * Keeps a user's session selections in browser cookies: the active tenant code, the data store
 * names, arbitrary user properties and serialized user info. All reads and writes go through a
 * CookieHandler, which tries JavaScript interop first and falls back to the HTTP context. Every
 * cookie name passes through Key, which prepends the configured prefix, so one logical name maps
 * to a distinct cookie per prefix. Tenant and data store setters mark their cookies essential,
 * while user properties and user info do not; that flag only reaches the cookie on the HTTP
 * fallback path.
 */
using System;
using System.Threading.Tasks;
using TELTATRO.Common.Identity;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.Common.Tenancy;
using Microsoft.AspNetCore.Http;
using Microsoft.JSInterop;
using Newtonsoft.Json;

namespace TELTATRO.WebInfrastructure.SessionState
{
    public class BlazoredUserSessionState : Common.SessionState.IUserSessionState
    {
        private readonly CookieHandler _cookieHandler;
        private readonly IErrorLogger _errorLogger;
        /// <summary>
        /// Empty when no options or no CookiePrefix is given, which leaves cookie names unprefixed.
        /// </summary>
        private readonly string _cookiePrefix;

        public BlazoredUserSessionState(
            IJSRuntime jsRuntime,
            IHttpContextAccessor httpContextAccessor,
            IErrorLogger errorLogger,
            UserSessionStateOptions? options = null)
        {
            _errorLogger = errorLogger;
            _cookieHandler = new CookieHandler(jsRuntime, httpContextAccessor, errorLogger);
            _cookiePrefix = options?.CookiePrefix ?? string.Empty;
        }

        /// <summary>
        /// With prefix "App1_", Key("UserInfo") yields "App1_UserInfo".
        /// </summary>
        private string Key(string name) => _cookiePrefix + name;

        public async Task<string> GetActiveTenantCode()
        {
            // On the fallback path this returns null when the request carries no such cookie.
            return await _cookieHandler.GetCookieValue(Key("SelectedTenantCode"));
        }

        public async Task<string> GetActiveDataStoreName()
        {
            return await _cookieHandler.GetCookieValue(Key("SelectedDataStoreName"));
        }

        public async Task<string> GetActiveSecondaryDataStoreName()
        {
            return await _cookieHandler.GetCookieValue(Key("SelectedSecondaryDataStoreName"));
        }

        /// <summary>
        /// keyName is prefixed the same way as the fixed keys, so a property named
        /// "SelectedTenantCode" would read the tenant cookie.
        /// </summary>
        public async Task<string> GetUserPropertyValue(string keyName)
        {
            return await _cookieHandler.GetCookieValue(Key(keyName));
        }

        public async Task SetActiveTenant(Tenant tenant)
        {
            // Stores only the tenant's Code, marked essential, under the same key
            // GetActiveTenantCode reads.
            await _cookieHandler.SetCookieValue(Key("SelectedTenantCode"), tenant.Code, true);
        }

        public async Task SetActiveTenant(string tenantCode)
        {
            await _cookieHandler.SetCookieValue(Key("SelectedTenantCode"), tenantCode, true);
        }

        public async Task SetActiveDataStore(DataStoreConfiguration dataStoreConfiguration)
        {
            await _cookieHandler.SetCookieValue(Key("SelectedDataStoreName"), dataStoreConfiguration.Name, true);
        }

        public async Task SetActiveDataStore(string dataStoreName)
        {
            await _cookieHandler.SetCookieValue(Key("SelectedDataStoreName"), dataStoreName, true);
        }

        public async Task SetActiveSecondaryDataStore(DataStoreConfiguration secondaryDataStore)
        {
            await _cookieHandler.SetCookieValue(Key("SelectedSecondaryDataStoreName"), secondaryDataStore.Name, true);
        }

        public async Task SetActiveSecondaryDataStore(string secondaryDataStoreName)
        {
            await _cookieHandler.SetCookieValue(Key("SelectedSecondaryDataStoreName"), secondaryDataStoreName, true);
        }

        /// <summary>
        /// Deletes two keys one after the other through DeleteUserProperty, so both are prefixed.
        /// If the first delete throws, the second is not attempted.
        /// </summary>
        public async Task DeactivateSecondaryDataStore()
        {
            await DeleteUserProperty("SelectedSecondaryCatalogName");
            await DeleteUserProperty("SelectedSecondaryDataStoreName");
        }

        public async Task SetUserPropertyValue(string keyName, string value)
        {
            // Not marked essential, unlike the tenant and data store cookies.
            await _cookieHandler.SetCookieValue(Key(keyName), value, false);
        }

        public async Task DeleteUserProperty(string keyName)
        {
            await _cookieHandler.DeleteCookie(Key(keyName));
        }

        public async Task<UserInfo> GetActiveUserInfo()
        {
            // The cookie read is inside the try. A read failure rethrown by CookieHandler is
            // therefore logged and turned into an empty UserInfo, just like malformed JSON.
            try
            {
                var userInfoCookie = await _cookieHandler.GetCookieValue(Key("UserInfo"));

                if (string.IsNullOrEmpty(userInfoCookie))
                {
                    // A missing or empty cookie is logged as an error rather than treated as a
                    // normal anonymous state.
                    _errorLogger.AddToErrorLog("UserInfo cookie is null or empty.");
                    return new UserInfo();
                }

                var userInfo = JsonConvert.DeserializeObject<UserInfo>(userInfoCookie);
                // Deserializing the JSON text "null" gives null, which is replaced with an empty
                // UserInfo.
                return userInfo ?? new UserInfo();
            }
            catch (Exception ex)
            {
                _errorLogger.AddToErrorLog($"Error deserializing UserInfo: {ex.GetBestRelevantMessage()}");
                // Return an empty UserInfo object in case of error
                return new UserInfo();
            }
        }

        public async Task SetActiveUserInfo(UserInfo userInfo)
        {
            // Written as JSON via ToJson and read back with JsonConvert in GetActiveUserInfo.
            await _cookieHandler.SetCookieValue(Key("UserInfo"), userInfo.ToJson(), false);
        }
    }
}
