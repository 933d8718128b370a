/*
 * Drives the app through the Drive helpers against a simulated viscometer, with the hydraulics
 * inputs typed as a user would. It checks that the inputs survive a trip to the rheology menu and
 * back, and runs a quick rheology test with no heating. The losses and ECD shown are checked
 * against an independent Calculations run on the archived readings, then against the PDF report.
 * Back from the archive page must not archive a second time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Phoneword.Data;
using Phoneword.Models;
using Viscometer;
using Xunit;
using static Phoneword.Tests.Drive;

namespace Phoneword.Tests
{
    public class HydraulicsTests
    {
        [Fact]
        public void Hydraulics_InputsAreKept_AQuickRunGoesOnToTheLossesAndEcd_ArchivedOnceWithItsReport()
        {
            var device = new Viscometer.Device();
            try
            {
                var fluid = new Fluid(6, 0.4, 0.75);
                TestPlatform.StartApp(device, "M900", fluid);
                DBInterface db = new DBInterface();

                // Row 1 of the home list opens the hydraulics input page; OnPage waits until it is
                // on screen.
                TapRow("lst", 1);
                OnPage<HydraulicsInput>();
                var inputs = new Dictionary<string, string>
                {
                    { "txtWellDepth", "10000" }, { "txtMaxAngle", "30" }, { "txtCasingDepth", "5000" },
                    { "txtCasingID", "8.835" }, { "txtBitsize", "8.5" }, { "txtBitTFA", "0.5" },
                    { "txtKOP", "3000" }, { "txtLandingDepth", "6000" }, { "txtPipeOD", "5" },
                    { "txtPipeID", "4.276" }, { "txtDensity", "10" }, { "txtFlowrate", "400" },
                };
                // completed: true also fires each entry's Completed, as a user pressing return
                // after every value.
                foreach (var input in inputs) Type(input.Key, input.Value, completed: true);

                // Forward to the rheology menu and back with its arrow: a new input page shows
                // the stored inputs.
                Tap("imgNext");
                OnPage<RheologyTest>();
                Tap("imgPrevious");
                OnPage<HydraulicsInput>();
                // A dictionary's Keys and Values enumerate in the same order, so each entry's text
                // is matched to the value typed into it.
                Assert.Equal(inputs.Values, inputs.Keys.Select(Text));

                // A quick run (no heating) from the hydraulics menu goes forward to the hydraulics
                // result, which archives the analysis.
                Tap("imgNext");
                OnPage<RheologyTest>();
                TapRow("lst", 1);
                OnPage<RheologySetup>();
                // A temperature of -1 means no heating phase, so the run needs only the speed
                // steps.
                Type("txtTemperature", "-1");
                Type("txtSetInterval", "1");
                Tap("btnSetRPM");
                OnPage<RheologyResult>();
                Tap("imgPlay");
                // The play button is disabled while the test runs and comes back at its end; this
                // waits up to 120 s.
                Until(() => Enabled("imgPlay"), "the end of the test", 120);
                Tap("imgNext");
                OnPage<HydraulicsResult>();
                // Assert.Single fails on none or on two rows, so the archive must start empty.
                TestData archived = Assert.Single(db.GetAllArchivedData());
                Rheology r = archived.Rheology;
                // The tolerance is 0.06 dial units.
                Assert.Equal(fluid.Dial(600), r.R600, 0.06);

                // These are the same figures that were typed above, in the order the calls take
                // them: depth 10000, KOP 3000, landing 6000, angle 30, casing depth 5000 and ID
                // 8.835, pipe OD 5 and ID 4.276, bit 8.5, then flow 400, density 10, TFA 0.5.
                var calc = new Calculations();
                calc.SetRheology(r.R600, r.R300, r.R200, r.R100, r.R6, r.R3);
                calc.GetPressures(400, 10, 0.5, calc.GetGeometricSections(10000, 3000, 6000, 30, 5000, 8.835, 5, 4.276, 8.5));
                TestData expected = calc.TestData;
                // Each value is formatted as the page rounds it, so the strings must match
                // exactly.
                Assert.Equal(expected.Rheology.MPLN.ToString("F3"), Text("lblMPLN"));
                Assert.Equal(expected.Rheology.MPLTy.ToString("F1"), Text("lblMPLTY"));
                Assert.Equal(expected.TotalLoss.ToString("F0"), Text("txtTotalLoss"));
                Assert.Equal(expected.AnnLoss.ToString("F0"), Text("txtAnnLoss"));
                Assert.Equal(expected.PipeLoss.ToString("F0"), Text("txtPipeLoss"));
                Assert.Equal(expected.BitLoss.ToString("F0"), Text("txtBitLoss"));
                Assert.Equal(expected.ECDCsg.ToString("F2"), Text("txtECDCsg"));
                Assert.Equal(expected.ECDTD.ToString("F2"), Text("txtECDTD"));
                // 10 lb/gal at 400 gal/min through 0.5 in² of nozzles loses about 553 psi; the
                // annulus adds to the mud weight, more at TD than at the shoe.
                Assert.Equal("553", Text("txtBitLoss"));
                Assert.InRange(expected.AnnLoss, 1, expected.TotalLoss);
                Assert.True(10 < expected.ECDCsg && expected.ECDCsg < expected.ECDTD);

                // The analysis is archived with its inputs and losses.
                Assert.Equal((int)TestData.TestTypes.hydraulics, archived.TestType);
                Assert.Equal(8.835, archived.CasingID);
                Assert.Equal(expected.TotalLoss, archived.TotalLoss, 6);

                // On to the archive page: the report is the hydraulics one, with the losses.
                Tap("imgNext");
                OnPage<ArchivePage>();
                List<string> report = PdfText.Lines(Path.Combine(TestPlatform.DataFolder, "temp.pdf"));
                Assert.Equal("Hydraulics Analysis Results", report[0]);
                // The report lists each label followed by its value, so from the "Total (psi)"
                // heading the i-th value sits at index 2i+1.
                List<string> losses = report.SkipWhile(line => line != "Total (psi)").ToList();
                string[] shown = { expected.TotalLoss.ToString("N0"), expected.AnnLoss.ToString("N0"), expected.PipeLoss.ToString("N0"),
                    expected.BitLoss.ToString("N0"), expected.ECDCsg.ToString("N2"), expected.ECDTD.ToString("N2") };
                Assert.Equal(shown, Enumerable.Range(0, 6).Select(i => losses[2 * i + 1]));

                // Back on the result page: the same figures, and still one archived row.
                Back();
                OnPage<HydraulicsResult>();
                Assert.Equal(expected.TotalLoss.ToString("F0"), Text("txtTotalLoss"));
                Assert.Equal(expected.ECDTD.ToString("F2"), Text("txtECDTD"));
                // Returning to the result page must not archive the analysis again.
                Assert.Single(db.GetAllArchivedData());
            }
            finally
            {
                // This runs even when an assertion fails, so the connection and the simulated
                // device do not outlive the test.
                OptionsInterface.GetWifiInterface().Disconnect();
                device.Stop();
            }
        }
    }
}
