/*
 * Starts the app the way a new process would and drives its pages through the Drive helpers and
 * Host.Platform. Two tests run against a Viscometer.Device whose port is stored as the connection
 * setting. StartAsNewProcess resets the shared state that outlives a test: the Wi-Fi link,
 * HomePage's static auto-connect flag, the properties file and any pending dialogs. Each test must
 * reset that state before starting the app. Tests that open the link disconnect it again in
 * finally, so no later test starts already connected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Phoneword.Data;
using Viscometer;
using Xamarin.Forms;
using Xunit;
using static Phoneword.Tests.Drive;

namespace Phoneword.Tests
{
    public class AppTests
    {
        /// <summary>
        /// Starts App as a fresh process does: the stored settings are those in the properties
        /// file, the shared Interface900 is down and HomePage's once-per-process auto-connect is
        /// armed again. Nothing connects by hand.
        /// </summary>
        static void StartAsNewProcess(Dictionary<string, string> stored)
        {
            Directory.CreateDirectory(TestPlatform.DataFolder); // the platform, on the tests' data folder
            Interface900 wifi = OptionsInterface.GetWifiInterface();
            if (wifi.IsConnected) wifi.Disconnect();
            // Sets HomePage's private static field by reflection. If the field is renamed,
            // GetField returns null and SetValue throws, so this line must follow the field's
            // name.
            typeof(HomePage).GetField("autoConnect", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            // A null dictionary means nothing stored: File.Delete does not throw when the file is
            // already absent.
            if (stored == null) File.Delete(Host.Platform.PropertiesPath);
            else File.WriteAllText(Host.Platform.PropertiesPath, JsonConvert.SerializeObject(stored));
            // Clears dialogs left by an earlier test, so the assertions on Dialogs see only this
            // start's prompts.
            Host.Platform.Dialogs.Clear();
            Host.Platform.Start(() => new App());
        }

        [Fact]
        public void StoredDevice_StartsOnHome_ListsItsModules_AndConnectsOnItsOwn()
        {
            var device = new Viscometer.Device();
            // The returned port becomes the stored PortNumber below, so the app reaches this
            // device without a prompt.
            int port = device.Start(0, "M900", Fluid.Newtonian(100));
            try
            {
                StartAsNewProcess(new Dictionary<string, string> { ["DefaultDevice"] = "Model M900", ["IPAddress"] = "127.0.0.1", ["PortNumber"] = port.ToString() });

                HomePage home = Assert.IsType<HomePage>(Current);
                // Reads the list's titles through Host.Platform.Run; the list order is the Home
                // row order that the Walk test taps by index.
                var modules = Host.Platform.Run(() => home.FindByName<ListView>("lst").ItemsSource.Cast<ModuleNames>().Select(m => m.ModuleTitle).ToList());
                Assert.Equal(new[] { "Standard Rheology Test", "Hydraulics Analysis", "Calibrations", "Settings", "Browse Database" }, modules);
                // The status line under the title polls the link once a second, on the main thread.
                InterfaceStatus status = Host.Platform.Run(() => home.Descendants().OfType<InterfaceStatus>().Single());
                var onMainThread = new System.Collections.Concurrent.ConcurrentQueue<bool>();
                // Records, for each StatusText change, whether it was raised on the main thread. A
                // ConcurrentQueue is used because the handler may run on any thread.
                status.PropertyChanged += (sender, e) => { if (e.PropertyName == "StatusText") onMainThread.Enqueue(Host.Platform.IsMainThread); };
                // Requires at least one recorded change as well as the final text, so the
                // main-thread check below has something to check.
                Until(() => Named<Label>(status, "lblStatus").Text == "Model M900 - WiFi Connected" && onMainThread.Count > 0, "Home shows the connection");
                // No recorded false means every StatusText change came on the main thread.
                Assert.DoesNotContain(false, onMainThread);
                Assert.True(OptionsInterface.GetWifiInterface().IsConnected);
                Assert.Empty(Host.Platform.Dialogs);
            }
            finally
            {
                OptionsInterface.GetWifiInterface().Disconnect();
                device.Stop();
            }
        }

        [Fact]
        public void NoStoredDevice_AsksForTheDevice_CancelShowsTheConnectionError_AndIsAskedAgainNextStart()
        {
            // No properties file, so no DefaultDevice, and the app asks for one.
            StartAsNewProcess(null);

            Assert.Equal("ACTION SHEET Please Select Device: [Model M900/Model 800E/Cancel]", Answer("Cancel"));

            // The answer "Cancel" is taken as the device name, which is why the error names it.
            Assert.StartsWith("ALERT Connection Error: WiFi Connection to Cancel could not be established.", Answer("OK"));
            Assert.False(OptionsInterface.GetWifiInterface().IsConnected);
            // No address was stored, so none was tried.
            Assert.False(Host.Platform.Run(() => ReadProperty.PropertyExist("IPAddress")));

            // Nor the Cancel: quit (the sleep stores the properties) and start again asks again.
            Host.Platform.Run(() => Application.Current.SendSleep());
            // The properties written by the sleep, read back as the next start will see them.
            var kept = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Host.Platform.PropertiesPath));
            Assert.False(kept.ContainsKey("DefaultDevice"));
            // Restarts with exactly what was kept, so a second prompt shows the cancel was not
            // stored.
            StartAsNewProcess(kept);
            Assert.Equal("ACTION SHEET Please Select Device: [Model M900/Model 800E/Cancel]", Answer("Cancel"));
            // Dismisses the second connection error so no dialog is left pending.
            Answer("OK");
        }

        [Fact]
        public void Walk_HomesModulesAndTheRheologyTests_OpenTheirPages_AndComeBack()
        {
            var device = new Viscometer.Device();
            try
            {
                TestPlatform.StartApp(device);
                OnPage<HomePage>();
                // Same order as the titles checked in the first test: row i of Home's list opens
                // modules[i].
                var modules = new[] { typeof(RheologyTest), typeof(HydraulicsInput), typeof(Calibration), typeof(MainPage), typeof(BrowseDatabase) };
                for (int row = 0; row < modules.Length; row++)
                {
                    TapRow("lst", row);
                    Until(() => Current.GetType() == modules[row], "Home's row " + row + " opens " + modules[row].Name);
                    Tap("imgPrevious");
                    OnPage<HomePage>();
                }

                TapRow("lst", 0);
                OnPage<RheologyTest>();
                // Each entry is a list name, the row to tap and the title the setup page must
                // show.
                var setups = new[] { ("lst", 0, "Standard Rheology Test Setup"), ("lst", 1, "Quick Rheology Test Setup"), ("lstTimeBased", 0, "Continuous Rheology Test Setup") };
                foreach ((string list, int row, string title) in setups)
                {
                    TapRow(list, row);
                    OnPage<RheologySetup>();
                    Assert.Equal(title, Text("testName"));
                    // The page lets go only with a sampling interval within half the averaging time.
                    Type("txtSetInterval", "1");
                    Tap("imgPrevious");
                    OnPage<RheologyTest>();
                }

                TapRow("lst", 2);
                OnPage<RheologyResult>();
                // Nothing has been run yet.
                Assert.Equal("ALERT Alert: Current test is missing raw plot information. [OK]", Answer("OK"));
                Tap("imgPrevious");
                OnPage<RheologyTest>();

                TapRow("lstTimeBased", 1);
                OnPage<RheologyManual>();
                Tap("imgPrevious");
                OnPage<RheologyTest>();

                TapRow("lstTimeBased", 2);
                OnPage<TestBuilder>();
                Tap("imgPrevious");
                OnPage<RheologyTest>();

                // The logo returns straight to Home from a module page.
                Tap("imgLogo");
                OnPage<HomePage>();
                // The whole walk must have raised no dialog other than the one answered above.
                Assert.Empty(Host.Platform.Dialogs);
            }
            finally
            {
                OptionsInterface.GetWifiInterface().Disconnect();
                device.Stop();
            }
        }
    }
}
