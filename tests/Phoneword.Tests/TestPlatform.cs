using System;
using System.IO;
using Phoneword.Data;
using Viscometer;
using Xamarin.Forms;
using Xunit;

// Every test shares the app's static state (Application.Current, the shared Interface900, the
// SQLite stores), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Phoneword.Tests
{
    /// <summary>
    /// The Host's platform stand-in, started once, with the local application data folder pointed at
    /// a fresh folder.
    /// </summary>
    public static class TestPlatform
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "phoneword-tests-" + Guid.NewGuid().ToString("N"));

        static TestPlatform()
        {
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            Host.Platform.Init();
        }

        /// <summary>A plain Application as Application.Current, with no stored properties.</summary>
        public static Application NewApplication()
        {
            return Host.Platform.Run(() =>
            {
                var app = new Application();
                app.Properties.Clear();
                return app;
            });
        }

        /// <summary>
        /// Starts the instrument stand-in on 127.0.0.1 and App as the platform starts it, with the
        /// stored settings pointing at the instrument and the shortest timings the Settings page
        /// accepts; the shared Interface900 is connected to the instrument when this returns. The
        /// stores start as on a fresh install: no test records, no saved builder tests.
        /// </summary>
        public static App StartApp(Viscometer.Device device, string model = "M900", Fluid fluid = null)
        {
            SyncDB.Instance().DeleteAllItems();
            foreach (string name in TestBuilderDatabase.Instance().GetTestBuilderNames())
                TestBuilderDatabase.Instance().DeleteItemByName(name);
            int port = device.Start(0, model, fluid ?? Fluid.Newtonian(100));
            Interface900 wifi = OptionsInterface.GetWifiInterface();
            if (wifi.IsConnected) wifi.Disconnect();
            var app = (App)Host.Platform.Start(() =>
            {
                var created = new App();
                created.Properties.Clear();
                created.Properties["DefaultDevice"] = "Model " + model;
                created.Properties["IPAddress"] = "127.0.0.1";
                created.Properties["PortNumber"] = port.ToString();
                created.Properties["StepTime"] = "15";
                created.Properties["ConditioningTime"] = "0";
                created.Properties["AveragingTime"] = "2";
                created.Properties["TempTolerance"] = "2";
                created.Properties["TempUnit"] = "Celsius";
                OptionsInterface.settingsUpdate();
                return created;
            });
            if (!wifi.IsConnected)
            {
                wifi.UpdateSettings("127.0.0.1", port, "Model " + model);
                wifi.Connect().Wait();
            }
            return app;
        }
    }
}
