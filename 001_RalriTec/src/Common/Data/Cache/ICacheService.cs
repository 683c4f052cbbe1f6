/*
 * Defines a generic cache for items of type T. Items can be added one at a time or in ranges, with
 * an optional duration and upsert on by default. They can be read by a long, Guid or string key,
 * or by a predicate, optionally ordered by a selector. Entries can be removed by key, cleared by
 * predicate or invalidated all at once. Reads take an ignoreCacheValidation flag, which defaults
 * to false.
 */
using System.Linq.Expressions;

namespace RalriTec.Common.Data.Cache;

public interface ICacheService<T>
{
    Task AddAsync(T item, int cacheDuration = CacheConstants.Ignore, bool upsert = true);
    Task AddRangeAsync(IEnumerable<T> items, int cacheDuration = CacheConstants.Ignore, bool upsert = true);
    Task ClearAllAsync(Expression<Func<T, bool>> matchingPredicate = null);
    Task<T> GetByAsync(long primaryKey, bool ignoreCacheValidation = false);
    Task<T> GetByAsync(Guid primaryKey, bool ignoreCacheValidation = false);
    Task<T> GetByAsync(string primaryKey, bool ignoreCacheValidation = false);
    Task<IEnumerable<T>> GetAsync(Expression<Func<T, bool>> matchingPredicate = null, bool ignoreCacheValidation = false);
    Task<IEnumerable<T>> GetOrderedAsync<TKey>(bool isAscendingOrdering, Expression<Func<T, TKey>> selector, Expression<Func<T, bool>> matchingPredicate = null, bool ignoreCacheValidation = false);
    Task InvalidateCacheAsync();
    Task RemoveAsync(long primaryKey);
    Task RemoveAsync(Guid primaryKey);
    Task RemoveAsync(string primaryKey);
    /// <summary>
    /// Takes a factory function rather than a ready item.
    /// </summary>
    Task UpdateAsync(Func<T> updateFunc, int cacheDuration = CacheConstants.Ignore);
}
