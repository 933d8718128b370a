/*
 * Writes the points recorded in a manual test to a CSV file and opens the mail composer with that
 * file attached. The file has one header line, then one line per point, with temperatures in the
 * user's chosen unit.
 */
using Phoneword.Data;
using Phoneword.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Phoneword
{
    /// <summary>
    /// The last page of a manual test: the device cannot store manual data, so the recorded points
    /// are sent by email as a CSV.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualArchive : ContentPage
    {
        private string rheologyTestType;
        private List<ManualPlot> plotData;

        public ManualArchive(int testType, string rheologyTestType, List<ManualPlot> plotData)
        {
            InitializeComponent();
            this.rheologyTestType = rheologyTestType;
            this.plotData = plotData;
            lblTestType.Text = rheologyTestType + " Archival";
            // A null list is shown as 0 points, and the email button refuses to send.
            lblPoints.Text = (plotData == null ? 0 : plotData.Count) + " points recorded";
        }

        /// <summary>
        /// One line a point as ManualPlot gives it: time, temperature in the user's unit, RPM, dial
        /// reading.
        /// </summary>
        private async void btnEmail_Clicked(object sender, EventArgs e)
        {
            if (plotData == null || plotData.Count == 0)
            {
                await DisplayAlert("Error", "There is no recorded data to send.", "OK");
                return;
            }
            // One timestamp is used for both the file name and the subject, so they match.
            DateTime now = DateTime.Now;
            // Spaces are removed from the test type, and the time is kept to the second. A second
            // send within the same second overwrites the earlier file.
            string fileName = rheologyTestType.Replace(" ", "") + "_" + now.ToString("yyyyMMdd_HHmmss") + ".csv";
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);
            List<string> lines = new List<string>();
            // The header's unit comes from the same setting that ManualPlot.ToString uses to
            // convert temperatures.
            lines.Add("Time (s), Temp " + (OptionsInterface.tempUnit.Equals("Celsius") ? "(°C)" : "(°F)") + ", RPM, Dial Reading");
            lines.AddRange(plotData.Select(point => point.ToString()));
            File.WriteAllLines(path, lines);

            // SendByEmail catches composer failures and shows them in an alert. The CSV file is
            // kept either way.
            await ArchivePage.SendByEmail(this, rheologyTestType + " " + now.ToString("MMM dd, yyyy HH:mm:ss"),
                "The " + rheologyTestType + " data (" + plotData.Count + " points) is attached as a CSV.", path);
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
            string helpText = HelpFile.GetHelp("MANUALARCHIVE");
            if (!string.IsNullOrEmpty(helpText))
            {
                DisplayAlert("About", helpText, "Close");
            }
        }
    }
}
