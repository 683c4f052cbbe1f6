/*
 * Generic SQLite repository over the shared connection: each operation first awaits a per-instance
 * table-creation task, then forwards to the matching SQLite-net call for TEntity.
 */
using System.Linq.Expressions;

namespace RalriTec.Common.Data.Cache.SqLite;

public abstract class SqLiteDbRepositoryBase<TEntity> : SqLiteDatabaseBase, IRepository<TEntity>
    where TEntity : IEntity, new()
{
    /// <summary>
    /// Holds the first CreateTableAsync task, so later calls await that same task instead of
    /// creating the table again.
    /// </summary>
    private Task _createTableTask;

    private Task EnsureTableCreatedAsync() => _createTableTask ??= Database.CreateTableAsync<TEntity>();

    public async Task CreateAsync(TEntity entity)
    {
        await EnsureTableCreatedAsync();
        await Database.InsertAsync(entity);
    }

    public async Task<List<TEntity>> GetAsync()
    {
        await EnsureTableCreatedAsync();
        return await Database.Table<TEntity>().ToListAsync();
    }

    public async Task<List<TEntity>> GetAsync(Expression<Func<TEntity, bool>> predicate)
    {
        await EnsureTableCreatedAsync();
        return await Database.Table<TEntity>().Where(predicate).ToListAsync();
    }

    public async Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> predicate)
    {
        await EnsureTableCreatedAsync();
        // Returns default, which is null for reference entities, when no row matches.
        return await Database.Table<TEntity>().FirstOrDefaultAsync(predicate);
    }

    public async Task RemoveAsync(TEntity entity)
    {
        await EnsureTableCreatedAsync();
        await Database.DeleteAsync(entity);
    }

    public async Task DeleteAllAsync()
    {
        await EnsureTableCreatedAsync();
        // Deletes every row of TEntity's table and leaves other tables untouched, unlike
        // ClearAsync.
        await Database.DeleteAllAsync<TEntity>();
    }

    public async Task UpdateAsync(TEntity entity)
    {
        await EnsureTableCreatedAsync();
        await Database.UpdateAsync(entity);
    }
}
