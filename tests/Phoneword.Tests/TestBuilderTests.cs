using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Phoneword.Data;
using Phoneword.Models;
using Xamarin.Forms;
using Xunit;

namespace Phoneword.Tests
{
    /// <summary>
    /// Test builder (issue 9, job 5): Home → Standard Rheology Test → Test Builder, its rows pressed
    /// through the list view's templated cells, then the built test run on the result page against
    /// the Viscometer stand-in.
    /// </summary>
    public class TestBuilderTests
    {
        /// <summary>Answers the oldest dialog, once it has come, after checking its text.</summary>
        static void Answer(string expected, string answer)
        {
            Drive.Until(() => Host.Platform.Dialogs.Count > 0, expected);
            Assert.Contains(expected, Host.Platform.Describe(Host.Platform.Dialogs[0]));
            Host.Platform.Answer(answer);
        }

        static T InRow<T>(ListView list, int row, string name) => (T)list.TemplatedItems[row].FindByName(name);

        static void Type(ListView list, int row, string name, string text)
        {
            Entry entry = InRow<Entry>(list, row, name);
            entry.Text = text;
            entry.SendCompleted();
        }

        /// <summary>Each row as the user sees it: "RPM/run time/temperature".</summary>
        static List<string> Rows(ListView list)
        {
            return Enumerable.Range(0, list.TemplatedItems.Count)
                .Select(r => string.Join("/", new[] { "txtRPM", "txtDuration", "txtTemperature" }.Select(n => InRow<Entry>(list, r, n).Text)))
                .ToList();
        }

        [Fact]
        public void TestBuilder_ShowsTheDefaultTests_KeepsANewTestsSteps_AndRunsThem()
        {
            var device = new Viscometer.Device();
            var log = new StringWriter();
            device.Log = TextWriter.Synchronized(log);
            try
            {
                TestPlatform.StartApp(device);
                Drive.TapRow("lst", 0);
                Drive.Until(() => Host.Platform.CurrentPage is RheologyTest, "the test menu");
                Drive.TapRow("lstTimeBased", 2);
                Drive.Until(() => Host.Platform.CurrentPage is TestBuilder, "the test builder");
                var builder = (TestBuilder)Host.Platform.CurrentPage;
                Picker tests = Host.Platform.Run(() => builder.FindByName<Picker>("cbTestBuilder"));
                ListView steps = Host.Platform.Run(() => builder.FindByName<ListView>("listData"));

                // First open: the two standard plans, the first one's steps listed.
                Assert.Equal(new[] { "Quick Rheology", "Standard Rheology" }, Host.Platform.Run(() => tests.Items.ToList()));
                Assert.Equal(new[] { "600", "600", "300", "200", "100", "6", "3" }, Host.Platform.Run(() => Rows(steps).Select(r => r.Split('/')[0]).ToList()));

                // A new test with three one-second steps (-1: no temperature target), saved.
                Host.Platform.Run(() => builder.FindByName<Button>("btnAddTest").SendClicked());
                Answer("Name of Test?", "Short");
                Host.Platform.Run(() =>
                {
                    for (int i = 0; i < 3; i++) builder.FindByName<Button>("btnAdd").SendClicked();
                    string[] rpm = { "300", "100", "600" };
                    for (int row = 0; row < 3; row++)
                    {
                        Type(steps, row, "txtRPM", rpm[row]);
                        Type(steps, row, "txtDuration", "1");
                        Type(steps, row, "txtTemperature", "-1");
                    }
                    Label save = builder.FindByName<Label>("ButtonLabel");
                    save.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(save);
                });
                Answer("Test Step successfully saved", "OK");

                // Reloaded from the store: another test picked, then this one again.
                Host.Platform.Run(() => tests.SelectedIndex = 0);
                Host.Platform.Run(() => tests.SelectedIndex = 2);
                Assert.Equal(new[] { "300/1/-1", "100/1/-1", "600/1/-1" }, Host.Platform.Run(() => Rows(steps)));

                // The last step moved up, the first deleted.
                Host.Platform.Run(() => InRow<ImageButton>(steps, 2, "btnUp").SendClicked());
                Assert.Equal(new[] { "300/1/-1", "600/1/-1", "100/1/-1" }, Host.Platform.Run(() => Rows(steps)));
                Host.Platform.Run(() => InRow<ImageButton>(steps, 0, "btnDelete").SendClicked());
                Answer("delete selected Test Step", "OK");
                Assert.Equal(new[] { "600/1/-1", "100/1/-1" }, Host.Platform.Run(() => Rows(steps)));

                // Next: the unsaved edit is saved on request, and the result page runs the test.
                Host.Platform.Run(() => builder.FindByName<ImageButton>("imgNext").SendClicked());
                Answer("Save changes to test \"Short\"", "OK");
                Answer("Test Step successfully saved", "OK");
                Drive.Until(() => Host.Platform.CurrentPage is RheologyResult, "the result page");
                var result = (RheologyResult)Host.Platform.CurrentPage;
                Assert.Equal("Test Builder - Short", Host.Platform.Run(() => result.FindByName<Label>("lblTestType").Text));

                int logStart = log.ToString().Length;
                Host.Platform.Run(() => result.FindByName<ImageButton>("imgPlay").SendClicked());
                Drive.Until(() => result.FindByName<Label>("lblStatus").Text == "Test stopped", "the end of the run", 20);

                // The instrument turned at each step's speed in the saved order, then stopped.
                List<string> speeds = Regex.Matches(log.ToString().Substring(logStart), @"< S(\S+)").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                Assert.Equal(new[] { "600", "100", "0" }, speeds.Where((s, i) => i == 0 || s != speeds[i - 1]));

                // The run is archived with its captured readings, at both speeds.
                TestData archived = new DBInterface().GetAllArchivedData().Last(t => t.TestName == "Short");
                Assert.Equal(8, archived.TestType);
                List<ManualPlot> points = PlotDataInterface.GetPlotFromFile(archived);
                Assert.Equal(new[] { 600.0, 100.0 }, points.Select(p => p.RPM).Where(r => r > 0).Distinct());
                Assert.All(points.Where(p => p.RPM > 0), p => Assert.Equal(Viscometer.Fluid.Newtonian(100).Dial(p.RPM), p.DialReading, 1));
            }
            finally
            {
                OptionsInterface.GetWifiInterface().Disconnect();
                device.Stop();
            }
        }
    }
}
