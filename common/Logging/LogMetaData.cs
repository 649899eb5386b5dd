namespace TELTATRO.Common.Logging;

/// <summary>
/// What an entry is about: the tenant it concerns, empty for none.
/// </summary>
public sealed record LogMetaData(string TenantCode)
{
    public static LogMetaData None { get; } = new(string.Empty);

    public static LogMetaData Create(string tenantCode) => new(tenantCode);
}
