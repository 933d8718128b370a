/*
 * Presents a menu of rheology tests. Each time the page appears, it loads the current test data
 * from the database, stamps it with the test type given to the constructor, and builds two lists
 * of choices. Tapping a row or a row's image button sends that choice's Id to showModule.
 * showModule syncs the temperature between the page's Rheology object and the stored data, then
 * pushes the matching page. setDisplay reads testData, so it must run after the data is loaded in
 * ContentPage_Appearing.
 */
using Phoneword.Data;
using Phoneword.Models;
using SkiaSharp;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reflection;
using Newtonsoft.Json.Linq;
using SkiaSharp.Views.Forms;

namespace Phoneword
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RheologyTest : ContentPage
    {
		private int testType;
		private ObservableCollection<ModuleNames> modules;
		private ObservableCollection<ModuleNames> modulesTimeBased;
		private TestData testData;
		private Rheology rheology;
		private string daqrate;
		private double DAQRateDouble;
		public ObservableCollection<ModuleNames> Modules
		{
			get
			{
				return modules;
			}
			set
			{
				modules = value;
			}
		}

		public string DAQRate
		{
			get
			{
				return daqrate;
			}
			set
			{
				daqrate = value;
				// If the text does not parse, TryParse leaves DAQRateDouble at 0 while daqrate
				// keeps the raw text, so "abc" gives 0.
				Double.TryParse(value, out DAQRateDouble);
			}
		}
		string deviceModel = "Model M900";
		public RheologyTest(int TestType)
		{
			InitializeComponent();
			testType = TestType;
			// The model text from the field initializer is replaced by the value read for the
			// DefaultDevice property, with "" passed as the default.
			deviceModel = ReadProperty.ReadString(ReadProperty.GetProperty("DefaultDevice", ""));

		}

		private void ContentPage_Appearing(object sender, EventArgs e)
		{
			DBInterface dbIF = new DBInterface();
            // The data is reloaded on every appearance, so changes saved by pages pushed from here
            // are picked up on return. The test type is set only in memory here.
            testData = dbIF.GetCurrentData();
			testData.TestType = testType;
			setDisplay();
		}

		private void ContentPage_Disappearing(object sender,EventArgs e)
		{
		}

		private void setDisplay()
        {
			// Binding to the page itself exposes Modules and DAQRate to the XAML. Both collections
			// are recreated on every appearance, so rows never pile up.
			BindingContext = this;
			rheology = new Rheology();
			rheology.Temperature = testData.Rheology.Temperature;
			modules = new ObservableCollection<ModuleNames>();
			modulesTimeBased = new ObservableCollection<ModuleNames>();
			modules.Add(new ModuleNames() { Id = Constants.ModuleID.StandardRheology, ModuleTitle = "Standard Rheology Test" });
			modules.Add(new ModuleNames() { Id = Constants.ModuleID.QuickRheology, ModuleTitle = "Quick Rheology Test" });
			modules.Add(new ModuleNames() { Id = Constants.ModuleID.LastRheology, ModuleTitle = "Last Saved Rheology" });
			lst.ItemsSource = modules;
			// The height is 50 per row plus 5 for each row short of four. With three rows that is
			// 150 + 5 = 155.
			lst.HeightRequest = 50 * modules.Count + 5 * (Math.Max(0, 4 - modules.Count));
            // When opened from the hydraulics menu, the time-based list stays empty and is hidden
            // along with its label.
            if (testType != Constants.ModuleID.Hydraulics)
            {
				modulesTimeBased.Add(new ModuleNames() { Id = Constants.ModuleID.ContinuousRheology, ModuleTitle = "Continuous Rheology Test" });
				modulesTimeBased.Add(new ModuleNames() { Id = Constants.ModuleID.ManualRheology, ModuleTitle = "Manual Rheology" });
				modulesTimeBased.Add(new ModuleNames() { Id = Constants.ModuleID.TestBuilder, ModuleTitle = "Test Builder" });
			}
			else
            {
				lblTimeBased.IsVisible = false;
				lstTimeBased.IsVisible = false;
			}
			lstTimeBased.ItemsSource = modulesTimeBased;
			lstTimeBased.HeightRequest = 50 * modulesTimeBased.Count + 5 * (Math.Max(0, 4 - modules.Count));
		}

		private async void lst_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// The as cast yields null for anything but a ModuleNames, and item.Id is then read
			// without a check.
			var item = e.Item as ModuleNames;
			await showModule(item.Id);
		}
		private async void Button_Clicked(object sender, EventArgs e)
		{
			// Only image buttons go on. Their CommandParameter is cast straight to ModuleNames, so
			// it must hold the row's item.
			var button = sender as ImageButton;
            if (button == null)
            {
				return;
            }

			ModuleNames itm = (ModuleNames)button.CommandParameter;
            await showModule(itm.Id);
		}
		async void imgPrevious_Clicked(System.Object sender, System.EventArgs e)
		{
			if (!VerifySettings())
			{
				return;
			}
            // Going back leads to the hydraulics input when this page was opened for hydraulics,
            // and home otherwise.
            if (testType == Constants.ModuleID.Hydraulics)
            {
				await Navigation.PushAsync(new HydraulicsInput(), false);
			}
			else
			{
				await Navigation.PushAsync(new HomePage(), false);
			}
		}
		async void imgNext_Clicked(System.Object sender, System.EventArgs e)
		{
		}
		async void imgLogo_Clicked(System.Object sender, System.EventArgs e)
		{
            if (!VerifySettings())
            {
                return;
            }
            await Navigation.PushAsync(new HomePage(), false);
		}

		void imgHelp_Clicked(System.Object sender, System.EventArgs e)
		{
			string helpText = "";
            helpText = HelpFile.GetHelp("RHEOLOGY");
            // The alert appears only when help text exists, and it is not awaited.
            if (!string.IsNullOrEmpty(helpText))
            {
                DisplayAlert("Rheology Test", helpText, "Close");
            }
        }
		private async Task showModule(int ID)
		{
			if (!VerifySettings())
			{
				return;
			}
			// Opening the last saved result copies the stored temperature into this page; every
			// other test stores this page's temperature and test type (4 from the hydraulics
			// menu) with the current test data first.
			if (ID == Constants.ModuleID.LastRheology)
			{
				rheology.Temperature = testData.Rheology.Temperature;
			}
			else
			{
				testData.Rheology.Temperature = rheology.Temperature;
				new DBInterface().SaveCurrentData(testData);
			}
			// Each known Id pushes exactly one page without animation. An Id matching no branch
			// still saves the temperature but navigates nowhere.
			if (ID == Constants.ModuleID.ManualRheology)
			{
				await Navigation.PushAsync(new RheologyManual(Constants.ModuleID.ManualRheology, "Manual Rheology"), false);
			}
			else if (ID == Constants.ModuleID.TestBuilder)
			{
				await Navigation.PushAsync(new TestBuilder(Constants.ModuleID.TestBuilder, ID), false);
			}
			else if (ID == Constants.ModuleID.StandardRheology)
            {
				await Navigation.PushAsync(new RheologySetup(Constants.ModuleID.StandardRheology, "Standard Rheology Test", false), false);
			}
			else if (ID == Constants.ModuleID.QuickRheology)
			{
				await Navigation.PushAsync(new RheologySetup(Constants.ModuleID.QuickRheology, "Quick Rheology Test", false), false);
			}
			else if (ID == Constants.ModuleID.ContinuousRheology)
            {
				await Navigation.PushAsync(new RheologySetup(Constants.ModuleID.ContinuousRheology, "Continuous Rheology Test", false), false);
			}
			else if(ID == Constants.ModuleID.LastRheology)
			{
				await Navigation.PushAsync(new RheologyResult(Constants.ModuleID.LastRheology,"Last Saved Rheology",true), false);
            }
		}

		void radio_Changed(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Gate checked before every navigation; as written it always passes.
		/// </summary>
		private bool VerifySettings()
		{
			return true;
		}
	}
}
