using System.Linq;
using Phoneword.Data;
using Xamarin.Forms;
using Xunit;

namespace Phoneword.Tests
{
    public class AppTests
    {
        [Fact]
        public void App_StartsOnHome_ListsItsModules_AndConnects()
        {
            var device = new Viscometer.Device();
            try
            {
                TestPlatform.StartApp(device);
                HomePage home = Assert.IsType<HomePage>(Host.Platform.CurrentPage);
                var modules = Host.Platform.Run(() => home.FindByName<ListView>("lst").ItemsSource.Cast<ModuleNames>().Select(m => m.ModuleTitle).ToList());
                Assert.Equal(new[] { "Standard Rheology Test", "Hydraulics Analysis", "Calibrations", "Settings", "Browse Database" }, modules);
                Assert.True(OptionsInterface.GetWifiInterface().IsConnected);
            }
            finally
            {
                OptionsInterface.GetWifiInterface().Disconnect();
                device.Stop();
            }
        }
    }
}
