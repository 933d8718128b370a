/*
 * Sets up a rheology test before it runs. The constructor loads the default device and the
 * sampling interval from stored properties. Each time the page appears, it loads the current test
 * record and fills the controls from it. Each time it disappears, it writes the temperature
 * (converted to Celsius), the temperature mode and a numeric interval back, then saves the record.
 * Every navigation path except the help buttons first calls VerifySettings, which checks the
 * interval against half the averaging time.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using Phoneword.Models;
using Phoneword.Effects;
using Phoneword.Data;
using Xamarin.Essentials;

namespace Phoneword {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RheologySetup : ContentPage {
        /// <summary>
        /// Module ID from the caller. It decides which labels are hidden and which result page the
        /// Next button opens.
        /// </summary>
        int testType;
        ObservableCollection<ModuleNames> modules;
        ObservableCollection<ModuleNames> modulesTimeBased;
        /// <summary>
        /// Reloaded from DBInterface on every Appearing and saved back on every Disappearing, so
        /// edits made on other pages are picked up when this page shows again.
        /// </summary>
        TestData testData;
        /// <summary>
        /// Working copy that holds the temperature in Celsius. It is created in setDisplay, so it
        /// exists only after the page has appeared.
        /// </summary>
        Rheology rheology;

        public ObservableCollection<ModuleNames> Modules {
            get => modules;
            set => modules = value;
        }

        string RheologyTestType;
        private string deviceModel = "Model M900";
        string daqrate;
        /// <summary>
        /// Numeric mirror of DAQRate that VerifySettings checks. It is kept in step only because
        /// every assignment goes through the DAQRate setter.
        /// </summary>
        double DAQRateDouble = 0;
        public string DAQRate 
        { 
            get => daqrate;
            set
            {
                daqrate = value;
                // If parsing fails, TryParse writes 0. So text such as "abc" leaves DAQRateDouble
                // at 0, and VerifySettings then rejects it.
                double.TryParse(value, out DAQRateDouble);
            }
        }

        public RheologySetup(int TestType, string RheologyTestType, bool TestingDisabled = false) {
            InitializeComponent();

            testType = TestType;
            deviceModel = ReadProperty.ReadString(ReadProperty.GetProperty("DefaultDevice", ""));
            // Assigned through the property rather than the field, so DAQRateDouble is parsed at
            // the same time.
            DAQRate = ReadProperty.ReadString(ReadProperty.GetProperty("DAQRate", ""));
            this.RheologyTestType = RheologyTestType;
        }
        private void ContentPage_Appearing(object sender, EventArgs e) {
            Data.DBInterface dbInterface = new Data.DBInterface();
            this.testData = dbInterface.GetCurrentData();
            // A run from the hydraulics menu keeps its stored type 4.
            if (testData.TestType != Constants.ModuleID.Hydraulics) testData.TestType = testType;

            this.testName.Text = RheologyTestType + " Setup";
            setDisplay();
        }
        private void ContentPage_Disappearing(object sender, EventArgs e) {
            double temp;
            double.TryParse(txtTemperature.Text, out temp);
            // The text box shows the user's unit, so the value is converted to Celsius before it
            // is stored. Text that does not parse becomes 0 and is converted as 0.
            rheology.Temperature = TemperatureInterface.convertToCelsius(temp);
            testData.Rheology.Temperature = rheology.Temperature;
            if (radioTempTolerance.IsChecked) {
                ReadProperty.SetProperty("TempMode", "Tolerance");
            } else
            {
                ReadProperty.SetProperty("TempMode", "Stable");
            }
            // The stored interval is only replaced when it parses, so the saved property always
            // stays numeric.
            if (double.TryParse(DAQRate, out DAQRateDouble))
                ReadProperty.SetProperty("DAQRate", DAQRate);
            DBInterface dbInterface = new DBInterface();
            dbInterface.SaveCurrentData(testData);
        }

        void setDisplay() //Sets up the display
        {
            // The page is its own binding context so that txtSetInterval can bind to DAQRate. The
            // comment and gel controls are rebound below to testData.
            this.BindingContext = this;
            rheology = new Rheology();
            rheology.Temperature = testData.Rheology.Temperature;
            lblTemperature.Text = OptionsInterface.tempUnit.Equals("Celsius") ? "Test Temperature (°C)" : "Test Temperature (°F)";

            this.lblRheologyComments.BindingContext = this.testData;
            this.cbGel10Sec.BindingContext = this.testData;
            this.cbGel10Min.BindingContext = this.testData;
            this.cbGel30Min.BindingContext = this.testData;
            this.txtSetInterval.BindingContext = this;

            // DAQRate was set in the constructor before the binding context existed. Raising the
            // change here makes txtSetInterval show that value.
            OnPropertyChanged("DAQRate");

            // The Celsius value is shown in the user's preferred unit, rounded to two decimals.
            // For example, 25 °C in Fahrenheit mode shows as 77.
            txtTemperature.Text = Math.Round(TemperatureInterface.getTempUnitPreference(rheology.Temperature), 2).ToString();
            if (OptionsInterface.getTempMode().Equals("Tolerance")) {
                radioTempTolerance.IsChecked = true;
            } else {
                radioTempStable.IsChecked = true;
            }

            // Standard keeps the gel label visible, Quick and Continuous hide it, and any other
            // type leaves the display as it is.
            switch (testType) {
                case Constants.ModuleID.StandardRheology: //Standard
                    break;
                case Constants.ModuleID.QuickRheology: //Quick
                    lblTestGel.IsVisible = false;
                    break;
                case Constants.ModuleID.ContinuousRheology: //Continuous
                    lblTestGel.IsVisible = false;
                    break;
            }
        }

        // Event handlers
        private async void lst_ItemTapped(object sender, ItemTappedEventArgs e) {
            var selectedItem = e.Item as ModuleNames;
            await showModule(selectedItem.Id);
        }

        private async void Button_Clicked(object sender, EventArgs e) {
            var image = sender as ImageButton;
            if (image == null)
                return;
            var selectedModule = (ModuleNames)image.CommandParameter;
            await showModule(selectedModule.Id);
        }

        private async void imgPrevious_Clicked(object sender, System.EventArgs e) {
            if (!VerifySettings())
                return;
            await this.Navigation.PushAsync(new RheologyTest(testType), false);
        }

        private async void imgNext_Clicked(object sender, System.EventArgs e) {
            if (!VerifySettings())
                return;
            // A test type that is not Standard, Quick or Continuous passes the check but opens no
            // page.
            if (testType == Constants.ModuleID.StandardRheology) {
                await this.Navigation.PushAsync(new RheologyResult(testType, RheologyTestType, false), false);
            } else if (testType == Constants.ModuleID.QuickRheology) {
                await this.Navigation.PushAsync(new RheologyResult(testType, RheologyTestType, false), false);
            } else if (testType == Constants.ModuleID.ContinuousRheology) {
                await this.Navigation.PushAsync(new RheologyResult(testType, RheologyTestType, false), false);
            }
        }

        private async void imgLogo_Clicked(object sender, System.EventArgs e) {
            if (!VerifySettings())
                return;
            await this.Navigation.PushAsync(new HomePage(), false);
        }

        private void imgHelp_Clicked(object sender, System.EventArgs e) {
            var SelectedImage = sender as ImageButton;
            String message = "";

            // A button with no CommandParameter shows help for the whole page. A parameter that
            // matches none of these branches leaves the message empty, so no alert appears.
            if (SelectedImage.CommandParameter == null) {
                message = HelpFile.GetHelp("RHEOLOGYSETUP");
            } else if (SelectedImage.CommandParameter.Equals("imgHelpTemp")) {
                message = HelpFile.GetHelp("RHEOLOGYINPUTTEMP");
            } else if (SelectedImage.CommandParameter.Equals("imgHelpHeating")) {
                message = HelpFile.GetHelp("RHEOLOGYINPUTHEATING");
            } else if (SelectedImage.CommandParameter.Equals("imgHelpGel")) {
                message = HelpFile.GetHelp("RHEOLOGYINPUTGEL");
            } else if (SelectedImage.CommandParameter.Equals("imgHelpSample")) {
                message = HelpFile.GetHelp("RHEOLOGYINPUTSAMPLE");
            }

            if (!string.IsNullOrEmpty(message))
                DisplayAlert("Rheology Setup", message, "Close");
        }
        private async System.Threading.Tasks.Task showModule(int ID) {
            if (!VerifySettings())
                return;

            // For most targets, the page's temperature is copied into testData. For LastRheology
            // the copy goes the other way, from testData into the page's working copy, so the
            // stored value is kept.
            if (ID != Constants.ModuleID.LastRheology) {
                testData.Rheology.Temperature = rheology.Temperature;
            } else {
                rheology.Temperature = testData.Rheology.Temperature;
            }
            if (ID == Constants.ModuleID.ManualRheology) {
                await this.Navigation.PushAsync(new RheologyManual(ID, "Manual Rheology"), false);
            } else if (ID == Constants.ModuleID.TestBuilder) {
                // TestBuilder receives the module ID for both of its arguments.
                await this.Navigation.PushAsync(new TestBuilder(ID, ID), false);
            } else if (ID == Constants.ModuleID.StandardRheology) {
                await this.Navigation.PushAsync(new RheologyResult(Constants.ModuleID.StandardRheology, "Standard Rheology Test", false), false);
            } else if (ID == Constants.ModuleID.QuickRheology) {
                await this.Navigation.PushAsync(new RheologyResult(Constants.ModuleID.QuickRheology, "Quick Rheology Test", false), false);
            } else if (ID == Constants.ModuleID.ContinuousRheology) {
                await this.Navigation.PushAsync(new RheologyResult(Constants.ModuleID.ContinuousRheology, "Continuous Rheology Test", false), false);
            } else if (ID == Constants.ModuleID.LastRheology) {
                await this.Navigation.PushAsync(new RheologyResult(Constants.ModuleID.LastRheology, "Last Saved Rheology", true), false);
            }
        }
        private void radio_Changed(object sender, EventArgs e) {
        }
        private bool VerifySettings() {
            // Half the averaging time, rounded to one decimal, in seconds. For example, an
            // averaging time of 10 gives maxI = 5.0, so "0.25" is rejected and "2" passes. If the
            // averaging time is below about 1, maxI falls under 0.499 and no interval passes.
            double maxI = Math.Round((OptionsInterface.getAveragingTime() / 2), 1);
            // The lower bound is 0.499 rather than 0.5, so an interval of exactly 0.5 s is
            // accepted.
            if (DAQRateDouble < 0.499f || DAQRateDouble > maxI) {
                DisplayAlert("Error", $"Sampling interval must be between 500 ms and {maxI}s (less than half of Average Buffer Time).", "OK");
                return false;
            }
            return true;
        }
    }
}
