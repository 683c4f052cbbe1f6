/*
 * Provides one SQLite connection to a database file in the app data directory, opened lazily on
 * first use and held in a static field that every subclass shares.
 */
using SQLite;

namespace RalriTec.Common.Data.Cache.SqLite;

public abstract class SqLiteDatabaseBase
{
    private const string DatabaseFilename = "RalriTec.db3";

    private static SQLiteAsyncConnection _database;

    protected static SQLiteAsyncConnection Database => _database ??= CreateDatabase();

    private static SQLiteAsyncConnection CreateDatabase()
    {
        var databasePath = Path.Combine(FileSystem.AppDataDirectory, DatabaseFilename);
        return new SQLiteAsyncConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);
    }

    public static async Task ClearAsync()
    {
        // Lists the user tables, skipping SQLite's internal sqlite_ tables, and empties each one
        // while keeping its schema.
        var tables = await Database.QueryScalarsAsync<string>("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'");
        foreach (var table in tables)
        {
            await Database.ExecuteAsync($"DELETE FROM \"{table}\"");
        }
    }
}
