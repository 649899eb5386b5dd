/*
 * Reads one query-string value from the current absolute URI and converts it to int, string or
 * decimal, reporting success the TryParse way.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;

namespace TELTATRO.WebInfrastructure.Extensions;

/// <summary>
/// Query-string extraction off a Blazor <see cref="NavigationManager"/>.
/// </summary>
public static class NavigationManagerExtensions
{
    public static bool TryGetQueryString<T>(this NavigationManager navManager, string key, out T value)
    {
        var uri = navManager.ToAbsoluteUri(navManager.Uri);

        if (QueryHelpers.ParseQuery(uri.Query).TryGetValue(key, out var valueFromQueryString))
        {
            // A value that fails to parse falls through to checks that cannot match, so
            // "?page=abc" with T=int returns false and value 0.
            if (typeof(T) == typeof(int) && int.TryParse(valueFromQueryString, out var valueAsInt))
            {
                value = (T)(object)valueAsInt;
                return true;
            }

            if (typeof(T) == typeof(string))
            {
                value = (T)(object)valueFromQueryString.ToString();
                return true;
            }

            if (typeof(T) == typeof(decimal) && decimal.TryParse(valueFromQueryString, out var valueAsDecimal))
            {
                value = (T)(object)valueAsDecimal;
                return true;
            }
        }

        // Also reached for a missing key or any T other than int, string or decimal.
        value = default!;
        return false;
    }
}
