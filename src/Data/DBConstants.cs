using System;
using System.IO;
using SQLite;

namespace Phoneword.Data
{
    /// <summary>
    /// Both databases live in the per-user local application data folder and share the same open
    /// flags.
    /// </summary>
    public static class DBConstants
    {
        public const string DatabaseFilename = "ZentaVexSQLite.db3";
        public const string TestBuilderDatabaseName = "ZentaVexTestBuilder.db3";

        public const SQLiteOpenFlags Flags =
            // open the database in read/write mode
            SQLiteOpenFlags.ReadWrite |
            // create the database if it doesn't exist
            SQLiteOpenFlags.Create |
            // enable multi-threaded database access
            SQLiteOpenFlags.SharedCache;

        /// <summary>
        /// Recomputed on each read, so callers always get the full path, never a cached copy.
        /// </summary>
        public static string DatabasePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DatabaseFilename);
        public static string TestBuilderDatabasePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), TestBuilderDatabaseName);
    }
}
