/*
 * Reads and writes the browser's localStorage through JavaScript interop. Values are kept as the
 * plain text given, so Blazored.LocalStorage's GetItemAsStringAsync reads back the same text.
 */
using Microsoft.JSInterop;

namespace NET6.UI.Helpers
{
    public class LocalStorageHelper
    {
        private readonly IJSRuntime _jsRuntime;

        public LocalStorageHelper(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        public async Task<string> GetLocalStorage(string key)
        {
            return await _jsRuntime.InvokeAsync<string>("localStorage.getItem", key);
        }

        public async Task SetLocalStorage(string key, string value)
        {
            await _jsRuntime.InvokeVoidAsync("localStorage.setItem", key, value);
        }
    }
}
