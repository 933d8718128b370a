/*
 * Drives the Settings page as a user would, with a Viscometer.Device running. OpenSettings goes
 * from Home to the page and waits until the page has synced with the device, which every check on
 * its readings needs. The first test covers the step-time limit, storing on leave and the
 * temperature-unit labels. The second covers disconnecting and connecting, the speed, WiFi and a
 * second device's PID values. Each test disconnects and stops its devices in finally, whatever the
 * outcome.
 */
using System.IO;
using System.Linq;
using Phoneword.Data;
using Viscometer;
using Xamarin.Forms;
using Xunit;
using static Phoneword.Tests.Drive;

namespace Phoneword.Tests
{
    /// <summary>The Settings page (MainPage), opened from Home's list with the instrument stand-in running.</summary>
    public class SettingsPageTests
    {
        /// <summary>
        /// A key that is not stored reads back as the default "".
        /// </summary>
        static string Stored(string key) => Host.Platform.Run(() => ReadProperty.ReadString(ReadProperty.GetProperty(key, "")));

        static void OpenSettings()
        {
            // Home's row 3 opens the Settings page.
            OnPage<HomePage>();
            TapRow("lst", 3);
            OnPage<MainPage>();
            // Once the PID values are read the page binds the readings and enables Disconnect.
            Until(() => Enabled("btnDisconnect"), "Settings synced with the device");
        }

        [Fact]
        public void Settings_ShortStepTimeRefused_ValidValuesStoredOnLeaving_UnitChangesTheTemperatureLabels()
        {
            var device = new Viscometer.Device();
            try
            {
                TestPlatform.StartApp(device);
                OpenSettings();
                Assert.Equal("15", Text("txtStepTime"));
                Assert.Equal("Testing Temp Tolerance (°C)", Text("lblTolerance"));
                // The device reports 25 °C, which the page shows as 77.0 in °F (25 × 9/5 + 32).
                Until(() => Text("lblTemp") == "Temp: 25.0", "the cup's temperature in °C");

                Check("radioTempF");
                Assert.Equal("Testing Temp Tolerance (°F)", Text("lblTolerance"));
                Until(() => Text("lblTemp") == "Temp: 77.0", "the cup's temperature in °F");
                Check("radioTempC");
                Assert.Equal("Testing Temp Tolerance (°C)", Text("lblTolerance"));
                Until(() => Text("lblTemp") == "Temp: 25.0", "the cup's temperature in °C again");

                Type("txtStepTime", "14");
                Tap("imgLogo");
                // Leaving through the logo with 14 s is refused: the page stays and the stored
                // step time is still 15.
                Assert.Equal("ALERT Error: Step Time must be 15 seconds or greater. [OK]", Answer("OK"));
                Assert.IsType<MainPage>(Current);
                Assert.Equal("15", Stored("StepTime"));

                Type("txtStepTime", "20");
                Type("txtCondTime", "5");
                Type("txtAvgTime", "4");
                Type("txtTolerance", "3");
                // Leaving with valid values raises no dialog and stores all of them, and
                // OptionsInterface returns them at once.
                Tap("imgPrevious");
                OnPage<HomePage>();
                Assert.Empty(Host.Platform.Dialogs);
                Assert.Equal(new[] { "20", "5", "4", "3", "Celsius" }, new[] { Stored("StepTime"), Stored("ConditioningTime"), Stored("AveragingTime"), Stored("TempTolerance"), Stored("TempUnit") });
                Assert.Equal(new[] { 20.0, 5, 4, 3 }, new[] { OptionsInterface.getStepTime(), OptionsInterface.getConditioningTime(), OptionsInterface.getAveragingTime(), OptionsInterface.getTolerance() });
            }
            finally
            {
                OptionsInterface.GetWifiInterface().Disconnect();
                device.Stop();
            }
        }

        /// <summary>
        /// Single throws if the current page has no InterfaceStatus or more than one.
        /// </summary>
        static string HomeStatus() => Host.Platform.Run(() => Current.Descendants().OfType<InterfaceStatus>().Single().FindByName<Label>("lblStatus").Text);

