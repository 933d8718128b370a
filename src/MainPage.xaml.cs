/*
 * Loads the stored connection and test options into the page's fields when it appears, validates
 * them, and writes them back through ReadProperty when the page disappears or a connection is
 * made. All device work goes through one shared interface from Data.OptionsInterface, kept in the
 * static m900 field. Connecting awaits Connect and then starts a background thread that reads the
 * PID calibration. That thread then returns to the main thread to bind the event handlers, the
 * live display contexts and the button states. Device events write into a ProcessedData object
 * bound to the dial, RPM and temperature labels. ValidateSettings gates navigation, saving and
 * connecting, and stops at the first rejected field.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.IO;
using System.Linq;

namespace Phoneword
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Created anew by BindConnectionDisplay on each sync and written by M900_OnDataUpdated, so
        /// it stays null until the first PID read has completed and SyncSettingPage has run.
        /// </summary>
        ProcessedData displayData;
        /// <summary>
        /// Static, so every instance of this page shares it; it is set from GetWifiInterface on
        /// appearing and on connect, and set to null after a failed connect or the disconnect
        /// button, which is why the device actions test it for null first.
        /// </summary>
        static Interface900 m900 = null;
        /// <summary>
        /// Compared by exact text against "Model M900" and "Model 800E"; it is replaced by the
        /// stored DefaultDevice on appearing and by the model radio handler.
        /// </summary>
        string deviceModel = "Model M900";
        string deviceId = string.Empty;
        /// <summary>
        /// One instance for the page's life, so the P/I/D entries bound to it in
        /// BindConnectionDisplay show what updatePIDValues writes and what M900_OnDisconnected
        /// clears.
        /// </summary>
        PID_Display displayPID = new PID_Display();
        /// <summary>
        /// Loaded from the database on appearing and bound to the device-ID entry;
        /// SaveConnectionInfo and saveDatabase both read it, so they depend on the appearing
        /// handler having run.
        /// </summary>
        Models.TestData testData = null;

        public MainPage()
        {
            InitializeComponent();
        }

        List<KeyValuePair<string, string>> settings;

        /// <summary>
        /// When the shared interface is already connected from an earlier visit, the page resumes
        /// without calling Connect: it checks the version and starts the PID read directly.
        /// </summary>
        private async void ContentPage_Appearing(object sender, EventArgs e)
        {
            txtHostAddress.Text = ReadProperty.ReadString(ReadProperty.GetProperty("IPAddress", ""));
            txtPortNumber.Text = ReadProperty.ReadString(ReadProperty.GetProperty("PortNumber", ""));
            txtStepTime.Text = ReadProperty.ReadString(ReadProperty.GetProperty("StepTime", ""));
            txtCondTime.Text = ReadProperty.ReadString(ReadProperty.GetProperty("ConditioningTime", ""));
            txtAvgTime.Text = ReadProperty.ReadString(ReadProperty.GetProperty("AveragingTime", ""));
            txtTolerance.Text = ReadProperty.ReadString(ReadProperty.GetProperty("TempTolerance", ""));
            // Equals is an exact, case-sensitive match, so a stored "celsius" or an empty value
            // selects Fahrenheit.
            if (ReadProperty.ReadString(ReadProperty.GetProperty("TempUnit", "")).Equals("Celsius"))
            {
                radioTempC.IsChecked = true;
            }
            else
            {   //just default to f if some odd text was saved
                radioTempF.IsChecked = true;
            }
            deviceModel = ReadProperty.ReadString(ReadProperty.GetProperty("DefaultDevice", ""));
            deviceId = ReadProperty.ReadString(ReadProperty.GetProperty("DeviceZALVIZOSerialNumber", ""));
            // If the stored DefaultDevice matches neither string (for example when it is empty),
            // neither button is checked and deviceModel keeps that unmatched text.
            rbModel900.IsChecked = deviceModel == "Model M900";
            rbModel800.IsChecked = deviceModel == "Model 800E";
            Data.DBInterface db = new Data.DBInterface();
            testData = db.GetCurrentData();
            txtDeviceID.BindingContext = testData;
            m900 = Data.OptionsInterface.GetWifiInterface();

            // Disconnect stays off here even when connected; it is only enabled by
            // UpdateConnectionButtons after the PID read succeeds.
            btnConnect.IsEnabled = !m900.IsConnected;
            btnDisconnect.IsEnabled = false;
            if (m900.IsConnected)
            {
                if (m900.getVersion() == true)
                {
                    WifiConfig.IsVisible = false;
                }
                else
                {
                    WifiConfig.IsVisible = true;
                }

                // The PID read runs off the UI thread; updatePIDValues sends its alert and its
                // page binding back through MainThread.
                Thread getPIDThread = new Thread(updatePIDValues);
                getPIDThread.Start();
            }
        }

        private async void ContentPage_Disappearing(object sender, EventArgs e)
        {
            // Speed and heating are set to zero before leaving, so the device is not left running
            // while no page shows its state.
            if (m900 != null && m900.IsConnected)
            {
                m900.SetSpeed(0);
                m900.SetHeating(0);
            }
            // The shared connection lets go of this page; SyncSettingPage binds it again after
            // the PID read when the page appears.
            Interface900 wifi = Data.OptionsInterface.GetWifiInterface();
            wifi.OnConnected -= M900_OnConnected;
            wifi.OnDataUpdated -= M900_OnDataUpdated;
            wifi.OnDisconnected -= M900_OnDisconnected;
            wifi.OnConnectionFailed -= M900_OnConnectionFailed;
            // If validation fails, SaveConnectionInfo shows an alert and stores nothing, yet
            // saveDatabase on the next line still runs.
            await SaveConnectionInfo();
            saveDatabase();
        }

        private async void imgLogo_Clicked(object sender, EventArgs e)
        {
            if (!ValidateSettings())
            {
                return;
            }
            // The false argument turns off the push animation; navigation is skipped when any
            // field fails validation.
            await Navigation.PushAsync(new HomePage(), false);
        }

        /// <summary>
        /// Fills settings from ConnectionSettings.json in local app data, or creates that file with
        /// every key empty except TempUnit set to "Fahrenheit". The work is synchronous and the
        /// result is always true.
        /// </summary>
        async Task<bool> GetConnectionInfo()
        {
            settings = new List<KeyValuePair<string, string>>();
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ConnectionSettings.json");
            if (File.Exists(path))
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    string value = sr.ReadToEnd();
                    // Newtonsoft returns null for a file holding the JSON literal null, which
                    // would leave settings null.
                    settings = JsonConvert.DeserializeObject<List<KeyValuePair<string, string>>>(value);
                }
            }
            else
            {
                settings.Add(new KeyValuePair<string,string>("DefaultDevice", string.Empty));
                settings.Add(new KeyValuePair<string,string>("IPAddress", string.Empty));
                settings.Add(new KeyValuePair<string,string>("PortNumber", string.Empty));
                settings.Add(new KeyValuePair<string, string>("DeviceZALVIZOSerialNumber", string.Empty));
                settings.Add(new KeyValuePair<string, string>("StepTime", string.Empty));
                settings.Add(new KeyValuePair<string, string>("ConditioningTime", string.Empty));
                settings.Add(new KeyValuePair<string, string>("AveragingTime", string.Empty));
                settings.Add(new KeyValuePair<string, string>("TempTolerance", string.Empty));
                settings.Add(new KeyValuePair<string, string>("TempUnit", "Fahrenheit"));
                string json = JsonConvert.SerializeObject(settings);
                File.WriteAllText(path, json);
            }
            return await Task.FromResult<bool>(true);
        }

        async Task<bool> SaveConnectionInfo()
        {
            // Nothing is written unless every field passes, so a partly valid form leaves the
            // previously stored values intact.
            if (!ValidateSettings())
            {
                return false;
            }
            // Any state other than M900 checked is stored as "Model 800E".
            string defaultDevice = rbModel900.IsChecked ? "Model M900" : "Model 800E";
            ReadProperty.SetProperty("DefaultDevice", defaultDevice);
            ReadProperty.SetProperty("IPAddress", txtHostAddress.Text.Trim());
            ReadProperty.SetProperty("PortNumber", txtPortNumber.Text.Trim());
            ReadProperty.SetProperty("StepTime", txtStepTime.Text.Trim());
            ReadProperty.SetProperty("ConditioningTime", txtCondTime.Text.Trim());
            ReadProperty.SetProperty("AveragingTime", txtAvgTime.Text.Trim());
            ReadProperty.SetProperty("TempTolerance", txtTolerance.Text.Trim());
            // The serial comes from testData, which the device-ID entry edits through its binding,
            // not from a text box read here.
            ReadProperty.SetProperty("DeviceZALVIZOSerialNumber", testData.DeviceID);
            updateTempUnitFromOptions();
            return await Task.FromResult<bool>(true);
        }
        /// <summary>
        /// Writes the unit, relabels the tolerance field to match, and then calls settingsUpdate
        /// after the property has been written.
        /// </summary>
        private void updateTempUnitFromOptions()
        {
            if (radioTempC.IsChecked)
            {
                ReadProperty.SetProperty("TempUnit", "Celsius");
                lblTolerance.Text = "Testing Temp Tolerance (°C)";
            }
            else
            {
                ReadProperty.SetProperty("TempUnit", "Fahrenheit");
                lblTolerance.Text = "Testing Temp Tolerance (°F)";
            }
            Data.OptionsInterface.settingsUpdate();
        }
        private void radio_Changed(object sender, EventArgs e)
        {
            updateTempUnitFromOptions();
        }
        private void saveDatabase()
        {
            // The device name saved with the test data follows the radio button, using the same
            // two strings as DefaultDevice.
            testData.DeviceName = rbModel900.IsChecked ? "Model M900" : "Model 800E";
            Data.DBInterface db = new Data.DBInterface();
            db.SaveCurrentData(testData);
        }

        /// <summary>
        /// Checks run in a fixed order and return at the first failure; DisplayAlert is not
        /// awaited, so false comes back at once while the alert is still showing.
        /// </summary>
        bool ValidateSettings()
        {
            double StepTime, TestCond, TestAvg;
            string[] strIPAddress;
            double IPOctect;
            int Port;

            if (!double.TryParse(txtStepTime.Text.Trim(), out StepTime))
            {
                DisplayAlert("Error", "Step Time not recognized as a number.", "OK");
                return false;
            }
            if (!double.TryParse(txtCondTime.Text.Trim(), out TestCond))
            {
                DisplayAlert("Error", "Conditioning Time not recognized as a number.", "OK");
                return false;
            }
            if (!double.TryParse(txtAvgTime.Text.Trim(), out TestAvg))
            {
                DisplayAlert("Error", "Average Buffer Time not recognized as a number.", "OK");
                return false;
            }

            // Example: Step 20 with Average 19.9 passes; Step 20 with Average 20 fails because the
            // average must be strictly less; Step 14.9 fails the minimum of 15.
            if (StepTime < 15)
            {
                DisplayAlert("Error", "Step Time must be 15 seconds or greater.", "OK");
                return false;
            }
            if (TestCond < 0)
            {
                DisplayAlert("Error", "Conditioning Time must be 0 seconds or greater.", "OK");
                return false;
            }
            if (TestAvg < 0)
            {
                DisplayAlert("Error", "Average Buffer Time must be 0 seconds or greater.", "OK");
                return false;
            }
            if (TestAvg >= StepTime)
            {
                DisplayAlert("Error", "Average Buffer Time must be less than Step Time.", "OK");
                return false;
            }
            strIPAddress = txtHostAddress.Text.Split('.');
            if (strIPAddress.Length != 4)
            {
                DisplayAlert("Error", "Invalid IP Address.", "OK");
                return false;
            }
            foreach (string str in strIPAddress)
            {
                if (!double.TryParse(str, out IPOctect)
                    || IPOctect < 0
                    || IPOctect > 255)
                {
                    DisplayAlert("Error", "Invalid IP Address.", "OK");
                    return false;
                }
            }
            // Connecting reads the stored port back as a number.
            if (!int.TryParse(txtPortNumber.Text.Trim(), out Port) || Port < 0 || Port > 65535)
            {
                DisplayAlert("Error", "Invalid Port Number.", "OK");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each handler is removed before it is added, so repeated syncs leave one subscription per
        /// event instead of stacking duplicates that would run the handler several times.
        /// </summary>
        private void BindConnectionHandlers()
        {
            if (m900 != null)
            {
                m900.OnConnected -= M900_OnConnected;
                m900.OnDataUpdated -= M900_OnDataUpdated;
                m900.OnDisconnected -= M900_OnDisconnected;
                m900.OnConnectionFailed -= M900_OnConnectionFailed;
                m900.OnConnected += M900_OnConnected;
                m900.OnDataUpdated += M900_OnDataUpdated;
                m900.OnDisconnected += M900_OnDisconnected;
                m900.OnConnectionFailed += M900_OnConnectionFailed;
            }
        }

        /// <summary>
        /// Called only from updatePIDValues on the main thread; it binds the handlers, then creates
        /// displayData, then sets the buttons from the live connection state.
        /// </summary>
        private void SyncSettingPage()
        {
            BindConnectionHandlers();
            BindConnectionDisplay();
            UpdateConnectionButtons();
        }

        /// <summary>
        /// Both buttons mirror IsConnected, so exactly one of them is enabled at a time.
        /// </summary>
        private void UpdateConnectionButtons()
        {
            if (m900 != null)
            {
                btnConnect.IsEnabled = !m900.IsConnected;
                btnDisconnect.IsEnabled = m900.IsConnected;
            }
        }
        private void BindConnectionDisplay()
        {
            if (m900 != null)
            {
                // A new object each sync means the labels show default values until the next data
                // event arrives.
                displayData = new ProcessedData();
                lblDial.BindingContext = displayData;
                lblRPM.BindingContext = displayData;
                lblTemp.BindingContext = displayData;
                txtPIDP.BindingContext = displayPID;
                txtPIDI.BindingContext = displayPID;
                txtPIDD.BindingContext = displayPID;
            }
        }
        /// <summary>
        /// Validates and saves first, then reads the IP and port back from stored properties, so
        /// the device is connected with exactly what was saved.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (!ValidateSettings())
            {
                return;
            }

            string HostAddress = string.Empty;
            int PortNumber = -1;

            await SaveConnectionInfo();

            btnConnect.IsEnabled = false;
            HostAddress = ReadProperty.ReadString(ReadProperty.GetProperty("IPAddress", ""));
            // int.Parse relies on ValidateSettings having accepted the port as an integer in
            // range.
            PortNumber = int.Parse(ReadProperty.ReadString(ReadProperty.GetProperty("PortNumber", "")));
            m900 = Data.OptionsInterface.GetWifiInterface();
            m900.UpdateSettings(HostAddress, PortNumber, deviceModel);
            // Connect is disabled for the whole attempt; on success Disconnect is enabled only
            // later, by SyncSettingPage.
            await m900.Connect();
            if (m900.IsConnected)
            {
                Plugin.Toasts.NotificationOptions options = new Plugin.Toasts.NotificationOptions();
                options.Title = "Connection Success";
                options.Description = "Connected to " + m900.ConnectionType;
                options.IsClickable = false;

                // DependencyService.Get returns null when no implementation is registered, in
                // which case the toast is skipped.
                var notificator = Xamarin.Forms.DependencyService.Get<Plugin.Toasts.IToastNotificator>();
                if (notificator != null)
                {
                    notificator.Notify(options);
                };
                if (m900.getVersion() == true)
                {
                    WifiConfig.IsVisible = false;
                }
                else
                {
                    WifiConfig.IsVisible = true;
                }
                Thread getPIDThread = new Thread(updatePIDValues);
                getPIDThread.Start();
            }
            else
            {
                await DisplayAlert("Connection Error", "WiFi Connection to " + deviceModel + " could not be established. Please check your WiFi connection.", "OK");
                // Clearing the field makes the device buttons report "No device connected" until
                // the next successful connect.
                m900 = null;
                btnConnect.IsEnabled = true;
                btnDisconnect.IsEnabled = false;
            }
        }

        private void M900_OnConnectionFailed(string HostAddress, int PortNumber)
        {
        }

        private void Button_Clicked_1(object sender, EventArgs e)
        {
            if (m900 != null)
            {
                // Buttons are reset here directly rather than waiting for a disconnect event.
                m900.Disconnect();
            }
            m900 = null;
            btnConnect.IsEnabled = true;
            btnDisconnect.IsEnabled = false;
        }

        /// <summary>
        /// Runs on a background thread. A null calibration result is treated as a broken link: it
        /// alerts, disconnects, and calls the disconnect handler itself to reset the buttons and
        /// clear the PID text.
        /// </summary>
        private void updatePIDValues()
        {
            if (m900 == null || !m900.IsConnected)
            {
                return;
            }
            ProcessedData ProcessedData = m900.Get800EPIDCalibration();
            if (ProcessedData == null)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Connection Error", "There was an issue with the connection to device " + deviceModel + ". Please restart the device.", "OK");
                });
                m900?.Disconnect();
                M900_OnDisconnected("", 0);
                return;
            }
            // Checked again after the read because the disconnect button can set the static m900
            // to null while the read is under way.
            if (m900 == null || !m900.IsConnected)
            {
                return;
            }
            // The values are formatted with the current culture, and SetPID_Clicked parses them
            // back with Double.TryParse in that same culture.
            displayPID.P = ProcessedData.PID_P.ToString();
            displayPID.I = ProcessedData.PID_I.ToString();
            displayPID.D = ProcessedData.PID_D.ToString();
            if (displayPID.P.Equals(""))
            {
                displayPID.P = ProcessedData.PID_P.ToString();
            }
            if (displayPID.I.Equals(""))
            {
                displayPID.I = ProcessedData.PID_I.ToString();
            }
            if (displayPID.D.Equals(""))
            {
                displayPID.D = ProcessedData.PID_D.ToString();
            }
            // Binding runs after displayPID is filled, so the entries show the values just read.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                SyncSettingPage();
            });
        }

        private void M900_OnConnected(string HostAddress, int PortNumber)
        {
            btnConnect.IsEnabled = false;
        }

        /// <summary>
        /// Subscribed only through SyncSettingPage, which creates displayData in the same
        /// main-thread call.
        /// </summary>
        private void M900_OnDataUpdated(ProcessedData ProcessedData)
        {
            displayData.RPM = ProcessedData.RPM;
            displayData.DR = ProcessedData.DR;
            displayData.DisplayTemp = ProcessedData.DisplayTemp;
        }

        private void M900_OnDisconnected(string HostAddress, int PortNumber)
        {
            // The event can arrive from a non-UI thread, so button changes are marshalled;
            // clearing the PID strings empties the bound entries.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                btnConnect.IsEnabled = true;
                btnDisconnect.IsEnabled = false;
            });
            displayPID.P = "";
            displayPID.I = "";
            displayPID.D = "";
        }

        private void Button_Clicked_2(object sender, EventArgs e)
        {
            Double Speed;
            // Text that does not parse as a number is ignored without any message.
            if (Double.TryParse(txtSpeed.Text, out Speed))
            {
                if (m900 != null)
                {
                    m900.SetSpeed(Speed);
                }
                else
                {
                    DisplayAlert("Error", "No device connected.", "Close");
                }
            }
        }

        private async void Wifi_Set_Clicked(object sender, EventArgs e)
        {
            if (m900 == null)
            {
                DisplayAlert("Error", "No device connected.", "Close");
                return;
            }
            string name = txtWifiName.Text;
            string pass = txtWifiPass.Text;

            // Example: "my_wifi_1" (9 characters) passes; "abc" fails the length check and "my
            // wifi!" fails the character check. char.IsLetterOrDigit also accepts non-ASCII
            // letters.
            if (string.IsNullOrEmpty(name) || name.Length < 8 || name.Length > 25 || !(name.All(c => char.IsLetterOrDigit(c) || c == '_')))
            {
                DisplayAlert("Error", "WiFi name must be between 8-25 characters, cannot include whitespace, and must be alphanumeric or an underscore.", "OK");
                return;
            }
            if (string.IsNullOrEmpty(pass) || pass.Length < 8 || pass.Length > 25 || !(pass.All(c => char.IsLetterOrDigit(c) || c == '_')))
            {
                DisplayAlert("Error", "WiFi password must be between 8-25 characters, cannot include whitespace, and must be alphanumeric or an underscore.", "OK");
                return;
            }
            // Example: "________" passes the earlier checks but is rejected here.
            if (name.All(c => c == '_'))
            {
                DisplayAlert("Error", "WiFi name cannot strictly be underscores.", "OK");
                return;
            }
            if (pass.All(c => c == '_'))
            {
                DisplayAlert("Error", "WiFi password cannot strictly be underscores.", "OK");
                return;
            }

            // The dialog is awaited, so m900 is checked again afterwards in case the connection
            // was cleared while the dialog was open.
            bool confirmed = await DisplayAlert("Notice", "Are you sure you want to apply the following WiFi settings to " + deviceModel + "?\n\nName: " + name + "\nPassword: " + pass, "Yes", "No");
            if (confirmed)
            {
                // User has selected Yes
                if (m900 != null)
                {
                    // Motor and heater are zeroed before the Wi-Fi change because the current
                    // connection will drop.
                    m900.SetSpeed(0);
                    m900.SetHeating(0);
                    m900.SetWifiSettings(name, pass);
                    DisplayAlert("Success", "Request to device has been sent. Current established connection will be disconnected. Please reconnect to the device via OS settings.", "OK");
                }
                else
                {
                    DisplayAlert("Error", "No device connected.", "Close");
                }
            }
        }

        private void SetPID_Clicked(object sender, EventArgs e)
        {
            if (m900 != null)
            {
                // Only the 800E path sends values; with an M900 connected, the button does nothing
                // and shows no message.
                if (deviceModel == "Model 800E")
                {
                    Double PID_P, PID_I, PID_D;
                    if (!Double.TryParse(displayPID.P, out PID_P))
                    {
                        DisplayAlert("Error", "PID input 'P' is not a number.", "OK");
                        return;
                    }
                    if (!Double.TryParse(displayPID.I, out PID_I))
                    {
                        DisplayAlert("Error", "PID input 'I' is not a number.", "OK");
                        return;
                    }
                    if (!Double.TryParse(displayPID.D, out PID_D))
                    {
                        DisplayAlert("Error", "PID input 'D' is not a number.", "OK");
                        return;
                    }
                    // The success alert follows the send without checking any result from the
                    // device.
                    m900.Set800EPIDCalibration(PID_P, PID_I, PID_D);
                    DisplayAlert("Success", "New PID values saved to device.", "OK");
                    return;
                }
            }
            else
            {
                DisplayAlert("Error", "No device connected.", "Close");
            }
        }

        private async void imgPrevious_Clicked(object sender, EventArgs e)
        {
            // Pushes a new HomePage instead of popping, and does so without validating the fields.
            await Navigation.PushAsync(new HomePage(), false);
        }

        private void imgHelp_Clicked(object sender, EventArgs e)
        {
            string Help = Data.HelpFile.GetHelp("SETTINGS");
            // The alert is shown only when GetHelp returns text for the "SETTINGS" key.
            if (!string.IsNullOrEmpty(Help))
            {
                DisplayAlert("About", Help, "Close");
            }
        }

        private void txtPortNumber_Unfocused(object sender, FocusEventArgs e)
        {
        }

        private void txtOptions_Unfocused(object sender, FocusEventArgs e)
        {
            // The result is ignored, so an invalid value stays in its field and only the alert is
            // shown.
            ValidateSettings();
        }

        private async void rbModel900_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Persisted at once with SavePropertiesAsync, so the chosen model is passed to
            // UpdateSettings on the next connect.
            deviceModel = rbModel900.IsChecked ? "Model M900" : "Model 800E";
            ReadProperty.SetProperty("DefaultDevice", deviceModel);
            await Application.Current.SavePropertiesAsync();
        }
    }
}
