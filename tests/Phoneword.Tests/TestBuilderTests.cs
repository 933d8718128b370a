using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Phoneword.Data;
using Phoneword.Models;
using Xamarin.Forms;
using Xunit;
using static Phoneword.Tests.Drive;

namespace Phoneword.Tests
{
    /// <summary>
    /// Test builder: Home → Standard Rheology Test → Test Builder, its rows pressed
    /// through the list view's templated cells, then the built test run on the result page against
    /// the Viscometer stand-in.
    /// </summary>
    public class TestBuilderTests
    {
        static T InRow<T>(int row, string name) where T : Element => Named<T>(Rows("listData")[row], name);

        /// <summary>Each row as the user sees it: "RPM/run time/temperature".</summary>
        static List<string> Steps() => Rows("listData")
            .Select(row => string.Join("/", new[] { "txtRPM", "txtDuration", "txtTemperature" }.Select(n => Named<Entry>(row, n).Text))).ToList();

        [Fact]
        public void TestBuilder_ShowsTheDefaultTests_KeepsANewTestsSteps_AndRunsThem()
        {
            var device = new Viscometer.Device();
            var log = new StringWriter();
            device.Log = TextWriter.Synchronized(log);
            try
            {
                TestPlatform.StartApp(device);
                TapRow("lst", 0);
                OnPage<RheologyTest>();
                // A setup page left with Back stores its sampling interval, here 0, and the wait for
                // temperature (tolerance); the builder runs below still capture (at 0.5 s).
                TapRow("lst", 1);
                OnPage<RheologySetup>();
                Type("txtSetInterval", "0");
                Check("radioTempTolerance");
                Back();
                OnPage<RheologyTest>();
                TapRow("lstTimeBased", 2);
                Picker tests = Named<Picker>(OnPage<TestBuilder>(), "cbTestBuilder");

                // First open: the two standard plans, the first one's steps listed.
                Assert.Equal(new[] { "Quick Rheology", "Standard Rheology" }, Host.Platform.Run(() => tests.Items.ToList()));
                Assert.Equal(new[] { "600", "600", "300", "200", "100", "6", "3" }, Host.Platform.Run(() => Steps().Select(r => r.Split('/')[0]).ToList()));

                // Saved as loaded: each step keeps its stored state (the first one conditions).
                List<string> states = TestBuilderDatabase.Instance().GetItem("Quick Rheology").Select(s => s.State).ToList();
                Assert.Equal("Cond", states[0]);
                Tap("ButtonLabel");
                Assert.Contains("Test Step successfully saved", Answer("OK"));
                Assert.Equal(states, TestBuilderDatabase.Instance().GetItem("Quick Rheology").Select(s => s.State));
                object quick = Host.Platform.Run(() => ReadProperty.GetProperty("Quick Rheology", null));

                // A new test with a step, removed: nothing asked about its edits.
                Tap("btnAddTest");
                Answer("Gone");
                Tap("btnAdd");
                Tap("btnRemoveTest");
                Assert.Contains("delete the current test", Answer("OK"));
                Until(() => !tests.Items.Contains("Gone"), "the test removed");
                Assert.Equal(0, Host.Platform.Run(() => Host.Platform.Dialogs.Count));

                // A new test with three one-second steps (-1: no temperature target), saved.
                Tap("btnAddTest");
                Assert.Contains("Name of Test?", Answer("Short"));
                Host.Platform.Run(() =>
                {
                    for (int i = 0; i < 3; i++) Tap("btnAdd");
                    string[] rpm = { "300", "100", "600" };
                    for (int row = 0; row < 3; row++)
                    {
                        Type(InRow<Entry>(row, "txtRPM"), rpm[row], completed: true);
                        Type(InRow<Entry>(row, "txtDuration"), "1", completed: true);
                        Type(InRow<Entry>(row, "txtTemperature"), "-1", completed: true);
                    }
                    Tap("ButtonLabel");
                });
                Assert.Contains("Test Step successfully saved", Answer("OK"));

                // Reloaded from the store: another test picked, then this one again.
                Host.Platform.Run(() => tests.SelectedIndex = 0);
                Host.Platform.Run(() => tests.SelectedIndex = 2);
                Assert.Equal(new[] { "300/1/-1", "100/1/-1", "600/1/-1" }, Host.Platform.Run(Steps));

                // The last step moved up, the first deleted.
                Tap(InRow<ImageButton>(2, "btnUp"));
                Assert.Equal(new[] { "300/1/-1", "600/1/-1", "100/1/-1" }, Host.Platform.Run(Steps));

                // Another test picked with the move unsaved: saved on request as this test, the other's copy kept.
                Host.Platform.Run(() => tests.SelectedIndex = 0);
                Assert.Contains("Save changes to test \"Short\"", Answer("OK"));
                Assert.Contains("Test Step successfully saved", Answer("OK"));
                Assert.Equal(quick, Host.Platform.Run(() => ReadProperty.GetProperty("Quick Rheology", null)));
                Host.Platform.Run(() => tests.SelectedIndex = 2);
                Assert.Equal(new[] { "300/1/-1", "600/1/-1", "100/1/-1" }, Host.Platform.Run(Steps));
                Tap(InRow<ImageButton>(0, "btnDelete"));
                Assert.Contains("delete selected Test Step", Answer("OK"));
                Assert.Equal(new[] { "600/1/-1", "100/1/-1" }, Host.Platform.Run(Steps));

                // Next: the unsaved edit is saved on request, and the result page runs the test.
                Tap("imgNext");
                Assert.Contains("Save changes to test \"Short\"", Answer("OK"));
                Assert.Contains("Test Step successfully saved", Answer("OK"));
                OnPage<RheologyResult>();
                Assert.Equal("Test Builder - Short", Text("lblTestType"));

                int logStart = log.ToString().Length;
                Tap("imgPlay");
                Until(() => Text("lblStatus") == "Test stopped", "the end of the run", 20);

                // The instrument turned at each step's speed in the saved order, then stopped.
                List<string> speeds = Regex.Matches(log.ToString().Substring(logStart), @"< S(\S+)").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                Assert.Equal(new[] { "600", "100", "0" }, speeds.Where((s, i) => i == 0 || s != speeds[i - 1]));

                // The run is archived with its captured readings, at both speeds.
                TestData archived = new DBInterface().GetAllArchivedData().Last(t => t.TestName == "Short");
                Assert.Equal(8, archived.TestType);
                List<ManualPlot> points = PlotDataInterface.GetPlotFromFile(archived);
                Assert.Equal(new[] { 600.0, 100.0 }, points.Select(p => p.RPM).Where(r => r > 0).Distinct());
                Assert.All(points.Where(p => p.RPM > 0), p => Assert.Equal(Viscometer.Fluid.Newtonian(100).Dial(p.RPM), p.DialReading, 1));

                // Back on the builder, Next goes on to the result page again.
                Back();
                OnPage<TestBuilder>();
                Tap("imgNext");
                OnPage<RheologyResult>();

                // A stored plan with a speed the instrument reports rounded (33.333 as 33.33) and two
                // heat-until-temperature steps, the last step one of them, runs to its end.
                device.HeatTimeConstant = 0.5;
                TestBuilderDatabase.Instance().SaveItem(new List<TestBuilderStep>
                {
                    new TestBuilderStep { Name = "Heats", StepNumber = 1, State = "Rotate", RPM = 33.333, Duration = 1, Temperature = -1 },
                    new TestBuilderStep { Name = "Heats", StepNumber = 2, State = "Heat", RPM = 300, Duration = -1, Temperature = 40 },
                    new TestBuilderStep { Name = "Heats", StepNumber = 3, State = "Heat", RPM = 300, Duration = -1, Temperature = 45 },
                });
                Host.Platform.RunAsync(() => Current.Navigation.PushAsync(new RheologyResult(8, "Heats", false), false));
                Assert.Equal("Test Builder - Heats", Text("lblTestType"));
                logStart = log.ToString().Length;
                Tap("imgPlay");
                Until(() => Text("lblStatus") == "Test stopped", "the end of the stored plan", 20);
                // The heater is set to each heat step's temperature, then off.
                Until(() => log.ToString().Substring(logStart).Contains("< Q0"), "the heater off");
                Assert.Equal(new[] { "40", "45", "0" }, Regex.Matches(log.ToString().Substring(logStart), @"< Q(\S+)").Cast<Match>().Select(m => m.Groups[1].Value).Where(q => q != "-1"));
                Assert.Contains(new DBInterface().GetAllArchivedData(), t => t.TestName == "Heats" && t.TestType == 8);
            }
            finally
            {
                OptionsInterface.GetWifiInterface().Disconnect();
                device.Stop();
            }
        }
    }
}
