using SQLite;

namespace RalriTec.Common.Data.Cache.SqLite;

public abstract class SqLiteDatabaseBase
{
    private const string DatabaseFilename = "RalriTec.db3";

    private static SQLiteAsyncConnection _database;

    private static string DatabasePath => Path.Combine(FileSystem.AppDataDirectory, DatabaseFilename);

    protected static SQLiteAsyncConnection Database => _database?.DatabasePath == DatabasePath
        ? _database
        : _database = new SQLiteAsyncConnection(DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);

    public static async Task ClearAsync()
    {
        var tables = await Database.QueryScalarsAsync<string>("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'");
        foreach (var table in tables)
        {
            await Database.ExecuteAsync($"DELETE FROM \"{table}\"");
        }
    }
}
