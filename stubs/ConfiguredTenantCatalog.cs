// Stand-in for the maker's tenant catalog, which the host hands in and which can't be had here:
// the tenants and their data stores are read from the "Tenants" section of the host's settings.
using Microsoft.Extensions.Configuration;
using TELTATRO.Common.Tenancy;

namespace TELTATRO.WebInfrastructure.Stubs;

public sealed class ConfiguredTenantCatalog(IConfiguration configuration) : ITenantCatalog
{
    private readonly List<Tenant> _tenants = configuration.GetSection("Tenants").Get<List<Tenant>>() ?? [];

    /// <summary>
    /// Null for an unknown code.
    /// </summary>
    public Task<Tenant?> GetTenantByCode(string tenantCode) =>
        Task.FromResult(_tenants.FirstOrDefault(t => string.Equals(t.Code, tenantCode, StringComparison.OrdinalIgnoreCase)));
}