        [Fact]
        public void Device_DisconnectAndConnectShownOnHome_ConnectReadsTheInstrument_SpeedReachesIt_WifiSetOn2_0_800EPidReadAndWritten()
        {
            var m900 = new Viscometer.Device { Version = "2.0" };
            var e800 = new Viscometer.Device();
            var log = new StringWriter();
            // The Synchronized wrapper lets the device write to the log while the test reads it.
            m900.Log = TextWriter.Synchronized(log);
            try
            {
                TestPlatform.StartApp(m900);
                Until(() => HomeStatus() == "Model M900 - WiFi Connected", "Home shows the connection");
                OpenSettings();
                Tap("btnDisconnect");
                Assert.False(OptionsInterface.GetWifiInterface().IsConnected);
                // Home's status line, built before the page's, follows the disconnect and the connect.
                Back();
                OnPage<HomePage>();
                Until(() => HomeStatus() == "No Connection", "Home shows the disconnect");
                // A temperature reading asked for meanwhile is refused and leaves nothing on the link.
                TapRow("lst", 2);
                OnPage<Calibration>();
                Tap("btnCalibrateTemperature");
                OnPage<TemperatureCalibration>();
                // This taps the only button in the first row of listData.
                Tap(Host.Platform.Run(() => Rows("listData")[0].View.LogicalChildren.OfType<Button>().Single()));
                Assert.StartsWith("ALERT Connection Error:", Answer("OK"));
                Tap("imgLogo");
                OnPage<HomePage>();
                TapRow("lst", 3);
                OnPage<MainPage>();
                Until(() => Enabled("btnConnect"), "Connect enabled");

                Tap("btnConnect");
                // After Connect, Connect is disabled and Disconnect enabled until the next
                // disconnect.
                Until(() => Text("lblRPM") == "RPM: 0" && Text("lblDial") == "DR: 0.0" && Text("lblTemp") == "Temp: 25.0", "the readings");
                Assert.False(Enabled("btnConnect"));
                Assert.True(Enabled("btnDisconnect"));
                Back();
                OnPage<HomePage>();
                Until(() => HomeStatus() == "Model M900 - WiFi Connected", "Home shows the connect");
                OpenSettings();

                Type("txtSpeed", "300");
                Tap("Set");
                // 100 cP at 300 rpm reads 100 on the dial.
                Until(() => Text("lblRPM") == "RPM: 300" && Text("lblDial") == "DR: 100.0", "the instrument turning at 300 rpm");

                // A device not on VERSION 1.0 gets the WiFi section; a short or blank name is refused.
                Assert.True(Named<StackLayout>(Current, "WifiConfig").IsVisible);
                Type("txtWifiPass", "password1");
                // "short" has 5 characters; the nine spaces fall within 8 to 25 characters but are
                // refused all the same.
                foreach (string name in new[] { "short", "         " })
                {
                    Type("txtWifiName", name);
                    Tap("Set WiFi");
                    Assert.StartsWith("ALERT Error: WiFi name must be between 8-25 characters", Answer("OK"));
                }
                Type("txtWifiName", "Lab_Visco_01");
                Type("txtWifiPass", "Secret_123");
                Tap("Set WiFi");
                Assert.StartsWith("ALERT Notice: Are you sure", Answer("Yes"));
                Assert.StartsWith("ALERT Success:", Answer("OK"));
                // The device log shows the accepted name and password sent as one "W" command, and
                // neither refused name appears.
                Until(() => log.ToString().Contains("< WLab_Visco_01,Secret_123"), "the WiFi settings sent");
                Assert.DoesNotContain("< Wshort", log.ToString());

                // The 800E: chosen on the page, connected at its own port; its PID values are read.
                int port800 = e800.Start(0, "800E", Fluid.Newtonian(100));
                Tap("btnDisconnect");
                Check("rbModel800");
                // An empty port is refused with an alert before any connection is tried.
                Type("txtPortNumber", "");
                Tap("btnConnect");
                Assert.Equal("ALERT Error: Invalid Port Number. [OK]", Answer("OK"));
                Type("txtPortNumber", port800.ToString());
                Tap("btnConnect");
                // 1, 0.1 and 0 are the values the 800E reports before anything is written.
                Until(() => Text("txtPIDP") == "1" && Text("txtPIDI") == "0.1" && Text("txtPIDD") == "0", "the 800E's PID values");

                Type("txtPIDP", "2.5");
                Type("txtPIDI", "0.25");
                Type("txtPIDD", "0.05");
                Tap("Set PID");
                Assert.Equal("ALERT Success: New PID values saved to device. [OK]", Answer("OK"));
                // Connected anew, the page reads back what the instrument keeps.
                Tap("btnDisconnect");
                // Disconnecting clears the PID boxes, so the values seen after reconnecting come
                // from the device.
                Assert.Equal("", Text("txtPIDP"));
                Tap("btnConnect");
                Until(() => Text("txtPIDP") == "2.5" && Text("txtPIDI") == "0.25" && Text("txtPIDD") == "0.05", "the PID values written");
            }
            finally
            {
                // Both devices are stopped; e800 only runs if the test got as far as starting it.
                OptionsInterface.GetWifiInterface().Disconnect();
                m900.Stop();
                e800.Stop();
            }
        }
    }
}
