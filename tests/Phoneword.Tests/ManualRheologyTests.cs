using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Phoneword.Data;
using Phoneword.Models;
using Xunit;
using static Phoneword.Tests.Drive;

namespace Phoneword.Tests
{
    /// <summary>
    /// Manual rheology: Home → Standard Rheology Test → Manual Rheology, the control
    /// panel's entries and buttons pressed while the Viscometer stand-in turns.
    /// </summary>
    public class ManualRheologyTests
    {
        static List<ManualPlot> Recorded() => Host.Platform.Run(() => RheologyManual.plotData.ToList());

        [Fact]
        public void ManualRheology_RecordsAtTheSetSpeedAndInterval_ClearsOnReset_AndHandsThePointsToTheArchive()
        {
            var device = new Viscometer.Device();
            var fluid = Viscometer.Fluid.Newtonian(100);
            try
            {
                TestPlatform.StartApp(device, "M900", fluid);
                TapRow("lst", 0);
                OnPage<RheologyTest>();
                TapRow("lstTimeBased", 1);
                OnPage<RheologyManual>();
                int before = Recorded().Count;

                // 300 rpm, a point every 0.5 s; Record once the live reading shows the speed.
                Type("txtSetRPM", "300", completed: true);
                Type("txtSetInterval", "0.5", completed: true);
                Until(() => Text("lblRPM") == "RPM: 300", "300 rpm");
                var recording = Stopwatch.StartNew();
                Tap("btnRecord");
                Thread.Sleep(1200);
                // The speed changed while recording.
                Type("txtSetRPM", "600", completed: true);
                Until(() => Text("lblRPM") == "RPM: 600", "600 rpm");
                Thread.Sleep(1200);
                Tap("btnRecord");
                double seconds = recording.Elapsed.TotalSeconds;

                List<ManualPlot> points = Recorded().Skip(before).ToList();
                Assert.InRange(points.Count, (int)(seconds / 0.5) - 2, (int)(seconds / 0.5) + 1);
                Assert.Equal(Enumerable.Range(0, points.Count).Select(i => i * 0.5), points.Select(p => p.TimeStamp));
                Assert.Equal(new[] { 300.0, 600.0 }, points.Select(p => p.RPM).Distinct());
                Assert.All(points, p => Assert.Equal(fluid.Dial(p.RPM), p.DialReading, 1));

                // Clear Graph drops every point.
                Tap("Clear Graph");
                Assert.Empty(Recorded());

                // A new recording, then Next: the archive page gets the points.
                Tap("btnRecord");
                Until(() => RheologyManual.plotData.Count >= 2, "two new points");
                // Back, the page opened again from the menu: Record records at 200 rpm beside the 600 rpm points.
                Back();
                OnPage<RheologyTest>();
                TapRow("lstTimeBased", 1);
                OnPage<RheologyManual>();
                Type("txtSetRPM", "200", completed: true);
                Type("txtSetInterval", "0.5", completed: true);
                Until(() => Text("lblRPM") == "RPM: 200", "200 rpm");
                Tap("btnRecord");
                Until(() => RheologyManual.plotData.Any(p => p.RPM == 200), "a point at 200 rpm");
                Tap("imgNext");
                OnPage<ManualArchive>();
                List<ManualPlot> handed = Recorded();
                Assert.Equal(0, handed[0].TimeStamp);
                Assert.Equal(handed.Count + " points recorded", Text("lblPoints"));
                // The emailed CSV holds both speeds.
                string outbox = Path.Combine(TestPlatform.DataFolder, "outbox");
                string[] sent = Directory.Exists(outbox) ? Directory.GetDirectories(outbox) : new string[0];
                Tap("btnEmail");
                string csv = Directory.GetFiles(Directory.GetDirectories(outbox).Except(sent).Single(), "*.csv").Single();
                Assert.Equal(new[] { "600", "200" }, File.ReadLines(csv).Skip(1).Select(line => line.Split(", ")[2]).Distinct());
            }
            finally
            {
                OptionsInterface.GetWifiInterface().Disconnect();
                device.Stop();
            }
        }
    }
}
