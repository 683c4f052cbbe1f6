using System.Linq.Expressions;

namespace RalriTec.Common.Data.Cache.SqLite;

public abstract class SqLiteDbRepositoryBase<TEntity> : SqLiteDatabaseBase, IRepository<TEntity>
    where TEntity : IEntity, new()
{
    private Task _createTableTask;

    private async Task<SQLite.SQLiteAsyncConnection> GetDatabaseAsync()
    {
        await (_createTableTask ??= Database.CreateTableAsync<TEntity>());
        return Database;
    }

    public async Task CreateAsync(TEntity entity) => await (await GetDatabaseAsync()).InsertAsync(entity);

    public async Task<List<TEntity>> GetAsync() => await (await GetDatabaseAsync()).Table<TEntity>().ToListAsync();

    public async Task<List<TEntity>> GetAsync(Expression<Func<TEntity, bool>> predicate) =>
        await (await GetDatabaseAsync()).Table<TEntity>().Where(predicate).ToListAsync();

    public async Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> predicate) =>
        await (await GetDatabaseAsync()).Table<TEntity>().FirstOrDefaultAsync(predicate);

    public async Task RemoveAsync(TEntity entity) => await (await GetDatabaseAsync()).DeleteAsync(entity);

    public async Task DeleteAllAsync() => await (await GetDatabaseAsync()).DeleteAllAsync<TEntity>();

    public async Task UpdateAsync(TEntity entity) => await (await GetDatabaseAsync()).UpdateAsync(entity);
}
