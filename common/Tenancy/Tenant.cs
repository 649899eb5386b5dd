namespace TELTATRO.Common.Tenancy;

public class Tenant
{
    public string Code { get; set; } = string.Empty;

    public Dictionary<string, DataStoreConfiguration> DataStoreConfigurations { get; set; } = [];
}

public class DataStoreConfiguration
{
    public string Name { get; set; } = string.Empty;
}

public interface ITenantCatalog
{
    /// <summary>
    /// Null when no tenant has that code.
    /// </summary>
    Task<Tenant?> GetTenantByCode(string tenantCode);
}
