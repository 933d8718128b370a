/*
 * Runs the manual rheology screen: it takes the shared WiFi device interface from
 * OptionsInterface, shows its live readings, sends the speed and heating setpoints the user types,
 * and records points into the chart and plotData. Readings arrive through M900_OnDataUpdated,
 * which only caches the latest one; a System.Timers.Timer started by Record_Clicked samples that
 * cache once per capture interval on the main thread. The timing fields and plotData are static,
 * so they outlive a single page instance; leaving the page saves plotData to currentdata.txt, and
 * the next appearance reloads it. Stop, a device disconnect and navigation all zero the speed and
 * heating when an interface is held.
 */
using Phoneword.Data;
using Phoneword.Models;
using Plugin.Toasts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using System.Timers;
using Device = Xamarin.Forms.Device;

namespace Phoneword
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class RheologyManual : ContentPage
    {
        /// <summary>
        /// Raised only through OnConnectedChanged, which passes the given name as the property name
        /// of the event args.
        /// </summary>
        public event PropertyChangedEventHandler ConnectedChanged;

        protected void OnConnectedChanged(string e)
        {
            // The null check keeps a raise with no subscribers from throwing.
            if (ConnectedChanged != null)
                ConnectedChanged(this, new PropertyChangedEventArgs(e));   
        }

        private PlayButtonImage playImage;
        public PlayButtonImage PlayImage
        {
            get => playImage;
            set { playImage = value; }
        }

        private PlayButtonImage stopImage;
        public PlayButtonImage StopImage
        {
            get => stopImage;
            set { stopImage = value; }
        }
        private PlayButtonImage connectImage;
        /// <summary>
        /// Capture interval in seconds; the timer takes milliseconds, so it is multiplied by 1000
        /// wherever it is applied.
        /// </summary>
        private double captureInterval = 1;
        private DateTime epochDate = new DateTime(1970, 1, 1);
        /// <summary>
        /// Static, like the other timing fields below, so the values are shared by every instance
        /// of this page. offsetTime collects the seconds already recorded in earlier Record runs.
        /// </summary>
        private static double offsetTime = 0;
        private static double stepStartTime = 0;
        private static double currentTime = 0;
        private static double lastCaptureTime = 0;
        /// <summary>
        /// Chart time of the next point; it advances by captureInterval per captured tick, not by
        /// the wall clock.
        /// </summary>
        private static double timeElapsed = 0;
        private TestData testData;
        /// <summary>
        /// Kept for navigation: Previous and Next pass it on to the next page.
        /// </summary>
        private int testType = Constants.ModuleID.ManualRheology;
        private String rheologyTestType = "Manual Rheology";
        private String deviceModel = "Model M900";
        private Interface900 m900;
        private bool dataRecording = false;
        bool saveDataFlag = false;
        private System.Timers.Timer timer;
        private List<ProcessedData> rawData;
        /// <summary>
        /// Public and static, so the same list is shared across page instances and handed by
        /// reference to ManualArchive.
        /// </summary>
        public static List<ManualPlot> plotData;
        private ProcessedData displayData = null;

        string targetTempText = "0";
        public string TargetTemp
        {
            // Raising PropertyChanged lets txtSetTemp, which BindConnectionDisplay binds to this
            // page, show values set from code.
            set { targetTempText = value; OnPropertyChanged("TargetTemp"); }
            get => targetTempText;
        }
        
        string targetRPMText = "0";
        public string TargetRPM
        {
            set { targetRPMText = value; OnPropertyChanged("TargetRPM"); }
            get => targetRPMText;
        }

        string captureIntervalText = "1";
        public string CaptureInterval
        {
            set { captureIntervalText = value; OnPropertyChanged("CaptureInterval"); }
            get => captureIntervalText;
        }

        private ProcessedData cachedProcessedData;
        private ProcessedData currentProcessedData;

        private Rheology rheology;

        /// <summary>
        /// testData is the current test record from the database; its PlotDataFile decides whether
        /// ContentPage_Appearing reloads a saved plot.
        /// </summary>
        public RheologyManual(int TestType = Constants.ModuleID.ManualRheology, string RheologyTestType = "Manual Rheology")
        {
            InitializeComponent();
            testType = TestType;
            rheologyTestType = RheologyTestType;

            testData = new DBInterface().GetCurrentData();

            // 0 °C and 32 °F are the same point, so the default target is freezing in either unit.
            TargetTemp = OptionsInterface.tempUnit.Equals("Celsius") ? "0" : "32";

            // Pre-populate units on labels
            lblSetTemp.Text = OptionsInterface.tempUnit.Equals("Celsius") ? "Target Temp (°C)" : "Target Temp (°F)";
        }

        private void ContentPage_Appearing(object sender, EventArgs e)
        {
            // The device name is only used in the connection error message.
            deviceModel = ReadProperty.ReadString(ReadProperty.GetProperty("DefaultDevice", ""));

            // False keeps plotData, since it is either replaced from the saved file just below or
            // replotted as it is.
            ResetGraph(false);

            if (testData.PlotDataFile != null)
            {
                // Replaces the static list with the points saved to the file named in
                // testData.PlotDataFile.
                plotData = PlotDataInterface.GetPlotFromFile(testData.PlotDataFile);
            }
            if (plotData != null)
            {
                // The upper bound rounds the elapsed time up to a multiple of ten. After leaving
                // the page currentTime and stepStartTime are 0, so it is driven by offsetTime: 37
                // gives ceil(2.7)*10+10 = 40, and 41 gives 50.
                ctrlSkiaPlot.SetXAxisScale(0.0, (Math.Ceiling(((currentTime - stepStartTime + offsetTime) - 10) / 10) * 10) + 10 , 100);
                foreach (ManualPlot data in plotData)
                {
                    // The stored temperature is converted to the preferred unit only for display,
                    // the same as for live points.
                    ctrlSkiaPlot.AddData(data.TimeStamp, data.RPM, data.DialReading, TemperatureInterface.getTempUnitPreference(data.SampleTemp));
                }
            }
            else
            {
                // An empty list is made so Timer_Elapsed and ResetGraph always have a list to work
                // on.
                plotData = new List<ManualPlot>();
            }

            // Setup engine
            m900 = OptionsInterface.GetWifiInterface();

            // Enable or disable buttons
            btnConnect.IsEnabled = !m900.IsConnected;
            // Connection state comes from the shared interface, which may already be connected
            // from another page.
            btnDisconnect.IsEnabled = m900.IsConnected;

            // Set buttons to be visible if on Android or iOS
            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
            {
                // These set buttons start hidden in the layout and are only shown on the two
                // mobile platforms.
                btnSetRPM.IsVisible = true;
                btnSetTemp.IsVisible = true;
                btnSetInterval.IsVisible = true;
            }

            if (m900.IsConnected)
            {
                // Only a connected interface gets its event handlers and live bindings attached
                // here; otherwise this happens after Connect succeeds.
                SyncSettingPage();
            }
        }

        /// <summary>
        /// Leaving the page stops the spindle and the heater before the plot is saved, so the
        /// instrument is not left running. The page lets go of the shared interface's events;
        /// ContentPage_Appearing binds them again.
        /// </summary>
        private void ContentPage_Disappearing(object sender, EventArgs e)
        {
            if (m900 != null)
            {
                m900.SetSpeed(0);
                m900.SetHeating(0);
                m900.OnConnected -= M900_OnConnected;
                m900.OnDataUpdated -= M900_OnDataUpdated;
                m900.OnDisconnected -= M900_OnDisconnected;
                m900.OnConnectionFailed -= M900_OnConnectionFailed;
            }

            if (timer != null)
            {
                timer.Stop();
	            try	// Timer does not dispose in a timely manner, don't crash
	            {
                    timer.Dispose();
                }
	            catch (Exception ex)
	            {
		            Console.WriteLine(ex.Message + "\n" + ex.StackTrace);
	            }
            }
            timer = null;
            // Zeroing stepStartTime makes the next Record take the fresh-start branch. offsetTime
            // is kept, so the reloaded chart's axis still spans the time recorded so far.
            stepStartTime = 0;
            currentTime = 0;

            // Save file
            PlotDataInterface.SavePlotToFileName(plotData, "currentdata.txt");
            // Recording the file name lets ContentPage_Appearing reload the same points.
            testData.PlotDataFile = "currentdata.txt";
            DBInterface dBInterface = new DBInterface();
            dBInterface.SaveCurrentData(testData);
            // Re-reads the record so the page holds what was stored.
            testData = dBInterface.GetCurrentData();
        }

        /// <summary>
        /// Stores rawData under the RawRheologyData application property and then persists the
        /// application's properties.
        /// </summary>
        private async void saveRawData()
        {
            ReadProperty.SetProperty("RawRheologyData", rawData);
            await Application.Current.SavePropertiesAsync();
        }


        /// <summary>
        /// Each handler is removed before it is added, so calling this on every sync never
        /// registers a handler twice; removing one that is absent has no effect.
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
        /// Order matters: handlers are attached first, then the live display object
        /// M900_OnDataUpdated writes into, then the button states.
        /// </summary>
        private void SyncSettingPage()
        {
            BindConnectionHandlers();
            BindConnectionDisplay();
            UpdateConnectionButtons();
        }
        private void UpdateConnectionButtons()
        {
            // Update the state of the connect/disconnect buttons
            if (m900 != null)
            {
                btnConnect.IsEnabled = !m900.IsConnected;
                btnDisconnect.IsEnabled = m900.IsConnected;
            }
        }

        private void BindConnectionDisplay()
        {
            // Bind the live data display
            if (m900 != null)
            {
                // A fresh ProcessedData is bound to the three readout labels; M900_OnDataUpdated
                // copies each reading into it.
                displayData = new ProcessedData();
                lblDial.BindingContext = displayData;
                lblRPM.BindingContext = displayData;
                lblTemp.BindingContext = displayData;
                // The setpoint entries bind to this page's TargetTemp, TargetRPM and
                // CaptureInterval properties.
                txtSetTemp.BindingContext = this;
                txtSetRPM.BindingContext = this;
                txtSetInterval.BindingContext = this;
            }
        }

        private double SecondsSinceEpoch()
        {
            // Seconds elapsed since 1970-01-01 by the current UTC clock; used for stepStartTime
            // and for offsetTime arithmetic.
            return (DateTime.UtcNow - epochDate).TotalSeconds;
        }

        private void imgStop_Clicked(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Connect: this handler does not open a connection; it checks whether the interface
        /// returned by OptionsInterface is already connected.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            string messageString = string.Empty;

            // Disable button during process
            btnConnect.IsEnabled = false;

            // Start the process
            var notificationOptions = new NotificationOptions()
            {
                Title = "Testing Connection",
                Description = "Establishing Connection",
                IsClickable = false
            };

            // The toast is optional; with no notifier registered on the platform, it is skipped.
            var toastNotificator = DependencyService.Get<IToastNotificator>();
            if (toastNotificator != null)
                toastNotificator.Notify(notificationOptions);

            // Setup engine
            var ipAddress = ReadProperty.ReadString(ReadProperty.GetProperty("IPAddress", ""));
            // TryParse, so an empty or non-integer stored port does not throw; the check below
            // reports a device that is not connected.
            int.TryParse(ReadProperty.ReadString(ReadProperty.GetProperty("PortNumber", "")), out int portNumber);

            m900 = OptionsInterface.GetWifiInterface();
            if (m900.IsConnected)
            {
                SyncSettingPage();
            }
            else
            {
                await DisplayAlert("Connection Error", "WiFi Connection to " + deviceModel + " could not be established. Please check your WiFi connection.", "OK");

                // Clearing m900 makes the setpoint handlers report no device and makes the
                // navigation handlers skip the stop call.
                m900 = null;
                btnConnect.IsEnabled = true;
                btnDisconnect.IsEnabled = false;
            }
        }

        /// <summary>
        /// Stop: pauses recording, zeroes speed and heating, and resets the timer state; the
        /// interface itself stays connected.
        /// </summary>
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            // Stop the process
            if (dataRecording)
            {
                btnRecord.Text = "Record";
                // Adds the seconds of this recording run to offsetTime before the run ends.
                offsetTime += SecondsSinceEpoch() - stepStartTime;
                dataRecording = false;
            }

            if (m900 != null)
            {
                m900.SetHeating(0);
                m900.SetSpeed(0);
            }

            btnConnect.IsEnabled = true;
            btnDisconnect.IsEnabled = false;

            // Also zeroes stepStartTime, so the next Record starts a new timer with timeElapsed
            // back at 0.
            ResetButtons();
        }

        /// <summary>
        /// Checks all three setpoint fields, even when only one will be sent, and stops at the
        /// first failure with an alert. The alert is not awaited, so false is returned at once.
        /// </summary>
        private bool VerifyControlPanel()
        {
            double targetRPM = 0;

            if (!Double.TryParse(targetRPMText, out targetRPM))
            {
                DisplayAlert("Error", "RPM invalid input.", "OK");
                return false;
            }
            // Zero passes, so 0 is accepted despite the message.
            if (targetRPM < 0)
            {
                DisplayAlert("Error", "RPM must be positive.", "OK");
                return false;
            }

            double targetTemp = 0;
            if (!Double.TryParse(targetTempText, out targetTemp))
            {
                DisplayAlert("Error", "Temperature invalid input.", "OK");
                return false;
            }
            // The entry is converted to Celsius first, then must lie between -17.8 and 300 °C
            // inclusive.
            if (TemperatureInterface.convertToCelsius(targetTemp) < -17.8 || TemperatureInterface.convertToCelsius(targetTemp) > 300)
            {
                DisplayAlert("Error", "Temperature must be within reasonable bounds.", "OK");
                return false;
            }

            double interval = 0;
            if (!Double.TryParse(captureIntervalText, out interval))
            {
                DisplayAlert("Error", "Capture Interval invalid input.", "OK");
                return false;
            }
            // 0.5 s passes and 0.4 s fails, so the timer never fires faster than every 500 ms.
            if (interval <= 0.499f)
            {
                DisplayAlert("Error", "Capture Interval must be at least 500 ms.", "OK");
                return false;
            }

            return true;
        }

        void RPM_Clicked(object sender, System.EventArgs e)
        {
            if (!VerifyControlPanel())
            {
                return;
            }

            double startSpeed = 0;

            // Validation has already passed, so this parse succeeds; the device is only checked
            // for null, not for a live connection.
            if (Double.TryParse(targetRPMText, out startSpeed))
            {
                if (m900 != null)
                {
                    m900.SetSpeed(startSpeed);                
                }
                else
                {
                    DisplayAlert("Error", "No device connected.", "Close");
                }
            }
        }

        void Temp_Clicked(object sender, System.EventArgs e)
        {
            if (!VerifyControlPanel())
            {
                return;
            }

            double temperature = 0;

            if (Double.TryParse(targetTempText, out temperature))
            {
                if (m900 != null)
                {
                    // The device always receives Celsius, whatever unit the user typed.
                    m900.SetHeating(TemperatureInterface.convertToCelsius(temperature));
                }
                else
                {
                    DisplayAlert("Error", "No device connected.", "Close");
                }
            }
        }

        void Interval_Clicked(object sender, System.EventArgs e)
        {
            if (!VerifyControlPanel())
            {
                return;
            }

            double interval = 0;

            if (Double.TryParse(captureIntervalText, out interval))
            {
                captureInterval = interval;
                if (timer != null)
                {
                    // A running timer takes the new interval without restarting: 2.5 s becomes
                    // 2500 ms.
                    timer.Interval = captureInterval * 1000;
                }
            }
        }

        /// <summary>
        /// Ends the timer and the current step, but keeps offsetTime and the plotted points.
        /// </summary>
        private void ResetButtons()
        {
            if (timer != null)
            {
                timer.Stop();
	            try	// Timer does not dispose in a timely manner, don't crash
	            {
                    timer.Dispose();
                }
	            catch (Exception ex)
	            {
		            Console.WriteLine(ex.Message + "\n" + ex.StackTrace);
	            }
            }
            timer = null;
            stepStartTime = 0;
            lastCaptureTime = 0;
            currentTime = 0;
            dataRecording = false;
            btnRecord.Text = "Record";
        }

        void Reset_Clicked(object sender, System.EventArgs e)
        {
            ResetButtons();
            // Unlike Stop, Reset also discards the accumulated offset and the raw data, and clears
            // the chart and plotData.
            offsetTime = 0;
            stepStartTime = 0;
            currentTime = 0;
            lastCaptureTime = 0;
            if (rawData != null)
            {
                rawData.Clear();
                rawData = null;
            }

            // Clear the graph for inital display
            ResetGraph(true);
        }

        void Record_Clicked(object sender, System.EventArgs e)
        {
            if (!VerifyControlPanel())
            {
                return;
            }

            if(!dataRecording)
            {
                // Only starting needs a connected device; pausing a run in progress is allowed
                // without one.
                if (m900 == null || !m900.IsConnected)
                {
                    DisplayAlert("Error", "No device connected.", "Close");
                    return;
                }
            }
            
            #region ## Data store preparation
            if (!dataRecording)
            {
				rawData = new List<ProcessedData>();

				btnRecord.Text = "Recording...";
                // stepStartTime is 0 only after a stop, reset or page exit, so this branch starts
                // a new run; otherwise Record resumes a paused run on the existing timer.
                if(stepStartTime == 0)
                {
                    // The test record is stamped with the manual rheology name and type and the
                    // start time.
                    testData.DeviceName = deviceModel;
                	testData.TestName = "Manual Rheology";
                    testData.TestType = Constants.ModuleID.ManualRheology;
                    testData.CurrentDate = DateTime.Now;
                    saveDataFlag = true;
                    if (timer != null)
                    {
                        timer.Stop();
                        try	// Timer does not dispose in a timely manner, don't crash
                        {
                            timer.Dispose();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message + "\n" + ex.StackTrace);
                        }
                        timer = null;
                    }
                    timer = new System.Timers.Timer();
                    timer.Interval = captureInterval * 1000;
                    timer.Elapsed += Timer_Elapsed;
                    timer.Start();
                    timeElapsed = 0;
                    // Clearing the cache means no point is plotted until the device sends a fresh
                    // reading.
                    cachedProcessedData = null;
                }
                // Each run, new or resumed, starts its step at the current time.
                stepStartTime = SecondsSinceEpoch();
                lastCaptureTime = stepStartTime - captureInterval;
	            
			}
            else
            {
                // Pausing leaves the timer running; its ticks add nothing while dataRecording is
                // false.
                offsetTime = offsetTime + (SecondsSinceEpoch() - stepStartTime);
                btnRecord.Text = "Record";
            }
            #endregion

            dataRecording = !dataRecording;
        }

        void Set_Clicked(object sender, System.EventArgs e)
        {
            // Validated once here, so an invalid field shows its error once; each of the three
            // calls then re-runs the validation, which passes.
            if (!VerifyControlPanel())
            {
                return;
            }
            RPM_Clicked(sender, e);
            Temp_Clicked(sender, e);
            Interval_Clicked(sender, e);
        }

        /// <summary>
        /// Runs on each timer tick. A point is added only while recording and only after the device
        /// has sent at least one reading. The chart time grows by captureInterval each tick rather
        /// than by wall-clock time, so with a 2 s interval the points land at 0, 2, 4 … regardless
        /// of how late a tick fires. The tick comes on a pool thread, so the point is added on the
        /// main thread, where Clear Graph and leaving the page change the chart and plotData too.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The chart and plotData are changed on the main thread, after the check below, so a
            // tick that fires just before a pause adds nothing.
            Device.BeginInvokeOnMainThread(() =>
            {
            if (dataRecording)
            {
                currentTime = SecondsSinceEpoch();
                // No point is added until the first reading has arrived; after that, each tick
                // repeats the latest reading even if none is new.
                if (cachedProcessedData != null)
                {
                    lastCaptureTime += captureInterval;
                    
	                ctrlSkiaPlot.AddData(timeElapsed, cachedProcessedData.RPM, cachedProcessedData.DR, TemperatureInterface.getTempUnitPreference(cachedProcessedData.SampleTemp));

                    // plotData keeps the temperature as received, and the chart shows it in the
                    // preferred unit, as when a saved plot is reloaded.
                    plotData.Add(new ManualPlot(timeElapsed, cachedProcessedData.RPM, cachedProcessedData.DR, cachedProcessedData.SampleTemp));
                    timeElapsed += captureInterval;
                }
            }
            });
        }
        #region BindingHandlers

        private void M900_OnConnectionFailed(string HostAddress, int PortNumber)
        {
        }

        private void M900_OnDisconnected(string HostAddress, int PortNumber)
        {
            // A dropped connection is handled like Stop: recording pauses and speed and heating
            // are set to zero.
            Button_Clicked_1(new object(), new System.EventArgs());
        }

        private void M900_OnDataUpdated(ProcessedData ProcessedData)
        {
            // Only the latest reading is kept; Timer_Elapsed samples it once per interval, so
            // readings between ticks are not recorded.
            cachedProcessedData = ProcessedData;
            // These writes update the readout labels bound to displayData in
            // BindConnectionDisplay.
            displayData.RPM = ProcessedData.RPM;
            displayData.DR = ProcessedData.DR;
            displayData.DisplayTemp = ProcessedData.DisplayTemp;
        }

        private void M900_OnConnected(string HostAddress, int PortNumber)
        {
        }
        #endregion

        #region testcode
        private async void imgPrevious_Clicked(object sender, EventArgs e)
        {
            if(m900 != null)
            {
                // The device is stopped before leaving, and ContentPage_Disappearing then saves
                // the plot.
                Button_Clicked_1(sender, e);
            }
            await Navigation.PushAsync(new RheologyTest(testType), false);
        }

        private async void imgNext_Clicked(object sender, EventArgs e)
        {
            if (m900 != null)
            {
                Button_Clicked_1(sender, e);
            }
            // The archive page gets the shared list itself, not a copy.
            await Navigation.PushAsync(new ManualArchive(testType, rheologyTestType, plotData), false);
        }

        private void imgHelp_Clicked(object sender, EventArgs e)
        {
            String helpText = HelpFile.GetHelp("MANUALRHEOLOGY");
            // The alert is shown only when help text exists for this module.
            if (!String.IsNullOrEmpty(helpText))
            {
                DisplayAlert("About", helpText, "Close");
            }
        }
        private async void imgLogo_Clicked(object sender, EventArgs e)
        {
            if (m900 != null)
            {
                Button_Clicked_1(sender, e);
            }
            await Navigation.PushAsync(new HomePage(), false);
        }
        #endregion

        private void isLogX_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        private void isLogY_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        private void graph_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
        List<string> graphOptions = null;

        private void ResetGraph(bool clearData = true)
        {
            // Axes return to their defaults: time 0 to 10 s, ranges 0 to 300 and 0 to 600, and a
            // temperature range of 20 to 25 °C or 65 to 75 °F.
            ctrlSkiaPlot.ClearPlot();
            ctrlSkiaPlot.SetTitles("Time (s)", "Temp " + (OptionsInterface.tempUnit.Equals("Celsius") ? "(°C)" : "(°F)"), "Dial Reading", "RPM");
            ctrlSkiaPlot.TimeBasedPlot = true;
            ctrlSkiaPlot.SharedPlot = true;
            ctrlSkiaPlot.SetXAxisScale(0, 10, 100);
            ctrlSkiaPlot.SetY1AxisScale(0, 300, 10);
            ctrlSkiaPlot.SetY2AxisScale(0, 600, 10);
            ctrlSkiaPlot.SetY3AxisScale(OptionsInterface.tempUnit.Equals("Celsius") ? 20 : 65, OptionsInterface.tempUnit.Equals("Celsius") ? 25 : 75, 10);
            // False keeps the points; ContentPage_Appearing uses that to redraw a saved or
            // existing plot.
            if (plotData != null & clearData)
            {
                plotData.Clear();
            }
        }
    }
}
