using System.Collections.Generic;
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
        public void Hydraulics_InputsAreKept_LossesAndEcdComeFromTheFitOfTheCurrentReadings()
        {
            var device = new Viscometer.Device();
            try
            {
                var fluid = new Fluid(6, 0.4, 0.75);
                TestPlatform.StartApp(device, "M900", fluid);
                // The current test holds the fluid's readings at the six standard speeds.
                DBInterface db = new DBInterface();
                TestData current = db.GetCurrentData();
                Rheology r = current.Rheology;
                r.R600 = fluid.Dial(600); r.R300 = fluid.Dial(300); r.R200 = fluid.Dial(200);
                r.R100 = fluid.Dial(100); r.R6 = fluid.Dial(6); r.R3 = fluid.Dial(3);
                db.SaveCurrentData(current);

                TapRow("lst", 1);
                OnPage<HydraulicsInput>();
                var inputs = new Dictionary<string, string>
                {
                    { "txtWellDepth", "10000" }, { "txtMaxAngle", "30" }, { "txtCasingDepth", "5000" },
                    { "txtCasingID", "8.835" }, { "txtBitsize", "8.5" }, { "txtBitTFA", "0.5" },
                    { "txtKOP", "3000" }, { "txtLandingDepth", "6000" }, { "txtPipeOD", "5" },
                    { "txtPipeID", "4.276" }, { "txtDensity", "10" }, { "txtFlowrate", "400" },
                };
                foreach (var input in inputs) Type(input.Key, input.Value, completed: true);

                // Forward to the rheology menu and back with its arrow: a new input page shows
                // the stored inputs.
                Tap("imgNext");
                OnPage<RheologyTest>();
                Tap("imgPrevious");
                OnPage<HydraulicsInput>();
                Assert.Equal(inputs.Values, inputs.Keys.Select(Text));

                // The current readings ("Last Saved Rheology"), then on to the hydraulics result.
                Tap("imgNext");
                OnPage<RheologyTest>();
                TapRow("lst", 2);
                OnPage<RheologyResult>();
                if (Host.Platform.Dialogs.Count > 0) Assert.Contains("missing raw plot", Answer("OK"));
                Tap("imgNext");
                OnPage<HydraulicsResult>();

                var calc = new Calculations();
                calc.SetRheology(r.R600, r.R300, r.R200, r.R100, r.R6, r.R3);
                calc.GetPressures(400, 10, 0.5, calc.GetGeometricSections(10000, 3000, 6000, 30, 5000, 8.835, 5, 4.276, 8.5));
                TestData expected = calc.TestData;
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

                // The result page archives the analysis with its inputs.
                TestData archived = db.GetAllArchivedData().First();
                Assert.Equal((int)TestData.TestTypes.hydraulics, archived.TestType);
                Assert.Equal(8.835, archived.CasingID);
                Assert.Equal(r.R600, archived.Rheology.R600, 6);
            }
            finally
            {
                OptionsInterface.GetWifiInterface().Disconnect();
                device.Stop();
            }
        }
    }
}
