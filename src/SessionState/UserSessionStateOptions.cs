namespace TELTATRO.WebInfrastructure.SessionState;

/// <summary>
/// Platform-level defaults for the shared Blazor
/// <c>BlazoredUserSessionState</c> wrapper.
/// </summary>
public sealed class UserSessionStateOptions
{
    /// <summary>
    /// Prepended to every cookie name written/read by the Blazor session
    /// state service (e.g. <c>CookiePrefix = "App."</c> ->
    /// <c>"App.SelectedTenantCode"</c>). An empty string (the default)
    /// means plain, unprefixed cookie names.
    /// </summary>
    public string CookiePrefix { get; init; } = string.Empty;
}
