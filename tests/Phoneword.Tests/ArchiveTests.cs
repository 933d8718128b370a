/*
 * Checks the archive page reached from result and calibration pages, and the emailing it does. The
 * tests use Host.Platform, with each composed message landing as one new folder under the outbox.
 * Tests prepare the current test in DBInterface first, then start an Application whose root page
 * they name. The archive page is reached by tapping the forward arrow. Results are checked in the
 * database, in the outbox files and in the database browser's list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Phoneword.Data;
using Phoneword.Models;
using Xamarin.Forms;
using Xunit;
using static Phoneword.Tests.Drive;

namespace Phoneword.Tests
{
    public class ArchiveTests
    {
        /// <summary>
        /// Folder where each composed message lands as one subfolder, with its attachments and a
        /// message.txt.
        /// </summary>
        static string Outbox => Path.Combine(TestPlatform.DataFolder, "outbox");

        /// <summary>Taps Email on the page on screen; returns the outbox folder of the message it
        /// composed, if any.</summary>
        static string Email()
        {
            // Snapshot of the existing message folders, so only the folder this tap adds is
            // returned.
            string[] before = Directory.Exists(Outbox) ? Directory.GetDirectories(Outbox) : new string[0];
            Tap("btnEmail");
            // SingleOrDefault gives null when the tap composed nothing and throws when more than
            // one message appeared.
            return Directory.Exists(Outbox) ? Directory.GetDirectories(Outbox).Except(before).SingleOrDefault() : null;
        }

        [Fact]
        public void ArchivePage_SavesTheTestForTheDatabaseBrowser_AndEmailsTheResultPdf()
        {
            TestPlatform.NewApplication();
            DBInterface db = new DBInterface();
            TestData test = db.GetCurrentData();
            test.TestType = (int)TestData.TestTypes.quickRheology;
            test.Rheology.R600 = 80; test.Rheology.R300 = 52; test.Rheology.R200 = 41;
            test.Rheology.R100 = 29; test.Rheology.R6 = 9; test.Rheology.R3 = 8;
            test.CurrentDate = DateTime.Now;
            // Arguments are time, rpm, dial reading and temperature, as the CSV header in the
            // manual-archive test shows.
            var points = new List<ManualPlot> { new ManualPlot(0, 600, 80, 25), new ManualPlot(10, 300, 52, 25.5) };
            PlotDataInterface.SavePlotToFile(test, points);
            db.SaveCurrentData(test);
            // Archive count before saving; the second Save must raise it by one only.
            int archived = db.GetAllArchivedData().Count;

            // The result page's forward arrow: it exports its report as it goes, and the archive
            // page opens.
            Host.Platform.Start(() => new Application { MainPage = new NavigationPage(new RheologyResult(3, "Last Saved Rheology", true)) });
            Tap("imgNext");
            ArchivePage archive = Assert.IsType<ArchivePage>(Current);

            Tap("btnSave");
            Assert.Contains("saved to the database", Host.Platform.Describe(Host.Platform.Dialogs.Single()));
            Host.Platform.Answer("OK");

            // The saved test stays the current test: back on the result page it shows its readings
            // and plot; forward again, Save finds it saved already and stores no second copy.
            Tap("imgPrevious");
            // The result page shows R600 to one decimal, 80 as "80.0".
            Assert.Equal("80.0", Text("lblR600"));
            Assert.Empty(Host.Platform.Dialogs);
            Tap("imgNext");
            archive = Assert.IsType<ArchivePage>(Current);
            Tap("btnSave");
            Assert.Contains("already saved", Answer("OK"));
            Assert.Equal(archived + 1, db.GetAllArchivedData().Count);

            string sent = Email();

            string pdf = Path.Combine(TestPlatform.DataFolder, "temp.pdf");
            // The attachment must be byte-for-byte the report that the forward arrow exported to
            // temp.pdf.
            Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(Path.Combine(sent, "temp.pdf")));
            Assert.StartsWith("%PDF", File.ReadAllText(pdf));
            string message = File.ReadAllText(Path.Combine(sent, "message.txt"));
            Assert.Contains("Attachment: temp.pdf", message);

            // The database browser lists the test; opening it reads back the recorded points.
            BrowseDatabase browse = new BrowseDatabase();
            // Pushed without animation, from the archive page's navigation stack.
            Host.Platform.RunAsync(() => archive.Navigation.PushAsync(browse, false));
            // Finds the saved test by its DBID; Single throws if the browser does not list it.
            TestData listed = Host.Platform.Run(() => ((IEnumerable<TestData>)browse.FindByName<ListView>("lst").ItemsSource).Single(t => t.DBID == test.DBID));
            Assert.Equal((int)TestData.TestTypes.quickRheology, listed.TestType);
            Assert.Equal(80, listed.Rheology.R600);
            // Compares the saved text form of each point, in order, against what was written
            // before saving.
            Assert.Equal(points.Select(p => p.ToStringSaving()), PlotDataInterface.GetPlotFromFile(listed).Select(p => p.ToStringSaving()));
        }

        [Fact]
        public void ArchivePage_FromACalibrationThatHasNotRun_SavesNothing()
        {
            TestPlatform.NewApplication();
            DBInterface db = new DBInterface();
            // The current test is a quick rheology with no calibration readings, so Save from the
            // calibration page finds nothing to archive.
            TestData current = db.GetCurrentData();
            current.TestType = (int)TestData.TestTypes.quickRheology;
            db.SaveCurrentData(current);
            int archived = db.GetAllArchivedData().Count;

            Host.Platform.Start(() => new Application { MainPage = new NavigationPage(new Calibration()) });
            Tap("imgNext");
            Tap("btnSave");

            Assert.Contains("no unsaved Calibration Check data", Host.Platform.Describe(Host.Platform.Dialogs.Single()));
            Host.Platform.Answer("OK");
            Assert.Equal(archived, db.GetAllArchivedData().Count);
            // The current test's DBID is unchanged, so the refused Save stored no new current
            // record either.
            Assert.Equal(current.DBID, db.GetCurrentData().DBID);
        }

        [Fact]
        public void ManualArchive_EmailsTheRecordedPointsAsCsv_InTheUsersTemperatureUnit()
        {
            TestPlatform.NewApplication();
            Host.Platform.Run(() =>
            {
                ReadProperty.SetProperty("TempUnit", "Fahrenheit");
                // Applies the changed unit setting before the page is built.
                OptionsInterface.settingsUpdate();
            });
            try
            {
                var points = new List<ManualPlot> { new ManualPlot(0, 300, 45.5, 25), new ManualPlot(1, 600, 70, 30) };
                Host.Platform.Start(() => new Application { MainPage = new NavigationPage(new ManualArchive(9, "Manual Rheology", points)) });

                string sent = Email();

                string csv = Directory.GetFiles(sent, "*.csv").Single();
                // Temperatures are stored in °C and written in °F: 25·9/5+32 = 77 and 30·9/5+32 =
                // 86. Time, rpm and dial reading are written as given.
                Assert.Equal(new[] { "Time (s), Temp (°F), RPM, Dial Reading", "0, 77, 300, 45.5", "1, 86, 600, 70" }, File.ReadAllLines(csv));
                Assert.Contains("Attachment: " + Path.GetFileName(csv), File.ReadAllText(Path.Combine(sent, "message.txt")));
            }
            finally
            {
                // Puts the unit back to Celsius even on failure, because the properties are shared
                // with later tests.
                Host.Platform.Run(() =>
                {
                    ReadProperty.SetProperty("TempUnit", "Celsius");
                    OptionsInterface.settingsUpdate();
                });
            }
        }
    }
}
