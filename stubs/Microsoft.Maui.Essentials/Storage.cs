// Stand-in for Microsoft.Maui.Essentials' Microsoft.Maui.Storage: Preferences and SecureStorage kept in JSON files under the app-data folder.
using System.Globalization;
using System.Text.Json;
using StandIn;

namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    public static string AppDataDirectory => Directory.CreateDirectory(Phone.AppDataDirectory).FullName;
    public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(Phone.AppDataDirectory, "cache")).FullName;
}

sealed class FileStore(string fileName)
{
    string FilePath => Path.Combine(FileSystem.AppDataDirectory, fileName);

    Dictionary<string, string> Load() => File.Exists(FilePath)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new()
        : new();

    public string Get(string key)
    {
        lock (this) return Load().TryGetValue(key, out var value) ? value : null;
    }

    public void Set(string key, string value)
    {
        lock (this)
        {
            var values = Load();
            if (value == null) values.Remove(key); else values[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }
    }

    public void Clear()
    {
        lock (this) File.Delete(FilePath);
    }
}

public interface IPreferences
{
    T Get<T>(string key, T defaultValue, string sharedName = null);
    void Set<T>(string key, T value, string sharedName = null);
    void Remove(string key, string sharedName = null);
    void Clear(string sharedName = null);
}

public static class Preferences
{
    public static IPreferences Default { get; } = new FilePreferences();

    public static string Get(string key, string defaultValue) => Default.Get(key, defaultValue);
    public static bool Get(string key, bool defaultValue) => Default.Get(key, defaultValue);
    public static int Get(string key, int defaultValue) => Default.Get(key, defaultValue);
    public static DateTime Get(string key, DateTime defaultValue) => Default.Get(key, defaultValue);
    public static void Set(string key, string value) => Default.Set(key, value);
    public static void Set(string key, bool value) => Default.Set(key, value);
    public static void Set(string key, int value) => Default.Set(key, value);
    public static void Set(string key, DateTime value) => Default.Set(key, value);
    public static void Clear() => Default.Clear();

    /// <summary>
    /// The sharedName argument is ignored throughout, so all keys share one file; in MAUI it picks
    /// a separate store.
    /// </summary>
    sealed class FilePreferences : IPreferences
    {
        readonly FileStore _store = new("preferences.json");

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            var text = _store.Get(key);
            if (text == null) return defaultValue;
            try
            {
                return typeof(T) == typeof(DateTime)
                    ? (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                    : (T)Convert.ChangeType(text, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException) { return defaultValue; }
        }

        public void Set<T>(string key, T value, string sharedName = null) => _store.Set(key, value switch
        {
            null => null,
            DateTime date => date.ToString("o", CultureInfo.InvariantCulture),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        });

        public void Remove(string key, string sharedName = null) => _store.Set(key, null);
        public void Clear(string sharedName = null) => _store.Clear();
    }
}

public static class SecureStorage
{
    /// <summary>
    /// Values are written as plain JSON, not encrypted as MAUI's secure storage does.
    /// </summary>
    static readonly FileStore Store = new("securestorage.json");
    public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));
    /// <summary>
    /// A null value removes the key here, where MAUI throws ArgumentNullException.
    /// </summary>
    public static Task SetAsync(string key, string value) { Store.Set(key, value); return Task.CompletedTask; }
    public static void RemoveAll() => Store.Clear();
}
