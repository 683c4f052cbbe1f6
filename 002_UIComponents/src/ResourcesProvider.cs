/*
 * Holds one app-wide ResourceDictionary set through SetResources and looks up typed entries by
 * key. Get returns null until SetResources is called, when the key is absent, or when the value is
 * not a T.
 */
using Microsoft.Maui.Controls;

namespace UI.Components
{
    public static class ResourcesProvider
    {
        private static ResourceDictionary? _resources;

        public static void SetResources(ResourceDictionary resources)
        {
            _resources = resources;
        }

        public static T? Get<T>(string name) where T : class
        {
            return _resources is not null && _resources.TryGetValue(name, out var value) 
                ? value as T 
                : null;
        }
    }
}
