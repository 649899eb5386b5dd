/*
 * Reads, writes and deletes cookies by calling the browser functions getCookie, setCookie and
 * deleteCookie over JavaScript interop. When interop throws, as it does while no browser
 * connection exists, it falls back to the current HTTP request or response. Each method follows
 * the same path: interop first, then the HTTP context if one is present, otherwise the error is
 * logged and rethrown. Writes and deletes on the fallback path are skipped with a warning once the
 * response has started, so callers may get a silent no-op.
 */
using TELTATRO.Common.Logging;
using Microsoft.AspNetCore.Http;
using Microsoft.JSInterop;

namespace TELTATRO.WebInfrastructure.SessionState
{
    public class CookieHandler
    {
        private readonly IJSRuntime _jsRuntime;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IErrorLogger _errorLogger;

        public CookieHandler(
            IJSRuntime jsRuntime,
            IHttpContextAccessor httpContextAccessor,
            IErrorLogger errorLogger)
        {
            _jsRuntime = jsRuntime;
            _httpContextAccessor = httpContextAccessor;
            _errorLogger = errorLogger;
        }

        /// <summary>
        /// On the fallback path this returns request.Cookies[key], which is null when the request
        /// has no such cookie.
        /// </summary>
        public async Task<string?> GetCookieValue(string key)
        {
            try
            {
                return await _jsRuntime.InvokeAsync<string>("getCookie", key);
            }
            catch (Exception ex)
            {
                // The null-conditional chain tolerates a missing accessor as well as a missing
                // HttpContext; either one leads to logging and a rethrow.
                var request = _httpContextAccessor?.HttpContext?.Request;
                if (request != null)
                {
                    return request.Cookies[key];
                }

                _errorLogger.AddToErrorLog(ex);
                // The bare throw keeps the original interop exception and its stack trace.
                throw;
            }
        }

        /// <summary>
        /// isEssential is used only by the HTTP fallback; the interop call passes just the key, the
        /// value and 365 to setCookie.
        /// </summary>
        public async Task SetCookieValue(string key, string value, bool isEssential)
        {
            try
            {
                await _jsRuntime.InvokeVoidAsync("setCookie", key, value, 365);
                return;
            }
            catch (Exception ex)
            {
                var response = _httpContextAccessor?.HttpContext?.Response;
                if (response != null)
                {
                    // Headers cannot change once the response has started, so appending a cookie
                    // at that point would throw.
                    if (response.HasStarted)
                    {
                        _errorLogger.AddWarningToErrorLog(
                            $"CookieHandler: cannot set cookie '{key}' — JS interop is unavailable (prerender?) and the HTTP response has already started, " +
                            "so headers are sealed. The value was NOT persisted on this pass; retry from an interactive-render lifecycle method (e.g. OnAfterRenderAsync).");
                        return; // soft skip — do NOT create a session value we can't persist
                    }

                    // The fallback cookie is Secure, so browsers send it only over HTTPS, and it
                    // expires one year from now in UTC.
                    response.Cookies.Append(key, value, new CookieOptions
                    {
                        IsEssential = isEssential,
                        Expires = DateTimeOffset.UtcNow.AddYears(1),
                        Secure = true
                    });
                    return;
                }

                _errorLogger.AddToErrorLog(ex);
                throw;
            }
        }

        /// <summary>
        /// Mirrors SetCookieValue: interop first, then response.Cookies.Delete if the response has
        /// not started, otherwise a warning and an early return.
        /// </summary>
        public async Task DeleteCookie(string key)
        {
            try
            {
                await _jsRuntime.InvokeVoidAsync("deleteCookie", key);
            }
            catch (Exception ex)
            {
                var response = _httpContextAccessor?.HttpContext?.Response;
                if (response != null)
                {
                    if (response.HasStarted)
                    {
                        _errorLogger.AddWarningToErrorLog(
                            $"CookieHandler: cannot delete cookie '{key}' — JS interop is unavailable (prerender?) and the HTTP response has already started, " +
                            "so headers are sealed. The cookie was NOT deleted on this pass; retry from an interactive-render lifecycle method (e.g. OnAfterRenderAsync).");
                        return;
                    }

                    response.Cookies.Delete(key);
                    return;
                }

                _errorLogger.AddToErrorLog(ex);
                throw;
            }
        }
    }
}
