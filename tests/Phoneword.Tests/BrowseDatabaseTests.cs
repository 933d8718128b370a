/*
 * Archives three tests of different types, then checks the database browser from Home's fifth row.
 * It checks listing, search by comment and by type, opening each record on its own page, and
 * deleting one record and then all. A GUID tag in every comment tells these rows apart from
 * records archived by other tests. Rows are found by comment through RowOf rather than by fixed
 * index, since the list also holds those other records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Phoneword.Data;
using Phoneword.Models;
using Xamarin.Forms;
using Xunit;
using static Phoneword.Tests.Drive;

namespace Phoneword.Tests
{
    public class BrowseDatabaseTests
    {
        /// <summary>
        /// Copies the current page's list items out through Host.Platform.Run, so each call sees
        /// the list as it stands.
        /// </summary>
        static List<TestData> Listed() => Host.Platform.Run(() => ((IEnumerable<TestData>)Named<ListView>(Current, "lst").ItemsSource).ToList());

        static int RowOf(string comments)
        {
            // Matches any of the three comment fields. FindIndex gives -1 when no row matches.
            return Listed().FindIndex(t => t.RheologyComments == comments || t.HydaulicComments == comments || t.CalibrationData.CalibrationComments == comments);
        }

        /// <summary>
        /// Types into the single Entry placed directly in the page's StackLayout. The casts and
        /// Single throw if the layout changes.
        /// </summary>
        static void Search(string text) => Type(Host.Platform.Run(() => ((StackLayout)((ContentPage)Current).Content).Children.OfType<Entry>().Single()), text);

        [Fact]
        public void BrowseDatabase_ListsArchivedTests_SearchNarrows_TapOpensTheRightPage_OneAndAllDelete()
        {
            var device = new Viscometer.Device();
            try
            {
                TestPlatform.StartApp(device);
                // A new GUID each run keeps these comments unique across runs.
                string tag = "browse-" + Guid.NewGuid().ToString("N");
                string quick = tag + " quick", hydraulics = tag + " hydraulics", calibration = tag + " calibration";
                DBInterface db = new DBInterface();
                var rheology = new TestData { TestType = (int)TestData.TestTypes.quickRheology, RheologyComments = quick };
                rheology.Rheology.R600 = 80; rheology.Rheology.R300 = 52; rheology.Rheology.R200 = 41;
                rheology.Rheology.R100 = 29; rheology.Rheology.R6 = 9; rheology.Rheology.R3 = 8;
                db.ArchiveCurrentData(rheology);
                var well = new TestData
                {
                    TestType = (int)TestData.TestTypes.hydraulics, HydaulicComments = hydraulics, WellDepth = 10000, KOP = 3000, LandingDepth = 6000,
                    MaxAngle = 30, CasingDepth = 5000, CasingID = 8.835, PipeOD = 5, PipeID = 4.276, Bitsize = 8.5, BitTFA = 0.5, Density = 10, Flowrate = 400
                };
                // The hydraulics record reuses the quick test's readings for its pressure results.
                well.Rheology = rheology.Rheology;
                db.ArchiveCurrentData(well);
                var check = new TestData { TestType = (int)TestData.TestTypes.calibration };
                check.CalibrationData.CalibrationComments = calibration;
                check.CalibrationData.CalibrationViscosity = 100;
                check.CalibrationData.MeasuredR600 = 200; check.CalibrationData.MeasuredR300 = 100;
                check.CalibrationData.MeasuredR200 = 66.7; check.CalibrationData.MeasuredR100 = 33.3;
                db.ArchiveCurrentData(check);

                // Home's row 4 is "Browse Database".
                TapRow("lst", 4);
                OnPage<BrowseDatabase>();
                Assert.All(new[] { quick, hydraulics, calibration }, c => Assert.NotEqual(-1, RowOf(c)));

                // The search matches comments and test types.
                Search(tag.ToUpper());
                // The upper-case search still finds all three, so matching ignores case. The ??
                // chain picks each record's one set comment, because the other two are null on
                // these records.
                Assert.Equal(new[] { calibration, hydraulics, quick }, Listed().Select(t => t.CalibrationData.CalibrationComments ?? t.HydaulicComments ?? t.RheologyComments).OrderBy(c => c));
                Search(hydraulics);
                Assert.Equal(hydraulics, Listed().Single().HydaulicComments);
                // Matches the type name, not the tag, so other archived calibrations may appear.
                // Hence Contains and the type check on every row.
                Search("calibration check");
                Assert.Contains(Listed(), t => t.CalibrationData.CalibrationComments == calibration);
                Assert.All(Listed(), t => Assert.Equal((int)TestData.TestTypes.calibration, t.TestType));

                // A tap opens the test on its own page.
                Search(tag);
                TapRow("lst", RowOf(hydraulics));
                OnPage<HydraulicsResult>();
                // Bit loss for density 10, flow 400 and TFA 0.5 is 10·400²/(12042·0.98²·0.25) ≈
                // 553.39, shown rounded to "553".
                Assert.Equal("553", Text("txtBitLoss"));
                Back();
                OnPage<BrowseDatabase>();
                TapRow("lst", RowOf(calibration));
                OnPage<Calibration>();
                Assert.Equal(calibration, Text("txtComments"));
                // Standard / measured: for 100 cP the standard R600 is 100/0.505 = 198.0, against
                // the measured 200.
                Assert.Equal("198.0 / 200.0", Text("txtR600"));
                Back();
                OnPage<BrowseDatabase>();
                TapRow("lst", RowOf(quick));
                OnPage<RheologyResult>();
                // This record was archived without a plot file, so the missing-plot alert is
                // answered when it appears.
                if (Host.Platform.Dialogs.Count > 0) Assert.Contains("missing raw plot", Answer("OK"));
                Assert.Equal("Last Saved Rheology", Text("lblTestType"));
                Assert.Equal("80.0", Text("lblR600"));
                Back();
                OnPage<BrowseDatabase>();

                // Its row's X deletes one test, Delete All the rest.
                int row = RowOf(quick);
                // The row's only Button is its delete X.
                Tap(Host.Platform.Run(() => Rows("lst")[row].View.LogicalChildren.OfType<Button>().Single()));
                Assert.Contains("Are you sure you want to delete this test?", Answer("Yes"));
                Until(() => RowOf(quick) == -1, "the row deleted", 2);
                Assert.NotEqual(-1, RowOf(calibration));
                // The deletion reaches the database, not only the list.
                Assert.DoesNotContain(db.GetAllArchivedData(), t => t.RheologyComments == quick);

                Tap("btnDeleteAll");
                Assert.Contains("Are you sure you want to delete all data from database?", Answer("Yes"));
                Until(() => Listed().Count == 0, "the list emptied", 2);
                // Delete All empties the whole archive, including records from other tests.
                Assert.Empty(db.GetAllArchivedData());
            }
            finally
            {
                OptionsInterface.GetWifiInterface().Disconnect();
                device.Stop();
            }
        }
    }
}
