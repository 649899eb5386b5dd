// The cookie functions that CookieHandler calls through IJSRuntime. Values are percent-encoded as
// ASP.NET Core's cookie API encodes them (Uri.EscapeDataString), so that each side reads what the
// other writes.
function encodeCookieValue(value) {
    return encodeURIComponent(value).replace(/[!'()*]/g, c => '%' + c.charCodeAt(0).toString(16).toUpperCase());
}

function getCookie(name) {
    const prefix = name + '=';
    const cookie = document.cookie.split('; ').find(c => c.startsWith(prefix));
    return cookie === undefined ? null : decodeURIComponent(cookie.substring(prefix.length));
}

function setCookie(name, value, days) {
    const expires = new Date(Date.now() + days * 24 * 60 * 60 * 1000).toUTCString();
    document.cookie = name + '=' + encodeCookieValue(value) + '; expires=' + expires + '; path=/';
}

function deleteCookie(name) {
    document.cookie = name + '=; expires=Thu, 01 Jan 1970 00:00:00 GMT; path=/';
}
