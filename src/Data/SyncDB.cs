using System;
using System.Collections.Generic;
using System.Linq;
using Phoneword.Models;
using SQLite;

namespace Phoneword.Data
{
    /// <summary>
    /// The test records (TodoItem rows) in the SQLite file at DBConstants.DatabasePath. Every
    /// SyncDB, the shared Instance() and any made with new, works on one connection, opened on
    /// first use.
    /// </summary>
    public class SyncDB
    {
        static readonly object locker = new object();
        static SQLiteConnection database;
        static SyncDB instance;

        public SyncDB()
        {
            lock (locker)
            {
                if (database == null)
                {
                    database = new SQLiteConnection(DBConstants.DatabasePath, DBConstants.Flags);
                    database.CreateTable<TodoItem>();
                }
            }
        }

        public static SyncDB Instance()
        {
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new SyncDB();
                }
                return instance;
            }
        }

        /// <summary>
        /// Updates the row with item.ID; an item with no ID, or whose row is gone, is inserted and
        /// given a new ID. Returns the number of rows written.
        /// </summary>
        public int SaveItem(TodoItem item)
        {
            lock (locker)
            {
                if (item.ID != 0)
                {
                    int updated = database.Update(item);
                    if (updated > 0)
                    {
                        return updated;
                    }
                }
                return database.Insert(item);
            }
        }

        /// <summary>
        /// A blank working (not done) row, dated now.
        /// </summary>
        public int InsertNewItem()
        {
            lock (locker)
            {
                return database.Insert(new TodoItem { CurrentDate = DateTime.Now, Done = false });
            }
        }

        /// <summary>
        /// Working rows, the newest first.
        /// </summary>
        public List<TodoItem> GetItemsNotDone()
        {
            lock (locker)
            {
                return database.Table<TodoItem>().Where(i => !i.Done).OrderByDescending(i => i.ID).ToList();
            }
        }

        /// <summary>
        /// Archived rows, the latest test first.
        /// </summary>
        public List<TodoItem> GetArchivedItems()
        {
            lock (locker)
            {
                return database.Table<TodoItem>().Where(i => i.Done).OrderByDescending(i => i.CurrentDate).ToList();
            }
        }

        /// <summary>
        /// Archived rows whose keywords or comments contain the search text (any case).
        /// </summary>
        public List<TodoItem> GetKeywordSearchItems(string search)
        {
            string pattern = "%" + search + "%";
            lock (locker)
            {
                return database.Query<TodoItem>(
                    "SELECT * FROM [TodoItem] WHERE [Done] = 1 AND ([Keywords] LIKE ? OR [RheologyComments] LIKE ? " +
                    "OR [HydraulicComments] LIKE ? OR [CalibrationComments] LIKE ?) ORDER BY [CurrentDate] DESC",
                    pattern, pattern, pattern, pattern);
            }
        }

        /// <summary>
        /// Null when no row has that ID.
        /// </summary>
        public TodoItem GetItem(int id)
        {
            lock (locker)
            {
                return database.Find<TodoItem>(id);
            }
        }

        public int DeleteAllItems()
        {
            lock (locker)
            {
                return database.DeleteAll<TodoItem>();
            }
        }

        public int DeleteItemById(int id)
        {
            lock (locker)
            {
                return database.Delete<TodoItem>(id);
            }
        }
    }
}
