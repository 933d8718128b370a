using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Phoneword.Data;
using Phoneword.Models;
using Viscometer;
using Xamarin.Forms;
using Xunit;
using static Phoneword.Tests.Drive;

namespace Phoneword.Tests
{
    /// <summary>Calibration and temperature calibration, from Home's "Calibrations".</summary>
    public class CalibrationTests : IDisposable
    {
        readonly Viscometer.Device device = new Viscometer.Device();
        readonly StringWriter log = new StringWriter();

        public CalibrationTests()
        {
            device.Log = TextWriter.Synchronized(log);
        }

        public void Dispose()
        {
            OptionsInterface.GetWifiInterface().Disconnect();
            device.Stop();
        }

        /// <summary>The app on Home, connected to the instrument, with a fresh current test.</summary>
        void Start(Fluid fluid)
        {
            TestPlatform.StartApp(device, "M900", fluid);
            DBInterface db = new DBInterface();
            TestData current = db.GetCurrentData();
            current.CalibrationData = new CalibrationData();
            db.SaveCurrentData(current);
        }

        /// <summary>The last command the instrument received that starts with the prefix.</summary>
        string Last(string prefix) => log.ToString().Split('\n').Select(l => l.Trim()).LastOrDefault(l => l.StartsWith(prefix));

        static string Comments() => "calibration " + Guid.NewGuid().ToString("N");

        [Fact]
        public async Task Calibration_OfA100cPFluid_MeasuresTheStandardReadings_FitNearOne_AndIsArchived()
        {
            Fluid fluid = Fluid.Newtonian(100);
            Start(fluid);
            TapRow("lst", 2);
            OnPage<Calibration>();
            string comments = Comments();
            Type("txtComments", comments, completed: true);
            // The sample temperature is read first (about 5 s at 300 rpm).
            Tap("imgSampleTemp");
            Until(() => Enabled("imgSampleTemp"), "the sample temperature", 10);
            Assert.Equal("25.00", Text("txtSampleTemp"));

            // With the link down Play is refused each time it is pressed, and starts once it is back.
            Interface900 wifi = OptionsInterface.GetWifiInterface();
            wifi.Disconnect();
            for (int press = 0; press < 2; press++)
            {
                Tap("imgPlay");
                Assert.StartsWith("ALERT Connection Error:", Answer("OK"));
            }
            await wifi.Connect();

            // Conditioning, then 600, 300, 200 and 100 rpm, one step time each.
            Tap("imgPlay");
            // At the end the run is archived, and a copy is stored as the current test.
            Until(() => SyncDB.Instance().GetItemsNotDone().Any(i => i.CalibrationComments == comments && i.CalibrationMeasuredR100 > 0), "the end of the run", 5 * 15 + 10);
            Assert.True(Enabled("imgPlay"));

            foreach (int rpm in new[] { 600, 300, 200, 100 })
            {
                string[] shown = Text("txtR" + rpm).Split('/');
                double standard = double.Parse(shown[0]), measured = double.Parse(shown[1]);
                Assert.Equal(fluid.Dial(rpm), measured, 1);
                // The standard R600 is 100/0.505 = 198.0, the others 100·rpm/300.
                Assert.InRange(measured, standard * 0.99, standard * 1.011);
            }
            Assert.InRange(double.Parse(Text("lblFitCoefficient")), 0.9999, 1);
            Assert.Contains("< S100", log.ToString());
            Until(() => Last("< S") == "< S0", "the motor stopped", 2);

            // Forward: the report names the model; Save finds the run archived already.
            Tap("imgNext");
            Assert.Equal("Calibration Results - Model M900", PdfText.Lines(Path.Combine(TestPlatform.DataFolder, "temp.pdf"))[0]);
            Tap("btnSave");
            Assert.Contains("already saved", Answer("OK"));

            // The finished run is in the database browser's archive.
            TestData archived = new DBInterface().GetAllArchivedData().Single(t => t.CalibrationData.CalibrationComments == comments);
            Assert.Equal((int)TestData.TestTypes.calibration, archived.TestType);
            Assert.Equal(100, archived.CalibrationData.CalibrationViscosity);
            Assert.Equal(25, archived.CalibrationData.CalibrationTemperature, 1);
            Assert.Equal(fluid.Dial(600), archived.CalibrationData.MeasuredR600.Value, 1);
            Assert.Equal(fluid.Dial(100), archived.CalibrationData.MeasuredR100.Value, 1);

            // Back on the page, run again with no averaging window (each step's last reading)
            // while the motor keeps 10 rpm short of 600: that reading is left out, and the run
            // still ends and is archived without it.
            Host.Platform.Run(() => { Application.Current.Properties["AveragingTime"] = "0"; OptionsInterface.settingsUpdate(); });
            Tap("imgPrevious");
            OnPage<Calibration>();
            string shortOf600 = Comments();
            Type("txtComments", shortOf600, completed: true);
            Tap("imgPlay");
            Until(() => Last("< S") == "< S600", "the 600 rpm step", 20);
            wifi.SetSpeed(590);
            Until(() => SyncDB.Instance().GetItemsNotDone().Any(i => i.CalibrationComments == shortOf600), "the end of the second run", 5 * 15 + 10);
            Assert.Equal("198.0", Text("txtR600"));
            TestData second = new DBInterface().GetAllArchivedData().Single(t => t.CalibrationData.CalibrationComments == shortOf600);
            Assert.Equal(0, second.CalibrationData.MeasuredR600.Value);
            Assert.Equal(fluid.Dial(300), second.CalibrationData.MeasuredR300.Value, 1);
            Assert.Equal(fluid.Dial(100), second.CalibrationData.MeasuredR100.Value, 1);
        }

