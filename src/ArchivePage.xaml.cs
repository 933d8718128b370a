using Phoneword.Data;
using Phoneword.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Phoneword
{
    /// <summary>
    /// The last page of a test: the report the previous page exported (temp.pdf) is shown, sent by
    /// email, or the test is archived for the database browser.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArchivePage : ContentPage
    {
        private int testType;
        private string rheologyTestType;
        private List<ManualPlot> timePlotData;
        private bool timeBasedPlot;
        private TestData testData;

        /// <summary>
        /// The report every result page exports when it disappears (ctrlSkiaPlot.ExportPDF*).
        /// </summary>
        private string pdfPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "temp.pdf");

        /// <summary>
        /// Opened by Calibration with false: its plot is RPM against dial reading, not time-based,
        /// so there are no time points to keep with the archived test.
        /// </summary>
        public ArchivePage(bool TimeBasedPlot)
            : this((int)TestData.TestTypes.calibration, "Calibration Check", null)
        {
            timeBasedPlot = TimeBasedPlot;
        }

        /// <summary>
        /// Opened by the rheology and hydraulics results with the time points they recorded (null
        /// when there are none).
        /// </summary>
        public ArchivePage(int testType, string rheologyTestType, List<ManualPlot> timePlotData)
        {
            InitializeComponent();
            this.testType = testType;
            this.rheologyTestType = rheologyTestType;
            this.timePlotData = timePlotData;
            timeBasedPlot = true;
            lblTestType.Text = "Data Archival - " + rheologyTestType;
        }

        /// <summary>
        /// The previous page has saved its test as the current data and exported its report by now
        /// (its Disappearing runs first). The test is read once: after Save it is archived, and it
        /// stays the current test.
        /// </summary>
        private void ContentPage_Appearing(object sender, EventArgs e)
        {
            if (testData == null)
            {
                DBInterface dbInterface = new DBInterface();
                testData = dbInterface.GetCurrentData();
            }
            pdfView.Uri = pdfPath;
        }

        /// <summary>
        /// Archives the current test with its plot points, as the result pages do when a test
        /// completes, unless that has archived it already. A current test of another type is not
        /// the one from the previous page (a hydraulics result is archived by its own page, a
        /// calibration only once it has run), so nothing is saved then.
        /// </summary>
        private void btnSave_Clicked(object sender, EventArgs e)
        {
            if (testData.TestType != testType)
            {
                DisplayAlert("Error", "There is no unsaved " + rheologyTestType + " data to save.", "OK");
                return;
            }
            DBInterface dbInterface = new DBInterface();
            // A test that its own page archived is in the archive already, with the same plot file.
            if (dbInterface.GetAllArchivedData().Exists(t => t.TestType == testData.TestType && t.PlotDataFile == testData.PlotDataFile))
            {
                DisplayAlert("Saved", rheologyTestType + " is already saved to the database.", "OK");
                return;
            }
            testData.CurrentDate = DateTime.Now;
            PlotDataInterface.SavePlotToFile(testData, timeBasedPlot ? timePlotData : null);
            dbInterface.ArchiveCurrentData(testData);
            dbInterface.SaveCurrentData(testData);
            DisplayAlert("Saved", rheologyTestType + " saved to the database.", "OK");
        }

        private async void btnEmail_Clicked(object sender, EventArgs e)
        {
            if (!File.Exists(pdfPath))
            {
                await DisplayAlert("Error", "There is no PDF report to send.", "OK");
                return;
            }
            await SendByEmail(this, rheologyTestType + " " + DateTime.Now.ToString("MMM dd, yyyy HH:mm:ss"),
                "The " + rheologyTestType + " report is attached as a PDF.", pdfPath);
        }

        /// <summary>
        /// Opens the mail composer with the file attached (ManualArchive sends its CSV this way).
        /// </summary>
        internal static async Task SendByEmail(Page page, string subject, string body, string attachmentPath)
        {
            try
            {
                EmailMessage message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    Attachments = new List<EmailAttachment>() { new EmailAttachment(attachmentPath) }
                };
                await Email.ComposeAsync(message);
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Error", "Email could not be sent: " + ex.Message, "OK");
            }
        }

        private async void imgPrevious_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync(false);
        }

        private async void imgLogo_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HomePage(), false);
        }

        private void imgHelp_Clicked(object sender, EventArgs e)
        {
            string helpText = HelpFile.GetHelp("DATAARCHIVAL");
            if (!string.IsNullOrEmpty(helpText))
            {
                DisplayAlert("About", helpText, "Close");
            }
        }
    }
}
