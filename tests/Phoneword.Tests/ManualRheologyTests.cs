using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Phoneword.Data;
using Phoneword.Models;
using Xamarin.Forms;
using Xunit;

namespace Phoneword.Tests
{
    /// <summary>
    /// Manual rheology (issue 9, job 6): Home → Standard Rheology Test → Manual Rheology, the control
    /// panel's entries and buttons pressed while the Viscometer stand-in turns.
    /// </summary>
    public class ManualRheologyTests
    {
        static void Type(Page page, string name, string text)
        {
            Entry entry = page.FindByName<Entry>(name);
            entry.Text = text;
            entry.SendCompleted();
        }

        /// <summary>A button that has no name, by its text.</summary>
        static Button ButtonWithText(Element element, string text)
        {
            if (element is Button button && button.Text == text) return button;
            return ((IElementController)element).LogicalChildren.Select(child => ButtonWithText(child, text)).FirstOrDefault(b => b != null);
        }

        static List<ManualPlot> Recorded() => Host.Platform.Run(() => RheologyManual.plotData.ToList());

        [Fact]
        public void ManualRheology_RecordsAtTheSetSpeedAndInterval_ClearsOnReset_AndHandsThePointsToTheArchive()
        {
            var device = new Viscometer.Device();
            var fluid = Viscometer.Fluid.Newtonian(100);
            try
            {
                TestPlatform.StartApp(device, "M900", fluid);
                Drive.TapRow("lst", 0);
                Drive.Until(() => Host.Platform.CurrentPage is RheologyTest, "the test menu");
                Drive.TapRow("lstTimeBased", 1);
                Drive.Until(() => Host.Platform.CurrentPage is RheologyManual, "the manual page");
                var manual = (RheologyManual)Host.Platform.CurrentPage;
                int before = Recorded().Count;

                // 300 rpm, a point every 0.5 s; Record once the live reading shows the speed.
                Host.Platform.Run(() =>
                {
                    Type(manual, "txtSetRPM", "300");
                    Type(manual, "txtSetInterval", "0.5");
                });
                Drive.Until(() => manual.FindByName<Label>("lblRPM").Text == "RPM: 300", "300 rpm");
                var recording = Stopwatch.StartNew();
                Host.Platform.Run(() => manual.FindByName<Button>("btnRecord").SendClicked());
                Thread.Sleep(1200);
                // The speed changed while recording.
                Host.Platform.Run(() => Type(manual, "txtSetRPM", "600"));
                Drive.Until(() => manual.FindByName<Label>("lblRPM").Text == "RPM: 600", "600 rpm");
                Thread.Sleep(1200);
                Host.Platform.Run(() => manual.FindByName<Button>("btnRecord").SendClicked());
                double seconds = recording.Elapsed.TotalSeconds;

                List<ManualPlot> points = Recorded().Skip(before).ToList();
                Assert.InRange(points.Count, (int)(seconds / 0.5) - 2, (int)(seconds / 0.5) + 1);
                Assert.Equal(Enumerable.Range(0, points.Count).Select(i => i * 0.5), points.Select(p => p.TimeStamp));
                Assert.Equal(new[] { 300.0, 600.0 }, points.Select(p => p.RPM).Distinct());
                Assert.All(points, p => Assert.Equal(fluid.Dial(p.RPM), p.DialReading, 1));

                // Clear Graph drops every point.
                Host.Platform.Run(() => ButtonWithText(manual, "Clear Graph").SendClicked());
                Assert.Empty(Recorded());

                // A new recording, then Next: the archive page gets the points.
                Host.Platform.Run(() => manual.FindByName<Button>("btnRecord").SendClicked());
                Drive.Until(() => RheologyManual.plotData.Count >= 2, "two new points");
                Host.Platform.Run(() => manual.FindByName<ImageButton>("imgNext").SendClicked());
                Drive.Until(() => Host.Platform.CurrentPage is ManualArchive, "the archive page");
                List<ManualPlot> handed = Recorded();
                Assert.Equal(0, handed[0].TimeStamp);
                Assert.Equal(handed.Count + " points recorded", Host.Platform.Run(() => Host.Platform.CurrentPage.FindByName<Label>("lblPoints").Text));
            }
            finally
            {
                OptionsInterface.GetWifiInterface().Disconnect();
                device.Stop();
            }
        }
    }
}
