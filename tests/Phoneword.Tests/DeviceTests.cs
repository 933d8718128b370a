using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Viscometer;
using Xunit;

namespace Phoneword.Tests
{
    /// <summary>
    /// Interface900 joined over TCP to the Viscometer stand-in on 127.0.0.1. Interface900.socket is
    /// static, so each test makes its own Interface900 and disconnects it in the end.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        readonly Viscometer.Device device = new Viscometer.Device();
        readonly BlockingCollection<ProcessedData> readings = new BlockingCollection<ProcessedData>();

        public DeviceTests()
        {
            // OnDataUpdated reads the temperature unit from the stored settings.
            TestPlatform.NewApplication();
        }

        public void Dispose()
        {
            device.Stop();
        }

        Interface900 Link(string model, Fluid fluid)
        {
            int port = device.Start(0, model, fluid);
            var link = new Interface900("127.0.0.1", port, "Model " + model);
            link.OnDataUpdated += readings.Add;
            return link;
        }

        /// <summary>The next published reading that matches, within 3 s.</summary>
        ProcessedData Next(Func<ProcessedData, bool> match)
        {
            DateTime deadline = DateTime.Now.AddSeconds(3);
            ProcessedData data;
            while (readings.TryTake(out data, Math.Max(0, (int)(deadline - DateTime.Now).TotalMilliseconds)))
                if (match(data)) return data;
            throw new TimeoutException("no matching reading");
        }

        [Fact]
        public async Task M900_ReadingsFollowTheSpeed_DisconnectStopsTheMotor()
        {
            Fluid fluid = Fluid.Newtonian(100);
            var log = new StringWriter();
            device.Log = TextWriter.Synchronized(log);
            Interface900 link = Link("M900", fluid);
            bool connected = false, disconnected = false;
            link.OnConnected += (host, port) => connected = true;
            link.OnDisconnected += (host, port) => disconnected = true;
            try
            {
                await link.Connect();
                Assert.True(connected && link.IsConnected);
                ProcessedData still = Next(d => true);
                Assert.Equal(0, still.RPM);
                Assert.Equal(0, still.DR);

                link.SetSpeed(300);
                ProcessedData turning = Next(d => d.RPM == 300);
                // 100 cP at 300 rpm reads 100 on the dial.
                Assert.Equal(fluid.Dial(300), turning.DR, 2);
                Assert.Equal(100, turning.Viscosity, 2);
                Assert.Equal(1.7023 * 300, turning.ShearRate, 2);

                link.Disconnect();
                Assert.True(disconnected);
                Assert.False(link.IsConnected);
                // The motor is stopped and the M900's temperature display reset before the link closes.
                Assert.EndsWith("< S0\n< WPH610,0\n", log.ToString().Replace("\r", ""));
            }
            finally
            {
                link.Disconnect();
            }
        }

        [Fact]
        public async Task Model800E_RecordDerivedFromDialAndSpeed_VersionAndPid()
        {
            var fluid = new Fluid(5, 0.8, 0.6);
            var log = new StringWriter();
            device.Log = TextWriter.Synchronized(log);
            Interface900 link = Link("800E", fluid);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // On a tablet set to a comma-decimal language the device's numbers still go both ways
            // with a decimal point.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // With nothing answered while connecting, no record waits in the link; a slow
                // version answer is waited for.
                device.Silent = true;
                await link.Connect();
                link.SetHeating(0);
                Assert.True(SpinWait.SpinUntil(() => log.ToString().Contains("< Q0"), 3000));
                device.Silent = false;
                device.ReplyDelay = 600;
                Assert.True(link.getVersion());

                link.SetHeating(48.5);
                link.SetSpeed(200);
                ProcessedData d = Next(r => r.RPM == 200 && r.SetTemp == 48.5);
                // The 800E sends only speed, temperatures and dial; the rest is derived from them.
                double dial = Math.Round(fluid.Dial(200), 2);
                Assert.Equal(dial, d.DR, 6);
                Assert.Equal(0.2088 * 1.067 * dial, d.ShearStress, 6);
                Assert.Equal(1.7023 * 200, d.ShearRate, 6);
                Assert.Equal(dial * 300 / 200, d.Viscosity, 6);
                // The cup lies between the room's 25 °C and the heater's target.
                Assert.InRange(Phoneword.Data.TemperatureInterface.convertToCelsius(double.Parse(d.DisplayTemp)), 25, 48.5);

                link.Set800ETemperatureCalibration(1.5, -2);
                link.Set800EPIDCalibration(2.5, 0.25, 0.05);
                // The slow answer is waited for, past a record already in the link.
                ProcessedData pid = link.Get800EPIDCalibration();
                Assert.Equal(new[] { 2.5, 0.25, 0.05 }, new[] { pid.PID_P, pid.PID_I, pid.PID_D });
                Assert.Contains("< t1.5000,-2.000\n", log.ToString().Replace("\r", ""));

                // Polling resumes after the exchanges.
                Next(r => r.RPM == 200);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                link.Disconnect();
            }
        }

        [Fact]
        public async Task Connect_NobodyListening_RaisesConnectionFailed()
        {
            Interface900 link = Link("M900", Fluid.Newtonian(100));
            device.Stop();
            bool failed = false;
            link.OnConnectionFailed += (host, port) => failed = true;
            try
            {
                await link.Connect();
                Assert.True(failed);
                Assert.False(link.IsConnected);
            }
            finally
            {
                link.Disconnect();
            }
        }

        [Fact]
        public async Task SilentDevice_IsDroppedByTheWatchdogAfter10s()
        {
            Interface900 link = Link("M900", Fluid.Newtonian(100));
            var dropped = new ManualResetEventSlim();
            link.OnDisconnected += (host, port) => dropped.Set();
            try
            {
                await link.Connect();
                Next(d => true);
                device.Silent = true;
                Stopwatch quiet = Stopwatch.StartNew();
                // An unanswered PID read gives up after 5 s and lets the polls and the watchdog go on.
                Assert.Null(link.Get800EPIDCalibration());

                Assert.True(dropped.Wait(15000));
                Assert.True(quiet.Elapsed.TotalSeconds > 9.5, "dropped after " + quiet.Elapsed);
                Assert.False(link.IsConnected);
            }
            finally
            {
                link.Disconnect();
            }
        }
    }
}
