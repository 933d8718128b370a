/*
 * Shows hydraulics results for the current test. On appearing, the page loads the current test
 * from the database and copies its readings into a new Rheology object. It then fits a rheology
 * model into a second object and computes pressure losses and ECDs from the well geometry. Finally
 * it plots the readings against the fitted curve and binds labels to both objects. The losses are
 * written back into the test, which is archived once and saved as current when the page
 * disappears. Navigation buttons push the rheology, archive or home page with the stored test type
 * settings.
 */
using Phoneword.Data;
using Phoneword.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Phoneword
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HydraulicsResult : ContentPage
    {
        /// <summary>
        /// Current test loaded on each appearing; calculatePressures writes its losses and ECDs,
        /// and it backs the loss text boxes.
        /// </summary>
        private TestData testData;
        /// <summary>
        /// Values copied from the test's rheology; the fit, the pressures and the plotted points
        /// all read from this object.
        /// </summary>
        private Rheology rheology;
        /// <summary>
        /// Fitted values, including the model parameters, that drive the labels and the plotted
        /// curve.
        /// </summary>
        private Rheology fittedData;
        /// <summary>
        /// Not used by this page's calculations; kept only to pass on when navigating to the
        /// previous or archive page.
        /// </summary>
        private int testType = 0;
        private string rheologyTestType;
        private bool testingDisabled = false;
        private string deviceModel = "Model M900";
        /// <summary>
        /// Unlike the other constructor, this one fills the plot labels, including the result
        /// captions.
        /// </summary>
        public HydraulicsResult()
        {
            InitializeComponent();

            ctrlSkiaPlot.AddLabelYP("");
            ctrlSkiaPlot.AddLabelMPLN("");
            // The label text is one string, its captions separated by newlines.
            ctrlSkiaPlot.AddLabelMPLN1("Total Loss = " +"\nAnnulus Loss = " + "\nECD at Casing Shoe =" + "\nBit Nozzle Loss = " +"\nPipe Loss = " + "\nECD At TD = ");
        }

        /// <summary>
        /// Stores navigation settings; TestingDisabled is only passed back to RheologyResult.
        /// </summary>
        public HydraulicsResult(int testType, string rheologyTestType, bool TestingDisabled = false)
        {
            InitializeComponent();

            deviceModel = ReadProperty.ReadString(ReadProperty.GetProperty("DefaultDevice", ""));
            this.testType = testType;
            this.rheologyTestType = rheologyTestType;
            this.testingDisabled = TestingDisabled;
        }

        private void ContentPage_Appearing(object sender, EventArgs e)
        {
            // The calls below run in a fixed order. The fit must come before updatePlot and
            // setBindings, which read fittedData. The pressures must come before the save, so the
            // archived test carries its losses.
            DBInterface dBInterface = new DBInterface();
            testData = dBInterface.GetCurrentData();
            // Both objects are rebuilt on each appearing, so a return to this page refits from the
            // current test.
            rheology = new Rheology();
            fittedData = new Rheology();
            rheology.Temperature = testData.Rheology.Temperature;
            rheology.R600 = testData.Rheology.R600;
            rheology.R300 = testData.Rheology.R300;
            rheology.R200 = testData.Rheology.R200;
            rheology.R100 = testData.Rheology.R100;
            rheology.R6 = testData.Rheology.R6;
            rheology.R3 = testData.Rheology.R3;
            rheology.Gel10Sec = testData.Rheology.Gel10Sec;
            rheology.Gel10Min = testData.Rheology.Gel10Min;
            rheology.Gel30Min = testData.Rheology.Gel30Min;
            FitRheologyData();
            calculatePressures();
            updatePlot();
            setBindings();
            // Archived once: a test already in the archive (a return to this page, Last Saved
            // Rheology, a test opened from the database browser) is only shown.
            if (!dBInterface.GetAllArchivedData().Exists(t => t.TestType == testData.TestType && t.PlotDataFile == testData.PlotDataFile))
                saveHydraulicsData();

        }

        private void ContentPage_Disappearing(object sender, EventArgs e)
        {
            // The test stays current with its losses, which the report reads back.
            new DBInterface().SaveCurrentData(testData);
            ctrlSkiaPlot.ExportPDF(null);
        }

        private void saveHydraulicsData()
        {
            DBInterface dBInterface = new DBInterface();
            // The test is stamped with the time of archiving before its plot file and archive
            // record are written.
            testData.CurrentDate = DateTime.Now;
            PlotDataInterface.SavePlotToFile(testData, null);
            dBInterface.ArchiveCurrentData(testData);


        }

        private void setBindings()
        {
            // Labels bind to the fitted values and text boxes to the test; both objects are
            // already filled when this runs.
            lblPV.BindingContext = fittedData;
            lblYP.BindingContext = fittedData;
            lblLSYP.BindingContext = fittedData;
            lblMPLN.BindingContext = fittedData;
            lblMPLK.BindingContext = fittedData;
            lblMPLTY.BindingContext = fittedData;
            txtTotalLoss.BindingContext = testData;
            txtAnnLoss.BindingContext = testData;
            txtECDCsg.BindingContext = testData;
            txtBitLoss.BindingContext = testData;
            txtPipeLoss.BindingContext = testData;
            txtECDTD.BindingContext = testData;
        }

        private void FitRheologyData()
        {
            Calculations calc = new Calculations();
            // The fit uses only the six dial readings; temperature and gels stay only in rheology,
            // not in fittedData.
            calc.SetRheology(rheology.R600, rheology.R300, rheology.R200, rheology.R100, rheology.R6, rheology.R3);
            fittedData.R600 = calc.TestData.Rheology.R600;
            fittedData.R300 = calc.TestData.Rheology.R300;
            fittedData.R200 = calc.TestData.Rheology.R200;
            fittedData.R100 = calc.TestData.Rheology.R100;
            fittedData.R6 = calc.TestData.Rheology.R6;
            fittedData.R3 = calc.TestData.Rheology.R3;
            fittedData.PV = calc.TestData.Rheology.PV;
            fittedData.YP = calc.TestData.Rheology.YP;
            fittedData.LSYP = calc.TestData.Rheology.LSYP;
            fittedData.MPLN = calc.TestData.Rheology.MPLN;
            fittedData.MPLK = calc.TestData.Rheology.MPLK;
            fittedData.MPLTy = calc.TestData.Rheology.MPLTy;

        }
        private void calculatePressures()
        {
            Calculations calc = new Calculations();
            List<GeometrySection> geometricSection = null;
            // The section list is built from depths, angle, casing, pipe and bit sizes.
            // GetPressures then runs on the same instance that received the readings.
            geometricSection = calc.GetGeometricSections(testData.WellDepth, testData.KOP, testData.LandingDepth, testData.MaxAngle, testData.CasingDepth,
                testData.CasingID, testData.PipeOD, testData.PipeID, testData.Bitsize);
            calc.SetRheology(rheology.R600, rheology.R300, rheology.R200, rheology.R100, rheology.R6, rheology.R3);
            calc.GetPressures(testData.Flowrate, testData.Density, testData.BitTFA, geometricSection);
            testData.AnnLoss = calc.TestData.AnnLoss;
            testData.PipeLoss = calc.TestData.PipeLoss;
            testData.BitLoss = calc.TestData.BitLoss;
            testData.TotalLoss = calc.TestData.TotalLoss;
            testData.ECDCsg = calc.TestData.ECDCsg;
            testData.ECDTD = calc.TestData.ECDTD;

        }

        private void updatePlot()
        {
            ctrlSkiaPlot.TimeBasedPlot = false;
            ctrlSkiaPlot.SetTitles("RPM", "Dial Reading", "", "");
            // This list holds the dial readings. Its order matches the speeds in
            // the next list, from 600 down to 3.
            List<double> readingValues = new List<double>() { rheology.R600, rheology.R300, rheology.R200, rheology.R100, rheology.R6, rheology.R3 };
            List<double> speedValues = new List<double>() { 600, 300, 200, 100, 6, 3 };
            // With factor = 200^(1/19) ≈ 1.3216, the loop's x runs from 3 at i = 0 to 600 at i =
            // 19. This gives 20 evenly log-spaced speeds across the measured range.
            double Speed = 600;
            double factor = Math.Pow((Speed / 3), 1.0 / 19.0);
            List<double> xValues = new List<double>();
            List<double> yValues = new List<double>();
            for(int i = 0; i < 20; i++)
            {
                double x = 3 * Math.Pow(factor, i);
                // The curve is MPLTy plus MPLK times (1.7023·x) raised to MPLN. At x = 3 that is
                // MPLTy + MPLK·5.1069^MPLN.
                double y = fittedData.MPLTy + fittedData.MPLK * Math.Pow((1.7023 * x), fittedData.MPLN);
                xValues.Add(x);
                yValues.Add(y);

            }
            // The 20-point fitted curve and the six measured points are drawn together for
            // comparison.
            ctrlSkiaPlot.AddFittedData(xValues.ToArray(), yValues.ToArray());
            ctrlSkiaPlot.AddData(speedValues.ToArray(), readingValues.ToArray());
        }

        private async void imgPrevious_Clicked(object sender, EventArgs e)
        {
            // Going back pushes a new RheologyResult instead of popping, carrying the same test
            // settings.
            await Navigation.PushAsync(new RheologyResult(testType, rheologyTestType, testingDisabled), false);
        }

        private async void imgNext_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ArchivePage(testType, rheologyTestType, null), false);
        }

        private void imgHelp_Clicked(object sender, EventArgs e)
        {
            // The alert appears only when help text exists for this page's key.
            var help = HelpFile.GetHelp("HYDRAULICSRESULT");
            if (!string.IsNullOrEmpty(help))
            {
                DisplayAlert("About", help, "Close");
            }
        }

        private async void imgLogo_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HomePage(), false);
        }
    }
}
