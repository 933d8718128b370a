using System;
using System.IO;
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
    }
}
