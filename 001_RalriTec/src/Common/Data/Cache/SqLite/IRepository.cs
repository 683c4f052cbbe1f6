using System.Linq.Expressions;

namespace RalriTec.Common.Data.Cache.SqLite;

/// <summary>
/// Only IEntity types qualify. Unlike ICacheService, removal here takes the entity itself rather
/// than a long, Guid or string key. FindAsync yields one TEntity, while GetAsync with a predicate
/// yields a list.
/// </summary>
public interface IRepository<TEntity>
    where TEntity : IEntity
{
    /// <summary>
    /// Creates new Entity into SQLite
    /// </summary>
    /// <param name="entity">TEntity entity to create in SQLite</param>
    Task CreateAsync(TEntity entity);

    /// <summary>
    /// Gets all TEntity objects stored in SQLITE
    /// </summary>
    Task<List<TEntity>> GetAsync();
    /// <summary>
    /// Gets all the TEntity objects that follow the predicate condition
    /// </summary>
    /// <param name="predicate">Function to evaluate on searching the TEntity entities</param>
    Task<List<TEntity>> GetAsync(Expression<Func<TEntity, bool>> predicate);
    /// <summary>
    /// Give the TEntity object that follow the predicate condition
    /// </summary>
    /// <param name="predicate">Function to evaluate on searching the TEntity entity</param>
    Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> predicate);
    /// <summary>
    /// Deletes the entity from SQLITE
    /// </summary>
    /// <param name="entity">TEntity entity to delete</param>
    Task RemoveAsync(TEntity entity);
    /// <summary>
    /// Deletes all TEntity objects from SQLITE
    /// </summary>
    Task DeleteAllAsync();
    /// <summary>
    /// Updates TEntity object
    /// </summary>
    /// <param name="entity">The TEntity object to update in the SQLITE database</param>
    Task UpdateAsync(TEntity entity);
}
