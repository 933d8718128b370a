/*
 * Lets the user enter hydraulics figures for the current test record and moves between related
 * pages. On each appearance the page loads the current record from the database, marks it as a
 * hydraulics test and rebinds every entry field to it. Edits flow through the bindings into that
 * object, which is saved back when the page disappears. The image buttons navigate home or onward
 * to the rheology page, or show help.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using Phoneword.Models;

namespace Phoneword
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HydraulicsInput : ContentPage
    {
        /// <summary>
        /// The one record shared by all entry bindings; it is replaced each time the page appears.
        /// </summary>
        TestData testData;
        public TestData TestData
        {
            get { return testData; }
            set { testData = value; }
        }
        string deviceModel = "Model M900";
        public HydraulicsInput()
        {
            InitializeComponent();

            setDisplay();
            deviceModel = ReadProperty.ReadString(ReadProperty.GetProperty("DefaultDevice", ""));
        }

        //to setup and fill the display portion
        private void setDisplay()
        {
            setBindings();
        }

        /// <summary>
        /// Must run again whenever testData is replaced, or the entries would stay bound to the
        /// previous object.
        /// </summary>
        private void setBindings()
        {
            this.txtHydraulicComments.BindingContext = testData;

            this.txtWellDepth.BindingContext = testData;
            this.txtMaxAngle.BindingContext = testData;

            this.txtCasingDepth.BindingContext = testData;
            this.txtCasingID.BindingContext = testData;

            this.txtBitsize.BindingContext = testData;
            this.txtBitTFA.BindingContext = testData;

            this.txtKOP.BindingContext = testData;
            this.txtLandingDepth.BindingContext = testData;

            this.txtPipeOD.BindingContext = testData;
            this.txtPipeID.BindingContext = testData;

            this.txtDensity.BindingContext = testData;
            this.txtFlowrate.BindingContext = testData;
        }

        private void ContentPage_Appearing(object sender, EventArgs e)
        {
            Data.DBInterface db = new Data.DBInterface();
            // The loaded record is tagged as hydraulics before rebinding, so the tag travels with
            // it when it is saved on leaving.
            testData = db.GetCurrentData();
            testData.TestType = Data.Constants.ModuleID.Hydraulics;

            setBindings();
        }

		private void ContentPage_Disappearing(object sender, EventArgs e)
		{
            Data.DBInterface db = new Data.DBInterface();
            // Persists whatever the bound entries wrote into testData.
            db.SaveCurrentData(testData);
        }

		async void imgPrevious_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HomePage(), false);
        }

        async void imgNext_Clicked(object sender, EventArgs e)
        {
            // The rheology page receives the hydraulics module id.
            await Navigation.PushAsync(new RheologyTest(Data.Constants.ModuleID.Hydraulics), false);
        }

        void imgHelp_Clicked(object sender, EventArgs e)
        {
            string helpText = Data.HelpFile.GetHelp("HYDRAULICS");

            // An alert appears only when help text exists for this key.
            if (!string.IsNullOrEmpty(helpText))
            {
				DisplayAlert("Hydraulics Analysis", helpText, "Close");
            }
        }

        async void imgLogo_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HomePage(), false);
        }

        void txtLandingDepth_Completed_1(object sender, System.EventArgs e)
        {
            MyEntry theEntry = sender as MyEntry;
            // Only when Next is pressed on an empty field, "0" is filled in rather than leaving it
            // blank.
            if ((theEntry.ReturnType == ReturnType.Next) && string.IsNullOrEmpty(theEntry.Text))
            {
                theEntry.Text = "0";
            }
        }
    }
}
