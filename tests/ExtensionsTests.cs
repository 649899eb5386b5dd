/*
 * Tests two extension methods. TryGetQueryString is read against a fixed page URL through a
 * minimal NavigationManager, and ObjectToJsonHtmlString is checked for how it escapes its JSON for
 * JavaScript and HTML.
 */
using Microsoft.AspNetCore.Components;
using TELTATRO.WebInfrastructure.Extensions;

namespace TELTATRO.WebInfrastructure.Tests;

public class ExtensionsTests
{
    private sealed class QueryNavigationManager : NavigationManager
    {
        /// <summary>
        /// Initialize sets the base URI and the current URI, which a NavigationManager needs before
        /// its Uri can be read.
        /// </summary>
        public QueryNavigationManager(string uri) => Initialize("http://localhost/", uri);
    }

    /// <summary>
    /// The URL carries an int, a %20-encoded string and a decimal.
    /// </summary>
    private readonly NavigationManager _navigation = new QueryNavigationManager("http://localhost/page?id=42&name=Ada%20L&price=12.5");

    [Fact]
    public void TryGetQueryString_ReadsIntStringAndDecimal()
    {
        Assert.True(_navigation.TryGetQueryString("id", out int id));
        Assert.Equal(42, id);
        Assert.True(_navigation.TryGetQueryString("name", out string name));
        Assert.Equal("Ada L", name);
        Assert.True(_navigation.TryGetQueryString("price", out decimal price));
        Assert.Equal(decimal.Parse("12.5"), price);
    }

    [Fact]
    public void TryGetQueryString_AbsentKeyOrUnsupportedTypeGivesDefault()
    {
        Assert.False(_navigation.TryGetQueryString("missing", out int missing));
        Assert.Equal(0, missing);
        // A double is not read even though id is present, and a value that does not parse as an
        // int also gives false and 0.
        Assert.False(_navigation.TryGetQueryString("id", out double unsupported));
        Assert.Equal(0d, unsupported);
        Assert.False(_navigation.TryGetQueryString("name", out int notANumber));
        Assert.Equal(0, notANumber);
    }

    [Fact]
    public void ObjectToJsonHtmlString_KeepsPropertyNamesAndEscapesForJavaScriptAndHtml()
    {
        var html = new { FirstName = "O'Neil", Note = "say \"hi\"" }.ObjectToJsonHtmlString().ToString();

        // No raw double quote is left in the HTML output.
        Assert.DoesNotContain("\"", html);
        Assert.Equal("{\\\"FirstName\\\":\\\"O\\u0027Neil\\\",\\\"Note\\\":\\\"say \\\\\\\"hi\\\\\\\"\\\"}", System.Net.WebUtility.HtmlDecode(html));
    }
}