        [Fact]
        public async Task Calibration_BeforeTheSampleTemperatureIsRead_DoesNotStart()
        {
            Start(Fluid.Newtonian(100));
            TapRow("lst", 2);
            OnPage<Calibration>();
            // With nothing stored the reference viscosity is 100 cP.
            Assert.Equal("100", Text("txtReferenceVisc"));
            Tap("imgPlay");
            Assert.Contains("Please update \"Sample Temp\"", Answer("OK"));
            Thread.Sleep(600);
            Assert.DoesNotMatch(@"< S[1-9]", log.ToString());
            Assert.True(Enabled("imgPlay"));

            // With the link down the reading is refused each time it is asked for, and leaves
            // nothing behind: once the link is back, the temperature stays unread until asked.
            Interface900 wifi = OptionsInterface.GetWifiInterface();
            wifi.Disconnect();
            for (int press = 0; press < 2; press++)
            {
                Tap("imgSampleTemp");
                Assert.StartsWith("ALERT Connection Error:", Answer("OK"));
            }
            await wifi.Connect();
            Thread.Sleep(1500);
            Assert.Equal("0.00", Text("txtSampleTemp"));

            // Previous stops what runs (here the temperature reading, 5 s at 300 rpm).
            Tap("imgSampleTemp");
            Until(() => Last("< S") == "< S300", "the reading started", 2);
            Tap("imgPrevious");
            Until(() => Last("< S") == "< S0", "the motor stopped", 2);
        }

        /// <summary>The sensor reading of a row, measured with its button (10 s).</summary>
        static double Measure(int row, string calibrationTemp)
        {
            ViewCell cell = Rows("listData")[row];
            Entry[] entries = Host.Platform.Run(() => cell.View.LogicalChildren.OfType<Entry>().ToArray());
            Type(entries[0], calibrationTemp);
            Button measure = Host.Platform.Run(() => cell.View.LogicalChildren.OfType<Button>().Single());
            Tap(measure);
            Until(() => measure.Text == "Wait" || measure.Text == "Waiting", "the measurement to start", 2);
            Until(() => measure.Text == "Measure", "the measurement", 15);
            return double.Parse(Host.Platform.Run(() => entries[1].Text), CultureInfo.CurrentCulture);
        }

        static string Stored(string key) => Host.Platform.Run(() => ReadProperty.ReadString(ReadProperty.GetProperty(key, null)));

        [Fact]
        public void TemperatureCalibration_TwoPointsGiveSlopeAndOffset_StoredAndSent_ResetStoresOneAndZero()
        {
            device.HeatTimeConstant = 0.5;
            Start(Fluid.Newtonian(100));
            TapRow("lst", 2);
            OnPage<Calibration>();
            Tap("btnCalibrateTemperature");
            OnPage<TemperatureCalibration>();
            double sample = 0;
            Interface900.DataUpdatedHandler take = d => sample = d.SampleTemp;
            OptionsInterface.GetWifiInterface().OnDataUpdated += take;

            // The sensor in the cup at room temperature reads 25 °C while the reference shows
            // 24; then the instrument's heater brings the cup to 65 °C, where the reference
            // shows 66.
            double low = Measure(0, "24");
            OptionsInterface.GetWifiInterface().SetHeating(65);
            Until(() => sample > 64.95, "the cup at 65 °C", 10);
            double high = Measure(1, "66");
            Assert.Equal(25, low, 1);
            Assert.Equal(65, high, 1);

            Tap("btnCalculate");
            double slope = (24 - 66) / (low - high), offset = 45 - slope * (low + high) / 2;
            Assert.Contains("Calibration sucessful.\n\nSlope = " + slope + "\nOffset = " + offset, Answer("OK"));
            Assert.InRange(slope, 1.04, 1.06);
            Assert.InRange(offset, -2.4, -2.1);
            Assert.Equal(slope, double.Parse(Stored("TemperatureCalibrationSlope"), CultureInfo.InvariantCulture));
            Assert.Equal(offset, double.Parse(Stored("TemperatureCalibrationOffset"), CultureInfo.InvariantCulture));
            string sent = string.Format(CultureInfo.InvariantCulture, "< t{0:F4},{1:F3}", slope, offset);
            Until(() => Last("< t") == sent, sent, 2);
            // The instrument now reports the cup, back at room temperature, as the reference would.
            Until(() => Math.Abs(sample - 24) < 0.05, "the calibrated reading", 10);
            OptionsInterface.GetWifiInterface().OnDataUpdated -= take;

            Tap("btnReset");
            Assert.Contains("Are you sure you want to reset calibrations?", Answer("Yes"));
            Assert.Contains("Slope = 1\nOffset = 0", Answer("OK"));
            Assert.Equal("1.0", Stored("TemperatureCalibrationSlope"));
            Assert.Equal("0.0", Stored("TemperatureCalibrationOffset"));
            Until(() => Last("< t") == "< t1.0000,0.0000", "the reset sent", 2);
        }

        [Fact]
        public void TemperatureCalibration_WithoutTwoDifferentReadings_IsRejected_AndNothingIsStored()
        {
            Start(Fluid.Newtonian(100));
            TapRow("lst", 2);
            OnPage<Calibration>();
            Tap("btnCalibrateTemperature");
            OnPage<TemperatureCalibration>();
            Tap("btnCalculate");
            Assert.Contains("Temperature slope calculated to be infinite. Calculation rejected.", Answer("OK"));
            Assert.Equal("", Stored("TemperatureCalibrationSlope"));
            Assert.DoesNotContain("< t", log.ToString());
        }
    }
}
