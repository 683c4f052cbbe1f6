/*
 * Caches RealmObject types in the default Realm and tracks one expiry per cached type in a
 * CacheInfo row keyed by the type's full name. Every write runs synchronously inside Realm.Write
 * and returns an already completed task. Each add or update also rewrites that type's expiry, so
 * adding a single item refreshes the lifetime of every item of the type. Reads go through IsValid
 * first: a missing CacheInfo row or a past expiry makes lookups return null, unless the caller
 * passes ignoreCacheValidation. InvalidateCacheAsync marks the type expired without deleting data,
 * so reads that ignore validation still see the rows.
 */
using System.Linq.Expressions;
using Realms;

namespace RalriTec.Common.Data.Cache;

/// <summary>
/// There is one row per cached type, and a null ExpiresAt means the data never expires.
/// </summary>
public class CacheInfo : RealmObject
{
    [PrimaryKey]
    public string TypeName { get; set; }

    public DateTimeOffset? ExpiresAt { get; set; }
}

public class RealmCacheService<T> : ICacheService<T> where T : RealmObject
{
    private static readonly string TypeName = typeof(T).FullName;

    /// <summary>
    /// Each access calls GetInstance again, so the write methods keep one instance in a local and
    /// make their additions on the same instance that opened the transaction.
    /// </summary>
    private static Realm Realm => Realm.GetInstance();

    public Task AddAsync(T item, int cacheDuration = CacheConstants.Ignore, bool upsert = true) =>
        AddRangeAsync([item], cacheDuration, upsert);

    public Task AddRangeAsync(IEnumerable<T> items, int cacheDuration = CacheConstants.Ignore, bool upsert = true)
    {
        var realm = Realm;
        realm.Write(() =>
        {
            realm.Add(items, upsert);
            SetExpiry(realm, cacheDuration);
        });
        return Task.CompletedTask;
    }

    public Task ClearAllAsync(Expression<Func<T, bool>> matchingPredicate = null)
    {
        var realm = Realm;
        realm.Write(() =>
        {
            if (matchingPredicate == null)
            {
                realm.RemoveAll<T>();
                return;
            }

            // The matches are materialized before removal so the live query results don't change
            // while they are enumerated; the CacheInfo row is left as it is.
            foreach (var item in realm.All<T>().Where(matchingPredicate).ToList())
            {
                realm.Remove(item);
            }
        });
        return Task.CompletedTask;
    }

    public Task<T> GetByAsync(long primaryKey, bool ignoreCacheValidation = false) =>
        Task.FromResult(IsValid(ignoreCacheValidation) ? Realm.Find<T>(primaryKey) : null);

    public Task<T> GetByAsync(Guid primaryKey, bool ignoreCacheValidation = false) =>
        Task.FromResult(IsValid(ignoreCacheValidation) ? Realm.Find<T>(primaryKey) : null);

    public Task<T> GetByAsync(string primaryKey, bool ignoreCacheValidation = false) =>
        Task.FromResult(IsValid(ignoreCacheValidation) ? Realm.Find<T>(primaryKey) : null);

    public Task<IEnumerable<T>> GetAsync(Expression<Func<T, bool>> matchingPredicate = null, bool ignoreCacheValidation = false) =>
        Task.FromResult(Get(Query(matchingPredicate), ignoreCacheValidation));

    public Task<IEnumerable<T>> GetOrderedAsync<TKey>(bool isAscendingOrdering, Expression<Func<T, TKey>> selector,
        Expression<Func<T, bool>> matchingPredicate = null, bool ignoreCacheValidation = false)
    {
        var query = Query(matchingPredicate);
        return Task.FromResult(Get(isAscendingOrdering ? query.OrderBy(selector) : query.OrderByDescending(selector), ignoreCacheValidation));
    }

    public Task InvalidateCacheAsync()
    {
        var realm = Realm;
        // MinValue is always in the past, so IsValid fails until the next add or update sets a
        // fresh expiry.
        realm.Write(() => realm.Add(new CacheInfo { TypeName = TypeName, ExpiresAt = DateTimeOffset.MinValue }, update: true));
        return Task.CompletedTask;
    }

    public Task RemoveAsync(long primaryKey) => Remove(realm => realm.Find<T>(primaryKey));

    public Task RemoveAsync(Guid primaryKey) => Remove(realm => realm.Find<T>(primaryKey));

    public Task RemoveAsync(string primaryKey) => Remove(realm => realm.Find<T>(primaryKey));

    public Task UpdateAsync(Func<T> updateFunc, int cacheDuration = CacheConstants.Ignore)
    {
        var realm = Realm;
        realm.Write(() =>
        {
            realm.Add(updateFunc(), update: true);
            SetExpiry(realm, cacheDuration);
        });
        return Task.CompletedTask;
    }

    private static IQueryable<T> Query(Expression<Func<T, bool>> matchingPredicate) =>
        matchingPredicate == null ? Realm.All<T>() : Realm.All<T>().Where(matchingPredicate);

    private static IEnumerable<T> Get(IQueryable<T> query, bool ignoreCacheValidation)
    {
        if (!IsValid(ignoreCacheValidation))
            return null;

        var items = query.ToList();
        // An empty result counts as a miss unless validation is ignored, so a valid cache with
        // zero matching rows returns null, not an empty list.
        return items.Count == 0 && !ignoreCacheValidation ? null : items;
    }

    private static bool IsValid(bool ignoreCacheValidation) =>
        ignoreCacheValidation || Realm.Find<CacheInfo>(TypeName) is { } info && (info.ExpiresAt == null || info.ExpiresAt > DateTimeOffset.Now);

    /// <summary>
    /// cacheDuration is in hours: CacheConstants.Ignore stores a null expiry, while any other
    /// value, such as 24, stores now plus 24 hours.
    /// </summary>
    private static void SetExpiry(Realm realm, int cacheDuration) =>
        realm.Add(new CacheInfo
        {
            TypeName = TypeName,
            ExpiresAt = cacheDuration == CacheConstants.Ignore ? null : DateTimeOffset.Now.AddHours(cacheDuration)
        }, update: true);

    private static Task Remove(Func<Realm, T> find)
    {
        var realm = Realm;
        realm.Write(() =>
        {
            // A key with no stored object is a no-op.
            if (find(realm) is { } item)
                realm.Remove(item);
        });
        return Task.CompletedTask;
    }
}
