using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Phoneword.Data;
using Phoneword.Models;
using Viscometer;
using Xamarin.Forms;
using Xunit;
using static Phoneword.Tests.Drive;

namespace Phoneword.Tests
{
    /// <summary>
    /// Rheology tests run as a user runs them: Home, "Standard Rheology Test", a test in the list,
    /// its setup page, Next, then the result page's play button, against the Viscometer stand-in.
    /// </summary>
    public class RheologyRunTests
    {
        static double Shown(string label) => double.Parse(Text(label), CultureInfo.CurrentCulture);

        /// <summary>From Home to the result page of a test in one of RheologyTest's lists, through its setup page.</summary>
        static void OpenTest(string list, int row, string temperature)
        {
            TapRow("lst", 0);
            Assert.IsType<RheologyTest>(Current);
            TapRow(list, row);
            Assert.IsType<RheologySetup>(Current);
            Type("txtTemperature", temperature);
            Type("txtSetInterval", "1");
            Check("radioTempTolerance");
            Tap("btnSetRPM");
            Assert.IsType<RheologyResult>(Current);
        }

        /// <summary>Presses play and waits until the play button comes back at the end of the run.</summary>
        static void Run(int seconds)
        {
            Tap("imgPlay");
            Assert.False(Enabled("imgPlay"));
            Until(() => Enabled("imgPlay"), "the end of the test", seconds);
        }

        [Fact]
        public void QuickTest_ReadsTheFluid_ShowsTheFit_IsArchivedAndReported()
        {
            // Yield stress + power law: the fit has all three parameters to find.
            var fluid = new Fluid(10, 0.5, 0.7);
            var device = new Viscometer.Device();
            string pdf = Path.Combine(TestPlatform.DataFolder, "temp.pdf");
            File.Delete(pdf);
            try
            {
                TestPlatform.StartApp(device, "M900", fluid);
                List<int> archivedBefore = new DBInterface().GetAllArchivedData().Select(t => t.DBID).ToList();
                OpenTest("lst", 1, "25");
                // Heat to 25 °C (the cup is there), then 600, 300, 200, 100, 6, 3 rpm for 15 s each.
                Run(120);

                double[] rpms = { 600, 300, 200, 100, 6, 3 };
                double[] dials = rpms.Select(fluid.Dial).ToArray();
                string[] labels = { "lblR600", "lblR300", "lblR200", "lblR100", "lblR6", "lblR3" };
                for (int i = 0; i < 6; i++)
                    Assert.Equal(dials[i], Shown(labels[i]), 0.06);
                // API RP 13D: Bingham values from the readings, the three-parameter model from the
                // 600, 300 and 3/6 rpm readings, in dial units.
                double pv = dials[0] - dials[1], yp = 2 * dials[1] - dials[0];
                Assert.Equal(pv, Shown("lblPV"), 0.6);
                Assert.Equal(yp, Shown("lblYP"), 0.6);
                Assert.Equal(2 * dials[5] - dials[4], Shown("lblLSYP"), 0.6);
                Assert.Equal(fluid.N, Shown("lblMPLN"), 0.01);
                Assert.Equal(fluid.K / Fluid.StressPerDial, Shown("lblMPLK"), 0.005);
                Assert.Equal(fluid.TauY / Fluid.StressPerDial, Shown("lblMPLTY"), 0.15);

                // On to the archive page: the report is written as the result page goes.
                Tap("imgNext");
                Assert.IsType<ArchivePage>(Current);
                List<string> report = PdfText.Lines(pdf);
                Assert.Equal("Rheology Test Results - Model M900", report[0]);
                List<string> readings = report.SkipWhile(line => line != "R600 (DR)").ToList();
                for (int i = 0; i < 6; i++)
                    Assert.Equal(dials[i], double.Parse(readings[2 * i + 1], CultureInfo.CurrentCulture), 0.06);
                List<string> results = report.SkipWhile(line => line != "PV").ToList();
                Assert.Equal("YP", results[2]);
                Assert.Equal(pv, double.Parse(results[1], CultureInfo.CurrentCulture), 0.15);
                Assert.Equal(yp, double.Parse(results[3], CultureInfo.CurrentCulture), 0.15);

                // It is in the archive already: the archive page's Save adds no second copy.
                Tap("btnSave");
                Assert.Contains("already saved", Answer("OK"));

                // The database browser lists the finished test once, with its readings.
                Tap("imgLogo");
                TapRow("lst", 4);
                BrowseDatabase browse = Assert.IsType<BrowseDatabase>(Current);
                List<TestData> listed = Host.Platform.Run(() => ((IEnumerable<TestData>)browse.FindByName<ListView>("lst").ItemsSource).ToList());
                TestData archived = Assert.Single(listed, t => !archivedBefore.Contains(t.DBID));
                Assert.Equal("Quick Rheology Test", archived.TestName);
                Assert.Equal((int)TestData.TestTypes.quickRheology, archived.TestType);
                Assert.Equal(25, archived.Rheology.Temperature);
                double[] stored = { archived.Rheology.R600, archived.Rheology.R300, archived.Rheology.R200, archived.Rheology.R100, archived.Rheology.R6, archived.Rheology.R3 };
                for (int i = 0; i < 6; i++)
                    Assert.Equal(dials[i], stored[i], 0.01);
                // The current test (Last Saved Rheology) still holds it, in a row of its own.
                TestData current = new DBInterface().GetCurrentData();
                Assert.NotEqual(archived.DBID, current.DBID);
                Assert.Equal(archived.Rheology.R600, current.Rheology.R600);
            }
            finally
            {
                OptionsInterface.GetWifiInterface().Disconnect();
                device.Stop();
            }
        }

        [Fact]
        public void ContinuousTest_StepsFromTheMaximumDownToTheMinimumRpm()
        {
            var device = new Viscometer.Device();
            var log = new StringWriter();
            device.Log = TextWriter.Synchronized(log);
            try
            {
                TestPlatform.StartApp(device, "M900", Fluid.Newtonian(30));
                // -1: no heating phase.
                OpenTest("lstTimeBased", 0, "-1");
                Type("txtMinRPM", "6");
                Type("txtMaxRPM", "96");
                int sent = log.ToString().Length;
                // (96 - 6) / 23 gives the least number of speeds, 5: 10 s each, a ratio of 2 apart.
                Run(80);

                List<double> speeds = Regex.Matches(log.ToString().Substring(sent), @"< S(\S+)")
                    .Select(m => Math.Round(double.Parse(m.Groups[1].Value, CultureInfo.CurrentCulture), 6)).ToList();
                Assert.Equal(new double[] { 96, 48, 24, 12, 6, 0 }, speeds);
            }
            finally
            {
                OptionsInterface.GetWifiInterface().Disconnect();
                device.Stop();
            }
        }
    }
}
