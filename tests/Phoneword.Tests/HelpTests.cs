/*
 * Starts the app against a Viscometer.Device and checks the help dialog on the home page and on
 * every listed page. The home alert must match its whole text exactly. Each other page is pushed
 * on the navigation stack in turn, its help image is tapped, and the alert must contain its help
 * text.
 */
using System;
using System.Collections.Generic;
using Phoneword.Data;
using Phoneword.Models;
using Xamarin.Forms;
using Xunit;
using static Phoneword.Tests.Drive;

namespace Phoneword.Tests
{
    public class HelpTests
    {
        [Fact]
        public void EachPagesHelpButton_ShowsItsText()
        {
            // Each page as its caller creates it, with the help text it should show.
            var pages = new List<(Func<Page> create, string key)>
            {
                (() => new MainPage(), HelpFile.Keys.Settings),
                (() => new RheologyTest(0), HelpFile.Keys.Rheology),
                (() => new RheologySetup(0, "Standard Rheology Test", false), HelpFile.Keys.RheologySetup),
                (() => new RheologyResult(0, "Standard Rheology Test", false), HelpFile.Keys.RheologyResult),
                (() => new RheologyManual(9, "Manual Rheology"), HelpFile.Keys.ManualRheology),
                (() => new ManualArchive(9, "Manual Rheology", new List<ManualPlot>()), HelpFile.Keys.ManualArchive),
                (() => new TestBuilder(8, 8), HelpFile.Keys.TestBuilder),
                (() => new HydraulicsInput(), HelpFile.Keys.Hydraulics),
                (() => new HydraulicsResult(4, "Standard Rheology Test", false), HelpFile.Keys.HydraulicsResult),
                (() => new ArchivePage(false), HelpFile.Keys.DataArchival),
                (() => new Calibration(), HelpFile.Keys.Calibration),
                (() => new TemperatureCalibration(), HelpFile.Keys.TemperatureCalibration),
                (() => new BrowseDatabase(), HelpFile.Keys.DatabaseView),
            };
            // The app connects over Wi-Fi to this device when it starts.
            var device = new Viscometer.Device();
            try
            {
                TestPlatform.StartApp(device);
                // Alerts raised during startup are dropped, so Answer's oldest dialog is the help
                // alert.
                Host.Platform.Dialogs.Clear();
                OnPage<HomePage>();
                Tap("imgHelp");
                Assert.Equal("ALERT Home: " + HelpFile.GetHelp(HelpFile.Keys.HomeStart) + " [Close]", Answer("Close"));

                foreach ((Func<Page> create, string key) in pages)
                {
                    // Each page is pushed without animation on the main thread and covers the
                    // previous one; Current is then the new page.
                    Host.Platform.RunAsync(() => Current.Navigation.PushAsync(create(), false));
                    Tap("imgHelp");
                    // Only the text after ": " is checked; the part before it is left unchecked.
                    Assert.Contains(": " + HelpFile.GetHelp(key), Answer("Close"));
                }
            }
            finally
            {
                // Disconnecting and stopping the device lets a later test start the app and its
                // own device again.
                OptionsInterface.GetWifiInterface().Disconnect();
                device.Stop();
            }
        }
    }
}
