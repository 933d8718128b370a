/*
 * Home page that makes sure a device model is chosen and stored, connects to it over WiFi, and
 * lets the user open the app's modules. Each time the page appears, setDisplay runs: it asks for a
 * model if none is saved and stores that model's address and port. It then tries the WiFi
 * interface once per process, shows the model's picture and rebuilds the module list. Tapping a
 * list row or pressing a button passes a ModuleNames, and showModule pushes the page that matches
 * its Id. Choices persist through the "DefaultDevice", "IPAddress" and "PortNumber" properties and
 * SavePropertiesAsync.
 */
using Phoneword.Models;
using Phoneword.Data;
using System;
using System.IO;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Diagnostics;
using Xamarin.Essentials;
using System.Threading.Tasks;

namespace Phoneword
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Static, so it outlives this page instance; it is cleared before the first connect
        /// attempt, so later appearances never retry, even when that attempt stopped at an invalid
        /// port.
        /// </summary>
        private static bool autoConnect = true;
        private Phoneword.Models.TestData testData;
        private static Interface900 m900;
        
        private ObservableCollection<ModuleNames> modules;
        /// <summary>
        /// Served to bindings once setDisplay sets the page as its own BindingContext; setDisplay
        /// swaps the backing collection directly on every appearance.
        /// </summary>
        public ObservableCollection<ModuleNames> Modules
        {
            get
            {
                return this.modules;
            }
            set
            {
                this.modules = value;
            }
        }

        /// <summary>
        /// Holds the selected model text, which later picks the connect settings passed to the
        /// interface and the picture shown.
        /// </summary>
        private string deviceModel = string.Empty;

        public HomePage()
        {
            InitializeComponent();
            MainThread.BeginInvokeOnMainThread(async () =>
               {
                   DeviceDisplay.KeepScreenOn = true;
               });
        }

        /// <summary>
        /// Returning true cancels the default back navigation at once, and the confirmation alert
        /// runs afterwards on the main thread.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await DisplayAlert("Alert!", "Do you really want to exit?", "Yes", "No");

                if (result)
                {
                    // A mobile app has no main window to close: the properties are stored, then
                    // the process ends.
                    await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                    Process.GetCurrentProcess().Kill();
                }
            });

            return true;
        }

        /// <summary>
        /// Runs on every appearance, so coming back from a module page rebuilds the picture and the
        /// list.
        /// </summary>
        private void ContentPage1_Appearing(object sender, EventArgs e)
        {
            setDisplay();
        }

        private void ContentPage1_Disappearing(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Order matters: the device choice is stored first because the connect step reads
        /// IPAddress and PortNumber back from the stored properties.
        /// </summary>
        private async void setDisplay()
        {
            deviceModel = string.Empty;
            deviceModel = ReadProperty.ReadString(ReadProperty.GetProperty("DefaultDevice", ""));

            if (string.IsNullOrEmpty(deviceModel))
            {
                // Cancel returns "Cancel" and dismissing may return null; neither is stored, so the
                // next start asks again, and neither sets IPAddress or PortNumber, so the connect
                // step below gets empty values.
                string deviceResponse = await this.DisplayActionSheet("Please Select Device", "Cancel", null, "Model M900", "Model 800E");
                deviceModel = deviceResponse;

                // Only the two known answers are saved as the default, so any other response
                // leaves the key empty.
                if (deviceModel == "Model M900" || deviceModel == "Model 800E") ReadProperty.SetProperty("DefaultDevice", deviceResponse);
                if (deviceModel == "Model M900")
                {
                    ReadProperty.SetProperty("IPAddress", "192.168.0.3");
                    ReadProperty.SetProperty("PortNumber", "5000");
                }
                else if (deviceModel == "Model 800E")
                {
                    ReadProperty.SetProperty("IPAddress", "192.168.4.1");
                    ReadProperty.SetProperty("PortNumber", "8001");
                }

                // Saved explicitly so the choice and its address survive an abrupt exit such as
                // the Kill in OnBackButtonPressed.
                await Xamarin.Forms.Application.Current.SavePropertiesAsync();
            }

            if (autoConnect)
            {
                autoConnect = false;

                Interface900 wifi = OptionsInterface.GetWifiInterface();
                if (wifi.IsConnected == false)
                {
                    string ipAddress = ReadProperty.ReadString(ReadProperty.GetProperty("IPAddress", ""));
                    int port = 0;
                    // TryParse fails on an empty or non-numeric string; for example a stored
                    // "8001" gives port 8001 and a connect, while "" gives false and the error
                    // alert instead of a connect to port 0.
                    bool IsNumeric = int.TryParse(ReadProperty.ReadString(ReadProperty.GetProperty("PortNumber", "")), out port);

                    wifi = OptionsInterface.GetWifiInterface();

                    if (IsNumeric)
                    {
                        wifi.UpdateSettings(ipAddress, port, deviceModel);

                        wifi.Connect();
                    }
                    else
                    {
                        DisplayAlert("Connection Error", "WiFi Connection to " + deviceModel + " could not be established. Please check your WiFi connection and IP Address.", "OK");
                    }
                }
            }

            // Any value other than "Model M900", including a cancelled or null choice, shows the
            // 800E picture.
            if (deviceModel == "Model M900")
            {
                MemoryStream stream = new MemoryStream(Properties.Resources._900WithCase);
                // The factory hands back a new stream over the same bytes every time it is called,
                // so a second read starts at the beginning too.
                this.img900.Source = ImageSource.FromStream(() => { return new MemoryStream(stream.ToArray()); });
            }
            else
            {
                MemoryStream stream = new MemoryStream(Properties.Resources.Model800E);
                this.img900.Source = ImageSource.FromStream(() => { return new MemoryStream(stream.ToArray()); });
            }

            this.BindingContext = this;
            // A fresh collection on each appearance keeps the five entries from being added again
            // every time the page is shown.
            this.modules = new ObservableCollection<ModuleNames>();
            this.modules.Add(new ModuleNames { Id = Constants.ModuleID.StandardRheology, ModuleTitle = "Standard Rheology Test" });
            this.modules.Add(new ModuleNames { Id = Constants.ModuleID.Hydraulics, ModuleTitle = "Hydraulics Analysis" });
            this.modules.Add(new ModuleNames { Id = Constants.ModuleID.Calibration, ModuleTitle = "Calibrations" });
            this.modules.Add(new ModuleNames { Id = Constants.ModuleID.Settings, ModuleTitle = "Settings" });
            this.modules.Add(new ModuleNames { Id = Constants.ModuleID.Database, ModuleTitle = "Browse Database" });

            lst.ItemsSource = this.modules;
        }

        /// <summary>
        /// The handler is shared by Button and ImageButton senders, and each one's CommandParameter
        /// is cast to ModuleNames to read the module Id.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            ImageButton btn2 = sender as ImageButton;

            if (btn != null)
            {
                ModuleNames name = (ModuleNames)btn.CommandParameter;
                await showModule(name.Id);
            }
            else if (btn2 != null)
            {
                ModuleNames name = (ModuleNames)btn2.CommandParameter;
                await showModule(name.Id);
            }
        }

        private async void lst_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped item is the ModuleNames row from the modules collection bound to lst.
            ModuleNames name = e.Item as ModuleNames;

            await showModule(name.Id);

        }

        /// <summary>
        /// Pages are pushed without animation; the Database id and any unrecognised id both open
        /// BrowseDatabase.
        /// </summary>
        private async Task showModule(int ID)
        {
            switch (ID)
            {
                case Constants.ModuleID.StandardRheology:
                    await this.Navigation.PushAsync(new RheologyTest(Constants.ModuleID.StandardRheology), false);
                    break;

                case Constants.ModuleID.Hydraulics:
                    await this.Navigation.PushAsync(new HydraulicsInput(), false);
                    break;

                case Constants.ModuleID.Calibration:
                    await this.Navigation.PushAsync(new Calibration(), false);
                    break;

                case Constants.ModuleID.Settings:
                    await this.Navigation.PushAsync(new MainPage(), false);
                    break;

                case Constants.ModuleID.Database:
                default:
                    await this.Navigation.PushAsync(new BrowseDatabase(), false);
                    break;
            }
        }

        private void imgLogo_Clicked(object sender, EventArgs e)
        {
        }

        private void imgHelp_Clicked(object sender, EventArgs e)
        {
            // The help text is looked up by key, and the alert appears only when that lookup
            // returns text.
            string textLine = Phoneword.Data.HelpFile.GetHelp("HOME_START");

            if (!string.IsNullOrEmpty(textLine))
            {
                this.DisplayAlert("Home", textLine, "Close");
            }
        }
    }
}
