using System.Web;
using Microsoft.AspNetCore.Html;
using Newtonsoft.Json;

namespace TELTATRO.WebInfrastructure.Extensions
{
    /// <summary>
    /// Helper extension method that converts an arbitrary object to HtmlString
    /// </summary>
    public static class ObjectToHtmlJsonConverters
    {
        /// <summary>
        /// Converts the provided object to an html safe whole or attribute value
        /// Using Newtonsoft.Json since System.Text.Json would use camelCase for property names and we need TagHelper properties (which are PascalCase) to serialize Json using Newtonsoft.
        /// </summary>
        /// <param name="obj">The object that will gets converted to a Json Html Encoded HtmlString</param>
        public static IHtmlContent ObjectToJsonHtmlString(this object obj)
        {
            // Newtonsoft keeps property names as declared. The JSON is escaped as a JavaScript
            // string body without surrounding quotes, then HTML-encoded so its quotes cannot end an
            // attribute; HtmlString stops Razor from HTML-encoding it again.
            return new HtmlString(HttpUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(JsonConvert.SerializeObject(obj))));
        }
    }
}
