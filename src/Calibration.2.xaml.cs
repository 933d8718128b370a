using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Path = System.IO.Path;
using Phoneword.Services;
using Phoneword.Model;
using Phoneword.Serialization;
using Phoneword.Constants;
using Phoneword.Pages.Inputs;
using Phoneword.ViewModel;
using Phoneword.Scaling;

namespace Phoneword
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Calibration : ContentPage
    {
        PageMessenger messenger = new PageMessenger();

        /// <summary>
        /// The binding context is cast to ViewModel_Calibration in every handler and must be set
        /// before the page appears.
        /// </summary>
        public Calibration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The reset comes before GetLastTemperature and the plot refresh, so the plot redraws from
        /// cleared data.
        /// </summary>
        private void ContentPage_Appearing( object sender, EventArgs e )
        {
            ((ViewModel_Calibration)BindingContext).ResetCalibration();
            ((ViewModel_Calibration)BindingContext).CalibrationTestingStartEnabled = true;
            ((ViewModel_Calibration)BindingContext).CalibrationTestingVisible = true;

            ((ViewModel_Calibration)BindingContext).GetLastTemperature();

            this.ctrlSkiaPlot.PlotDataChanged();
        }

        /// <summary>
        /// Resetting on leave as well as on return means a half-finished run never carries over
        /// between visits.
        /// </summary>
        private void ContentPage_Disappearing( object sender, EventArgs e )
        {
            ((ViewModel_Calibration)BindingContext).DisconnectInterface();
            ((ViewModel_Calibration)BindingContext).ResetCalibration();
            ((ViewModel_Calibration)BindingContext).CalibrationTestingStartEnabled = true;
            ((ViewModel_Calibration)BindingContext).CalibrationTestingVisible = true;
        }

        private void btnCalibrateTemperature_Clicked( object sender, EventArgs e )
        {
            this.ShowToast( "Calibrating..." );
            double newTemperature;
            // Calibration sends whatever text the temperature label shows, so it stays empty and
            // reports "Failed" until the refresh button has filled it.
            if ( double.TryParse(txtSampleTemp.Text, out newTemperature) )
            {
                messenger.SetSampleTemperature( newTemperature );
                this.ShowToast( "Calibrated" );
            }
            else
            {
                this.ShowToast( "Failed" );
            }
        }

        async private void imgNext_Clicked( object sender, EventArgs e )
        {
            // The plot is redrawn only after navigation finishes, so it shows the data for the new
            // speed.
            await ((ViewModel_Calibration)BindingContext).NavigateNext();
            this.ctrlSkiaPlot.PlotDataChanged();
        }

        async private void imgPrevious_Clicked( object sender, EventArgs e )
        {
            await ((ViewModel_Calibration)BindingContext).NavigatePrevious();
            this.ctrlSkiaPlot.PlotDataChanged();
        }

        /*
         *  When play icon at the top of the page is pushed, it starts the viscometer.
         */
        public async void imgPlay_Clicked( object sender, EventArgs e )
        {
            await ((ViewModel_Calibration)BindingContext).ButtonPlayClicked();
        }

        /*
         *  When stop icon at the top of the page is pushed, it stops the viscometer.
         */
        public async void imgStop_Clicked( object sender, EventArgs e )
        {
            await ((ViewModel_Calibration)BindingContext).ButtonStopClicked();
        }

        public void imgLogo_Clicked( object sender, EventArgs e )
        {
            ((ViewModel_Calibration)BindingContext).Compute_LANRERA_Clicked();
        }

        /*
         *  Takes the user to the help file on the website.
         */
        private void imgHelp_Clicked( object sender, EventArgs e )
        {
            Device.OpenUri( new Uri( "https://viscometer.example/Help/Calibration.php" ) );
        }

        async public void imgConnect_Clicked( object sender, EventArgs e )
        {
            ((ViewModel_Calibration)BindingContext).ButtonCheckConnection();
        }

        private void Button_Clicked( object sender, EventArgs e )
        {
            // Rounding to two places before display means the value later parsed and compared here
            // is the rounded one, e.g. 24.987 becomes 24.99.
            txtSampleTemp.Text = Math.Round( ((ViewModel_Calibration)BindingContext).LastTempReading, 2 ).ToString();

            try
            {
                // Only the 100 cP reference re-keys the calibration to a new temperature, and only
                // when the reading actually changed, so an unchanged refresh keeps the current
                // results. A blank or non-numeric viscosity makes Parse throw, which the empty
                // catch swallows.
                if( Double.Parse(txtReferenceVisc.Text) == 100 && Double.Parse(txtSampleTemp.Text) != ((ViewModel_Calibration)BindingContext).CalibrationSampleTemp )
                {
                    ((ViewModel_Calibration)BindingContext).CalibrationSampleTemp = Double.Parse( txtSampleTemp.Text );
                    ((ViewModel_Calibration)BindingContext).ResetCalibration();
                }
            }
            catch
            { // don't care...

            }
        }

        private void txtReferenceVisc_TextChanged( object sender, TextChangedEventArgs e )
        {
            double sampleTemp;
            // Both conditions compare text, so "10" and "100" match but "10.0" or "100.00" fall to
            // the else branch. A sample temperature of -1 then marks the reference as having no
            // temperature.
            if( ( ((ViewModel_Calibration)BindingContext).CalibrationViscosity == "10" || ((ViewModel_Calibration)BindingContext).CalibrationViscosity == "100" )
                && Double.TryParse( txtSampleTemp.Text, out sampleTemp ) )
            {
                ((ViewModel_Calibration)BindingContext).CalibrationSampleTemp = sampleTemp;
            }
            else
            {
                ((ViewModel_Calibration)BindingContext).CalibrationSampleTemp = -1;
            }

            ((ViewModel_Calibration)BindingContext).ResetCalibration();
            ((ViewModel_Calibration)BindingContext).UpdatePlot();
        }
    }
}
