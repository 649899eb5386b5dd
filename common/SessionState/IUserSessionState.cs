/*
 * Reads and changes one user's session choices: the active tenant, a primary data store and an
 * optional secondary one, key/value user properties, and the user's info. Every member is
 * asynchronous. Each choice can be set either from its object or from its code or name, and the
 * secondary store can be switched off on its own.
 */
using TELTATRO.Common.Identity;
using TELTATRO.Common.Tenancy;

namespace TELTATRO.Common.SessionState;

/// <summary>
/// The signed-in user's session: the active tenant, data stores, user info and user properties.
/// </summary>
public interface IUserSessionState
{
    Task<string?> GetActiveTenantCode();
    Task<string?> GetActiveDataStoreName();
    Task<string?> GetActiveSecondaryDataStoreName();
    Task<string?> GetUserPropertyValue(string keyName);
    Task SetActiveTenant(Tenant tenant);
    Task SetActiveTenant(string tenantCode);
    Task SetActiveDataStore(DataStoreConfiguration dataStoreConfiguration);
    Task SetActiveDataStore(string dataStoreName);
    Task SetActiveSecondaryDataStore(DataStoreConfiguration secondaryDataStore);
    Task SetActiveSecondaryDataStore(string secondaryDataStoreName);
    Task DeactivateSecondaryDataStore();
    Task SetUserPropertyValue(string keyName, string value);
    Task DeleteUserProperty(string keyName);
    Task<UserInfo> GetActiveUserInfo();
    Task SetActiveUserInfo(UserInfo userInfo);
}
