/*
 * Tests the stores behind the app's data: DBInterface's current and archived test rows,
 * TestBuilderDatabase's named step plans and PlotDataInterface's plot files, each read back after
 * it is written. The ArchiveTest helper repeats a result page's order of calls: fill the current
 * test, archive it, then save it as current again. Several checks depend on two behaviours.
 * Archiving moves the current test on to a new row. An item looked up after deletion comes back
 * with DBID 0 rather than null. Keywords and plan names carry a Guid so that rows left by other
 * tests cannot match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Phoneword.Data;
using Phoneword.Models;
using Xunit;

namespace Phoneword.Tests
{
    public class DataTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each Fact, so every test gets its own DBInterface.
        /// </summary>
        readonly DBInterface db = new DBInterface();

        /// <summary>
        /// If the data folder were elsewhere this assertion fails before any test reads or writes a
        /// store.
        /// </summary>
        public DataTests()
        {
            // The stores open their files in the tests' fresh data folder.
            Assert.Equal(TestPlatform.DataFolder, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
        }

        /// <summary>Archives the current test as a result page does; gives the archived row's ID.</summary>
        static int ArchiveTest(DBInterface db, string keywords)
        {
            TestData test = db.GetCurrentData();
            // The ID is read before archiving because ArchiveCurrentData moves the current test to
            // a new row; this is the archived row's ID.
            int id = test.DBID;
            test.TestType = 0;
            test.Keywords = keywords;
            // The archive test checks these values on the listed row: R600 61.5, PV 21.5, MPLTy
            // 3.25.
            test.Rheology.R600 = 61.5;
            test.Rheology.PV = 21.5;
            test.Rheology.MPLTy = 3.25;
            test.CurrentDate = DateTime.Now;
            db.ArchiveCurrentData(test);
            // The result page saves its data as the current test when it goes: the archive keeps
            // its row.
            db.SaveCurrentData(test);
            // The archived row remains and the current row gets the same data.
            return id;
        }

        [Fact]
        public void SaveCurrentData_IsReadBackAsTheCurrentTest()
        {
            TestData test = db.GetCurrentData();
            test.RheologyComments = "base oil, 2% gel";
            test.Rheology.R300 = 42.25;
            test.Rheology.Temperature = 49;

            db.SaveCurrentData(test);
            TestData current = db.GetCurrentData();

            // An equal DBID shows the save overwrote the existing current row instead of adding
            // one.
            Assert.Equal(test.DBID, current.DBID);
            Assert.Equal("base oil, 2% gel", current.RheologyComments);
            Assert.Equal(42.25, current.Rheology.R300);
            Assert.Equal(49, current.Rheology.Temperature);
        }

        [Fact]
        public void ArchiveCurrentData_ListsTheTestInTheArchiveAndStartsANewCurrentTest()
        {
            // The Guid keeps the keyword unique, so the Single calls below see only this row even
            // if earlier tests left archived rows.
            string keyword = "Well-" + Guid.NewGuid().ToString("N");
            int id = ArchiveTest(db, keyword);

            // BrowseDatabase lists GetAllArchivedData; the keyword search matches any case.
            TestData listed = db.GetAllArchivedData().Single(t => t.DBID == id);
            Assert.Equal(keyword, listed.Keywords);
            Assert.Equal(61.5, listed.Rheology.R600);
            Assert.Equal(new[] { 21.5, 3.25 }, new[] { listed.Rheology.PV, listed.Rheology.MPLTy });
            // Searching the lower-cased keyword still finds the row; appending "x" makes a term
            // the keywords do not contain, so nothing is found.
            Assert.Equal(id, db.GetKeywordSearchItems(keyword.ToLower()).Single().DBID);
            Assert.Empty(db.GetKeywordSearchItems(keyword + "x"));
            // After archiving, GetCurrentData gives a different row from the archived one.
            Assert.NotEqual(id, db.GetCurrentData().DBID);
        }

        [Fact]
        public void OpeningAnArchivedTest_CopiesItIntoTheCurrentTest()
        {
            int archived = ArchiveTest(db, "reopen");

            // As BrowseDatabase.lst_ItemTapped does it.
            TestData item = db.GetItemById(archived);
            TestData lastVisited = db.GetCurrentData();
            // Taking the current row's DBID makes SaveCurrentData overwrite the current row and
            // leave the archived row alone, which the last assertion checks.
            item.DBID = lastVisited.DBID;
            db.SaveCurrentData(item);

            TestData current = db.GetCurrentData();
            Assert.Equal(lastVisited.DBID, current.DBID);
            Assert.Equal("reopen", current.Keywords);
            Assert.Equal(new[] { 21.5, 3.25 }, new[] { current.Rheology.PV, current.Rheology.MPLTy });
            Assert.Single(db.GetAllArchivedData(), t => t.DBID == archived);
        }

        [Fact]
        public void ClearDataById_DeletesOneTest_ClearAllData_DeletesEveryTest()
        {
            int first = ArchiveTest(db, "first");
            int second = ArchiveTest(db, "second");

            db.ClearDataById(first);

            // A deleted ID gives back an item with DBID 0, not null.
            Assert.Equal(0, db.GetItemById(first).DBID);
            Assert.Contains(db.GetAllArchivedData(), t => t.DBID == second);

            db.ClearAllData();

            Assert.Empty(db.GetAllArchivedData());
            Assert.Equal(0, db.GetItemById(second).DBID);
        }

        [Fact]
        public void SaveCurrentData_OfADeletedTest_StoresItAgain()
        {
            // The test is fetched before ClearAllData, so it still holds its DBID and comment
            // after its row is gone.
            TestData test = db.GetCurrentData();
            test.HydaulicComments = "kept";
            db.ClearAllData();

            db.SaveCurrentData(test);

            Assert.Equal("kept", db.GetCurrentData().HydaulicComments);
        }

        static TestBuilderStep Step(string name, int number, double rpm)
        {
            // Every step of a plan carries the plan's name; RPM is the only value that differs
            // between the steps built here.
            return new TestBuilderStep { Name = name, StepNumber = number, State = "Rotate", RPM = rpm, Duration = 10, Temperature = -1, TestStepStates = new List<string> { "Rotate" } };
        }

        [Fact]
        public void TestBuilderPlan_IsSavedReplacedAndDeleted()
        {
            string name = "Plan " + Guid.NewGuid().ToString("N");
            TestBuilderDatabase store = TestBuilderDatabase.Instance();

            // The steps are inserted as 2 then 1, yet GetItem returns 600 before 300, so steps
            // come back in StepNumber order.
            store.InsertNewItem(new List<TestBuilderStep> { Step(name, 2, 300), Step(name, 1, 600) });
            Assert.Contains(name, store.GetTestBuilderNames());
            Assert.Equal(new[] { 600.0, 300.0 }, store.GetItem(name).Select(s => s.RPM));

            // SaveItem replaces the whole plan: three steps take the place of two, and the name is
            // still listed once.
            store.SaveItem(new List<TestBuilderStep> { Step(name, 1, 100), Step(name, 2, 200), Step(name, 3, 3) });
            Assert.Equal(new[] { 100.0, 200.0, 3.0 }, store.GetItem(name).Select(s => s.RPM));
            Assert.Single(store.GetTestBuilderNames(), n => n == name);

            store.DeleteItemByName(name);
            Assert.DoesNotContain(name, store.GetTestBuilderNames());
            // After deletion GetItem gives an empty list rather than null.
            Assert.Empty(store.GetItem(name));
        }

        [Fact]
        public void PlotFile_OfAnArchivedTest_IsReadBack()
        {
            TestData test = db.GetCurrentData();
            test.TestType = 1;
            test.CurrentDate = DateTime.Now;
            var points = new List<ManualPlot> { new ManualPlot(0, 600, 80.5, 25.25), new ManualPlot(10.5, 300, 52, 25.5) };

            // As RheologyResult does when a test completes.
            int id = test.DBID;
            // The plot is saved before archiving so the archived row carries the plot file that
            // SavePlotToFile set on the test.
            PlotDataInterface.SavePlotToFile(test, points);
            db.ArchiveCurrentData(test);
            TestData archived = db.GetAllArchivedData().Single(t => t.DBID == id);
            List<ManualPlot> read = PlotDataInterface.GetPlotFromFile(archived);

            // Comparing ToStringSaving text checks the round trip in the form written to the file.
            Assert.Equal(points.Select(p => p.ToStringSaving()), read.Select(p => p.ToStringSaving()));
            Assert.Equal(52, read[1].DialReading);
            Assert.Equal(25.5, read[1].SampleTemp);
        }

        [Fact]
        public void PlotFile_WithNoPoints_IsEmptyAndCanBeDeleted()
        {
            var test = new TestData { TestType = 4 };

            // Hydraulics saves no points; RheologyResult deletes an empty plot file.
            PlotDataInterface.SavePlotToFile(test, null);
            // With null points the file is still created and named, and reading it gives an empty
            // list.
            Assert.Empty(PlotDataInterface.GetPlotFromFile(test));
            string file = test.PlotDataFile;
            PlotDataInterface.DeletePlot(test);

            // After DeletePlot, reading by the old file name gives null and the test's
            // PlotDataFile is cleared.
            Assert.Null(PlotDataInterface.GetPlotFromFile(file));
            Assert.Null(test.PlotDataFile);
        }
    }
}
