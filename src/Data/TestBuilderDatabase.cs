/*
 * Stores and loads the test builder's step plans in their own SQLite file through one shared
 * connection. A plan is a set of rows sharing a Name, so saving a plan deletes every row under its
 * name before inserting the new steps, all in one transaction. Loading reads a plan's rows in step
 * order and copies each into a TestBuilderStep for the pages. Every method takes the same static
 * lock.
 */
using System.Collections.Generic;
using System.Linq;
using Phoneword.Models;
using SQLite;

namespace Phoneword.Data
{
    /// <summary>
    /// The test builder's plans in the SQLite file at DBConstants.TestBuilderDatabasePath: one
    /// TestBuilderItem row per step, grouped by the plan's Name. TestStepStates is not stored.
    /// </summary>
    public class TestBuilderDatabase
    {
        /// <summary>
        /// A static lock guards the one shared connection. Monitor locks are reentrant, so SaveItem
        /// can call DeleteItemByName and InsertNewItem while it already holds the lock.
        /// </summary>
        static readonly object locker = new object();
        static TestBuilderDatabase instance;
        readonly SQLiteConnection database;

        /// <summary>
        /// The constructor is private, so Instance() is the only way to build this class and open
        /// the file.
        /// </summary>
        TestBuilderDatabase()
        {
            database = new SQLiteConnection(DBConstants.TestBuilderDatabasePath, DBConstants.Flags);
            database.CreateTable<TestBuilderItem>();
        }

        public static TestBuilderDatabase Instance()
        {
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new TestBuilderDatabase();
                }
                return instance;
            }
        }

        /// <summary>
        /// Each plan's name once, in the order the plans were first stored.
        /// </summary>
        public List<string> GetTestBuilderNames()
        {
            lock (locker)
            {
                // ToList reads the rows ordered by ID before the names are picked out and
                // de-duplicated in memory. A plan saved three times keeps only its latest rows, so
                // its place in the list follows its newest IDs.
                return database.Table<TestBuilderItem>().OrderBy(i => i.ID).ToList().Select(i => i.Name).Distinct().ToList();
            }
        }

        /// <summary>
        /// The plan's steps in StepNumber order; an empty list for an unknown name.
        /// </summary>
        public List<TestBuilderStep> GetItem(string name)
        {
            lock (locker)
            {
                // The rows are read before each one is copied, so the copy into TestBuilderStep
                // runs in memory rather than in the query.
                return database.Table<TestBuilderItem>().Where(i => i.Name == name).OrderBy(i => i.StepNumber).ToList()
                    .Select(i => new TestBuilderStep
                    {
                        Name = i.Name,
                        StepNumber = i.StepNumber,
                        State = i.State,
                        StepDisplay = i.StepDisplay,
                        GelStep = i.GelStep,
                        RPM = i.RPM,
                        Duration = i.Duration,
                        Temperature = i.Temperature,
                        RampTime = i.RampTime,
                        Capturing = i.Capturing,
                        IsAverage = i.IsAverage,
                        TempCheckMode = i.TempCheckMode
                    }).ToList();
            }
        }

        /// <summary>
        /// Appends rows without removing older rows of the same name and returns the number
        /// inserted. An empty list inserts nothing and gives 0.
        /// </summary>
        public int InsertNewItem(List<TestBuilderStep> steps)
        {
            lock (locker)
            {
                return database.InsertAll(steps.Select(s => new TestBuilderItem
                {
                    Name = s.Name,
                    StepNumber = s.StepNumber,
                    State = s.State,
                    StepDisplay = s.StepDisplay,
                    GelStep = s.GelStep,
                    RPM = s.RPM,
                    Duration = s.Duration,
                    Temperature = s.Temperature,
                    RampTime = s.RampTime,
                    Capturing = s.Capturing,
                    IsAverage = s.IsAverage,
                    TempCheckMode = s.TempCheckMode
                }).ToList());
            }
        }

        /// <summary>
        /// Replaces whatever is stored under the steps' name(s) with these steps, in one
        /// transaction.
        /// </summary>
        public int SaveItem(List<TestBuilderStep> steps)
        {
            lock (locker)
            {
                // The lambda sets count, so the value is only valid once RunInTransaction has
                // returned.
                int count = 0;
                database.RunInTransaction(() =>
                {
                    // Example: five steps all named "A" delete the stored "A" rows once, then
                    // insert five rows, so the method returns 5. If any step fails,
                    // RunInTransaction rolls back, which keeps the old plan.
                    foreach (string name in steps.Select(s => s.Name).Distinct())
                    {
                        DeleteItemByName(name);
                    }
                    count = InsertNewItem(steps);
                });
                return count;
            }
        }

        public int DeleteItemByName(string name)
        {
            lock (locker)
            {
                // Returns the number of rows removed, 0 for an unknown name.
                return database.Execute("DELETE FROM [TestBuilderItem] WHERE [Name] = ?", name);
            }
        }
    }
}
