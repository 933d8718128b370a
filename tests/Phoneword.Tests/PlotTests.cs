/*
 * Checks what ctrlSkiaPlot draws and exports. Some tests build a plot in code and count
 * exact-colour pixels in its last canvas frame. Others drive the console host against a running
 * Viscometer.Device and compare saved PNG frames around a touch. Still others save the current
 * test through DBInterface, call an export method and read temp.pdf back through PdfText. All of
 * them share the stored settings, the current test row and the files in the data folders, and the
 * constructor gives each test a fresh application before any of these are touched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Phoneword.Data;
using Phoneword.Models;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace Phoneword.Tests
{
    public class PlotTests
    {
        // The dial trace of the shared time plot.
        static readonly SKColor DialTrace = new SKColor(0, 255, 0);

        /// <summary>
        /// The export methods write this file, and each export test reads it back, so every export
        /// replaces the previous one.
        /// </summary>
        static string TempPdf => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "temp.pdf");

        /// <summary>
        /// xUnit creates a new instance for each test, so each test starts from a fresh application
        /// and settings.
        /// </summary>
        public PlotTests()
        {
            // The reports read the temperature unit from the stored settings.
            TestPlatform.NewApplication();
        }

        /// <summary>
        /// The plot as RheologyResult sets it up for a run, with the given readings added.
        /// </summary>
        static ctrlSkiaPlot RheologyPlot(int seconds)
        {
            return Host.Platform.Run(() =>
            {
                // Every step runs inside Host.Platform.Run, as do all later reads of the plot's
                // canvas.
                ctrlSkiaPlot plot = new ctrlSkiaPlot();
                plot.SetTitles("Time (s)", "Temp (°C)", "Dial Reading", "RPM");
                plot.TimeBasedPlot = true;
                plot.SharedPlot = true;
                plot.SetXAxisScale(0.0, 10.0, 100.0);
                plot.SetY1AxisScale(0.0, 300.0, 10.0);
                plot.SetY2AxisScale(0.0, 600.0, 10.0);
                plot.SetY3AxisScale(20, 25, 10.0);
                // The loop adds one reading per 5 s below the given seconds, so 0 adds none. With
                // 60 it adds 12 readings from 0 to 55 s, and the third value climbs from 40 to
                // 67.5.
                for (int time = 0; time < seconds; time += 5)
                {
                    plot.AddData(time, 300, 40 + time / 2.0, 24);
                }
                return plot;
            });
        }

        static int PixelsOf(ctrlSkiaPlot plot, SKColor colour)
        {
            return Host.Platform.Run(() =>
            {
                // Only pixels exactly equal to the colour are counted; anti-aliased edges of
                // another shade are not.
                using (SKBitmap frame = SKBitmap.FromImage(plot.FindByName<SKCanvasView>("skCanvasView").LastFrame))
                {
                    return frame.Pixels.Count(pixel => pixel == colour);
                }
            });
        }

        /// <summary>
        /// The Host console (Program.Main) run on the commands, with the stored settings pointing at
        /// the Viscometer stand-in and the current test's readings those of a Newtonian fluid
        /// (600, 300, 200, 100, 6, 3 rpm read r600 and r600 / 2, 3, 6, 100, 200), opened as "Last
        /// Saved Rheology": its dial-against-speed plot is 2520x820 pixels, 100 rpm at x 500
        /// (linear) or 1700 (log).
        /// </summary>
        static void RunConsole(double r600, params string[] commands)
        {
            // The readings are r600 divided by 1, 2, 3, 6, 100 and 200, so r600 = 60 stores 60,
            // 30, 20, 10, 0.6 and 0.3.
            DBInterface db = new DBInterface();
            TestData test = db.GetCurrentData();
            test.Rheology.R600 = r600;
            test.Rheology.R300 = r600 / 2;
            test.Rheology.R200 = r600 / 3;
            test.Rheology.R100 = r600 / 6;
            test.Rheology.R6 = r600 / 100;
            test.Rheology.R3 = r600 / 200;
            db.SaveCurrentData(test);
            var device = new Viscometer.Device();
            // The port the device returns is written into the settings below before Main runs, so
            // the app connects to this device.
            int port = device.Start(0, "M900", Viscometer.Fluid.Newtonian(100));
            File.WriteAllText(Host.Platform.PropertiesPath, "{\"DefaultDevice\":\"Model M900\",\"IPAddress\":\"127.0.0.1\",\"PortNumber\":\"" + port + "\"}");
            // The original input is kept and restored in finally, so later tests do not read from
            // the scripted reader.
            TextReader input = Console.In;
            try
            {
                // Three fixed input lines come before the caller's commands, one command per line.
                Console.SetIn(new StringReader("pick lst 0\npick lst 2\nanswer OK\n" + string.Join("\n", commands)));
                Host.Program.Main();
            }
            finally
            {
                Console.SetIn(input);
                // Disconnecting and stopping in finally frees the link and the device even when
                // Main or an assertion throws.
                OptionsInterface.GetWifiInterface().Disconnect();
                device.Stop();
            }
        }

        static string Png(string name) => Path.Combine(TestPlatform.DataFolder, name + ".png");

        /// <summary>
        /// The held frame is the released one with the read-out's lines drawn over it as the
        /// dial-against-speed plot draws them (25 px text from 120, 55, a line every 27 px), apart
        /// from the touch line's columns; the release leaves the frame shown before the touch.
        /// </summary>
        static void AssertReadOut(string before, string held, string released, int touchX, params string[] lines)
        {
            // The release must give back a file byte-for-byte equal to the one saved before the
            // touch.
            Assert.Equal(File.ReadAllBytes(before), File.ReadAllBytes(released));
            using (SKBitmap expected = SKBitmap.Decode(released))
            using (SKBitmap shown = SKBitmap.Decode(held))
            using (var canvas = new SKCanvas(expected))
            using (var paint = new SKPaint { Style = SKPaintStyle.StrokeAndFill, Color = new SKColor(100, 100, 100), IsAntialias = true, TextSize = 25 })
            {
                // The expected held frame is the released frame with the lines drawn at y = 55,
                // 82, 109, 136 and so on.
                for (int i = 0; i < lines.Length; i++) canvas.DrawText(lines[i], 120, 55 + 27 * i, paint);
                canvas.Flush();
                int differing = 0;
                // Columns within 2 px of touchX (five columns, touchX-2 to touchX+2) are skipped;
                // any other pixel that differs fails the test.
                for (int x = 0; x < shown.Width; x++)
                    for (int y = 0; y < shown.Height; y++)
                        if (Math.Abs(x - touchX) > 2 && shown.GetPixel(x, y) != expected.GetPixel(x, y)) differing++;
                Assert.Equal(0, differing);
            }
        }

        [Fact]
        public void TouchCommand_HoldsTheNearestReadingsReadOutOnTheResultPlot_UntilReleased()
        {
            // With r600 = 60, 100 rpm reads a dial of 10, and the viscosity 300 × dial / rpm = 300
            // × 10 / 100 gives 30.0.
            RunConsole(60, "plot " + Png("before"), "touch 520 400", "plot " + Png("held"), "touch", "plot " + Png("released"));

            // The fit is read at its own point nearest 100 rpm: 3·200^(13/19) = 112.7 rpm.
            AssertReadOut(Png("before"), Png("held"), Png("released"), 520, "RPM = 100", "Dial = 10.0", "Visc = 30.0", "Fit = 11.3");
        }

        [Fact]
        public void TouchOnALogSpeedAxis_ReadsBackTheSpeedTouched()
        {
            // After the log-axis switch, x 1700 is 100 rpm, so the read-out is the same as on the
            // linear axis.
            RunConsole(60, "tap isLogX", "plot " + Png("logBefore"), "touch 1700 400", "plot " + Png("logHeld"), "touch", "plot " + Png("logReleased"));

            AssertReadOut(Png("logBefore"), Png("logHeld"), Png("logReleased"), 1700, "RPM = 100", "Dial = 10.0", "Visc = 30.0", "Fit = 11.3");
        }

        [Fact]
        public void ResultPlot_OfATestWithNoReadings_IsDrawnWhole()
        {
            // Every fitted dial is NaN; the dial axis keeps 0 to 50 and the readings are drawn on it.
            RunConsole(0, "plot " + Png("noReadings"));

            // The assertion needs at least one pixel exactly equal to SKColors.Salmon.
            using (SKBitmap shown = SKBitmap.Decode(Png("noReadings")))
            {
                Assert.Contains(SKColors.Salmon, shown.Pixels);
            }
        }

        [Fact]
        public void RheologyReadings_AreDrawnOnTheCanvas()
        {
            // With no readings added, not one pixel has the trace colour.
            ctrlSkiaPlot plot = RheologyPlot(0);
            Assert.Equal(0, PixelsOf(plot, DialTrace));

            // Two readings 60 s apart give a trace long enough to pass 500 pixels.
            Host.Platform.Run(() =>
            {
                plot.AddData(0, 300, 40, 24);
                plot.AddData(60, 300, 70, 24);
            });

            Assert.True(PixelsOf(plot, DialTrace) > 500);
        }

        [Fact]
        public void ExportPDF_WritesTheCurrentTestsReadingsAndResults()
        {
            DBInterface db = new DBInterface();
            TestData test = db.GetCurrentData();
            // Test type 0 gives the rheology title with the device name and leaves out the
            // pressure-loss table.
            test.TestType = 0;
            test.DeviceName = "Model M900";
            test.RheologyComments = "Mud 7 after shearing";
            test.Rheology.R600 = 61.5;
            test.Rheology.R300 = 38.2;
            test.Rheology.PV = 23.3;
            db.SaveCurrentData(test);
            ctrlSkiaPlot plot = RheologyPlot(60);

            Host.Platform.Run(() => plot.ExportPDF(new List<ManualPlot>()));

            List<string> lines = PdfText.Lines(TempPdf);
            Assert.Equal("Rheology Test Results - Model M900", lines[0]);
            Assert.Contains("Comments: Mud 7 after shearing", lines);
            // SkipWhile finds the first "R600 (DR)"; each label is followed by its value, and the
            // R300 pair follows right after.
            Assert.Equal(new[] { "R600 (DR)", "61.5", "R300 (DR)", "38.2" }, lines.SkipWhile(line => line != "R600 (DR)").Take(4));
            Assert.Equal(new[] { "PV", "23.3" }, lines.SkipWhile(line => line != "PV").Take(2));
            Assert.DoesNotContain("Pressure Loss Results", lines);
        }

        [Fact]
        public void ExportPDF_OfAHydraulicsTest_AddsThePressureLossTableAndTheWellGeometry()
        {
            DBInterface db = new DBInterface();
            TestData test = db.GetCurrentData();
            // Test type 4 gives the hydraulics title and adds the pressure-loss table and the well
            // depth.
            test.TestType = 4;
            test.WellDepth = 12000;
            db.SaveCurrentData(test);
            ctrlSkiaPlot plot = RheologyPlot(60);

            Host.Platform.Run(() => plot.ExportPDF(new List<ManualPlot>()));

            List<string> lines = PdfText.Lines(TempPdf);
            Assert.Equal("Hydraulics Analysis Results", lines[0]);
            Assert.Contains("Pressure Loss Results", lines);
            // The depth is expected with a thousands separator: 12000 becomes "12,000".
            Assert.Equal(new[] { "Well Depth (ft)", "12,000" }, lines.SkipWhile(line => line != "Well Depth (ft)").Take(2));
        }

        [Fact]
        public void ExportPDFCalibration_WritesEachSpeedsDeviationAndFailsTheCalibrationOnOneOverLimit()
        {
            DBInterface db = new DBInterface();
            TestData test = db.GetCurrentData();
            // Viscosity is 300 × DR / rpm, so 600 rpm gives 300 × 59 / 600 = 29.5 and 300 rpm
            // gives 33.0. Deviation is the expected DR minus the measured one: 59.4 - 59.0 = 0.4
            // passes, while 30.0 - 33.0 = -3.0 fails.
            test.CalibrationData.CalibrationViscosity = 30;
            test.CalibrationData.CalibrationComments = "Standard 30 cP";
            test.CalibrationData.MeasuredR600 = 59.0;
            test.CalibrationData.MeasuredR300 = 33.0;
            test.CalibrationData.MeasuredR200 = 20.0;
            test.CalibrationData.MeasuredR100 = 10.5;
            db.SaveCurrentData(test);
            ctrlSkiaPlot plot = RheologyPlot(60);

            Host.Platform.Run(() => plot.ExportPDFCalibration());

            List<string> lines = PdfText.Lines(TempPdf);
            Assert.Contains("Comments: Standard 30 cP", lines);
            // RPM, DR, Visc, Expected DR, Deviation, Pass/Fail
            Assert.Equal(new[] { "600", "59.0", "29.5", "59.4", "0.4", "Pass" }, lines.SkipWhile(line => line != "600").Take(6));
            Assert.Equal(new[] { "300", "33.0", "33.0", "30.0", "-3.0", "Fail" }, lines.SkipWhile(line => line != "300").Take(6));
            // The single failing speed makes the last row an overall Fail.
            Assert.Equal(new[] { "Calibration Result", "Fail" }, lines.TakeLast(2));
        }

        [Fact]
        public void ExportPDFTestBuilder_WritesTheBuiltTestsSteps()
        {
            // Both steps share the name the export is asked for, and they are listed in step order
            // as RPM, duration and temperature.
            TestBuilderDatabase.Instance().SaveItem(new List<TestBuilderStep>
            {
                new TestBuilderStep { Name = "Plot steps", StepNumber = 0, RPM = 600, Duration = 10, Temperature = 49 },
                new TestBuilderStep { Name = "Plot steps", StepNumber = 1, RPM = 300, Duration = 20, Temperature = 50 }
            });
            ctrlSkiaPlot plot = RheologyPlot(60);

            Host.Platform.Run(() => plot.ExportPDFTestBuilder("Plot steps"));

            List<string> lines = PdfText.Lines(TempPdf);
            Assert.Equal(new[] { "RPM", "Time", "T(°C)", "600", "10", "49", "300", "20", "50" }, lines.SkipWhile(line => line != "RPM").Take(9));
        }
    }
}
