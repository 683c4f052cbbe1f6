// Stand-in for Realm: the Realm database the app's cache service opens, keeping objects by type and primary key in a JSON file under the app-data folder.
using System.Collections;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Maui.Storage;

namespace Realms;

public class Realm
{
    static readonly object Sync = new();
    static readonly Dictionary<Type, IList> Objects = new();
    static JsonObject _file;
    static string _filePath;

    static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "default.realm.json");

    Realm() { }

    public static Realm GetInstance() => new();

    public IQueryable<T> All<T>() where T : RealmObject
    {
        // A copy taken now; later changes do not show in it, unlike Realm's live query results.
        lock (Sync) return List<T>().ToList().AsQueryable();
    }

    public T Find<T>(long? primaryKey) where T : RealmObject => FindByKey<T>(primaryKey);

    public T Find<T>(string primaryKey) where T : RealmObject => FindByKey<T>(primaryKey);

    public T Find<T>(Guid? primaryKey) where T : RealmObject => FindByKey<T>(primaryKey);

    public void Write(Action action)
    {
        lock (Sync)
        {
            // If the action throws, its changes stay in memory, unlike Realm, which rolls the
            // transaction back.
            action();
            Save();
        }
    }

    public T Add<T>(T obj, bool update = false) where T : RealmObject
    {
        lock (Sync)
        {
            var list = List<T>();
            var existing = PrimaryKeyOf(typeof(T)) is { } key ? FindByKey<T>(key.GetValue(obj)) : null;
            if (existing != null && !ReferenceEquals(existing, obj))
            {
                // Unlike Realm, Add works outside Write here, and a duplicate key throws
                // InvalidOperationException instead of Realm's duplicate-key exception.
                if (!update) throw new InvalidOperationException($"A {typeof(T).Name} with this primary key already exists.");
                list[list.IndexOf(existing)] = obj;
            }
            else if (existing == null)
            {
                list.Add(obj);
            }
            return obj;
        }
    }

    public void Add<T>(IEnumerable<T> objs, bool update = false) where T : RealmObject
    {
        foreach (var obj in objs) Add(obj, update);
    }

    public void Remove(RealmObject obj)
    {
        lock (Sync)
        {
            if (Objects.TryGetValue(obj.GetType(), out var list)) list.Remove(obj);
        }
    }

    public void RemoveAll<T>() where T : RealmObject
    {
        lock (Sync) List<T>().Clear();
    }

    T FindByKey<T>(object primaryKey) where T : RealmObject
    {
        var key = PrimaryKeyOf(typeof(T)) ?? throw new InvalidOperationException($"{typeof(T).Name} has no primary key.");
        lock (Sync) return List<T>().FirstOrDefault(o => Equals(Convert.ToString(key.GetValue(o)), Convert.ToString(primaryKey)));
    }

    static PropertyInfo PrimaryKeyOf(Type type) =>
        type.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<PrimaryKeyAttribute>() != null);

    static List<T> List<T>()
    {
        var file = File();
        if (Objects.TryGetValue(typeof(T), out var list)) return (List<T>)list;
        var stored = file[typeof(T).FullName!];
        var loaded = stored?.Deserialize<List<T>>() ?? new List<T>();
        Objects[typeof(T)] = loaded;
        return loaded;
    }

    static JsonObject File()
    {
        if (_file != null && _filePath == FilePath) return _file;
        Objects.Clear();
        _filePath = FilePath;
        return _file = System.IO.File.Exists(_filePath) ? JsonNode.Parse(System.IO.File.ReadAllText(_filePath))!.AsObject() : new JsonObject();
    }

    static void Save()
    {
        var file = File();
        foreach (var (type, list) in Objects)
            file[type.FullName!] = JsonSerializer.SerializeToNode(list, list.GetType());
        System.IO.File.WriteAllText(_filePath, file.ToJsonString());
    }
}
