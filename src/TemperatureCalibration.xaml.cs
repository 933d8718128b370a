/*
 * Runs a two-point temperature calibration page: the user takes a sensor reading against a known
 * calibration temperature for each of two rows, and the slope and offset of the line through those
 * points are stored and sent to the instrument. Pressing a row's refresh button subscribes to the
 * Wi-Fi instrument's data events and starts a half-second timer. For up to ten seconds, incoming
 * samples are collected into measData. StopTest then averages them into that row and detaches
 * everything. Calculate fits the line from rows 0 and 1, and saveCurrentCalibration persists the
 * result before passing it to setCalibration.
 */
using System;
using Phoneword.Data;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Phoneword.Models;
using System.Timers;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Diagnostics;

namespace Phoneword {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TemperatureCalibration : ContentPage {
        /// <summary>
        /// Index of the row being sampled; -1 means no row is selected, and it is shared by the
        /// data handler, the timer and StopTest.
        /// </summary>
        int rowIndex = -1;
        /// <summary>
        /// The stored calibration loaded on appearing, used whenever slope or offset has not been
        /// set on this page.
        /// </summary>
        double oldSlope;
        double oldOffset;
        /// <summary>
        /// Null until Calculate succeeds or a reset assigns them.
        /// </summary>
        double? slope;
        double? offset;
        ObservableCollection<TemperatureCalibrationData> listTempData;
        Interface900 m900;
        string deviceModel;
        Timer timer;
        List<double> measData;
        /// <summary>
        /// Times from DateTime.ToOADate, measured in days rather than seconds.
        /// </summary>
        double startTime, currentTime;

        public TemperatureCalibration() {
            InitializeComponent();
        }

        void ContentPage_Appearing(object sender, EventArgs e) {
            loadCurrentCalibration();

            deviceModel = ReadProperty.ReadString(ReadProperty.GetProperty("DefaultDevice", ""));

            listTempData = new ObservableCollection<TemperatureCalibrationData>();
            // Two rows are created up front because Calculate needs at least two and reads only
            // rows 0 and 1.
            listTempData.Add(new TemperatureCalibrationData { InitialImage = "refresh.png", ButtonState = 0 });
            listTempData.Add(new TemperatureCalibrationData { InitialImage = "refresh.png", ButtonState = 0 });
            listData.ItemsSource = listTempData;

            lblMeasured.Text = OptionsInterface.tempUnit.Equals("Celsius") ? "Calibration Temp (°C)" : "Calibration Temp (°F)";
            lblRaw.Text = OptionsInterface.tempUnit.Equals("Celsius") ? "Sensor Reading (°C)" : "Sensor Reading (°F)";
        }

        /// <summary>
        /// Stops the timer and lets go of the instrument's handlers, so neither changes rows after
        /// the page is left.
        /// </summary>
        void ContentPage_Disappearing(object sender, EventArgs e) {
            if (timer != null) {
                timer.Stop();
                try {
                    timer.Dispose();
                } catch (Exception ex) {
                    Console.WriteLine(ex.Message + "\n" + ex.StackTrace);
                }
            }
            timer = null;
            if (m900 != null) {
                m900.OnConnected -= M900_OnConnected;
                m900.OnDataUpdated -= M900_OnDataUpdated;
                m900.OnDisconnected -= M900_OnDisconnected;
            }
        }
        async void imgPrevious_Clicked(object sender, EventArgs e) {
            await Navigation.PushAsync(new Calibration(), false);
        }

        void imgHelp_Clicked(object sender, EventArgs e) {
            string message = HelpFile.GetHelp("TEMPERATURECALIBRATION");
            if (!string.IsNullOrEmpty(message)) {
                DisplayAlert("About", message, "Close");
            }
        }

        async void imgLogo_Clicked(object sender, EventArgs e) {
            if (timer != null) {
                timer.Stop();
                try {
                    timer.Dispose();
                } catch (Exception ex) {
                    Console.WriteLine(ex.Message + "\n" + ex.StackTrace);
                }
            }
            timer = null;

            await Navigation.PushAsync(new HomePage(), false);
        }

        /// <summary>
        /// A missing or unparseable stored value falls back to the identity calibration, slope 1
        /// and offset 0.
        /// </summary>
        void loadCurrentCalibration() {
            if (ReadProperty.PropertyExist("TemperatureCalibrationSlope")) {
                double storedSlope;
                if (double.TryParse(ReadProperty.ReadString(ReadProperty.GetProperty("TemperatureCalibrationSlope", "")), out storedSlope)) {
                    oldSlope = storedSlope;
                } else {
                    oldSlope = 1;
                }
            } else {
                oldSlope = 1;
            }
            if (ReadProperty.PropertyExist("TemperatureCalibrationOffset")) {
                double storedOffset;
                if (double.TryParse(ReadProperty.ReadString(ReadProperty.GetProperty("TemperatureCalibrationOffset", "")), out storedOffset)) {
                    oldOffset = storedOffset;
                } else {
                    oldOffset = 0;
                }
            } else {
                oldOffset = 0;
            }

        }

        /// <summary>
        /// Each of slope and offset is checked on its own for null before it is persisted. The
        /// instrument, however, receives the new pair only when both are set, and otherwise gets
        /// the old pair.
        /// </summary>
        void saveCurrentCalibration() {
            ReadProperty.SetProperty("TemperatureCalibrationSlope", slope == null ? oldSlope : slope);
            ReadProperty.SetProperty("TemperatureCalibrationOffset", offset == null ? oldOffset : offset);
            Application.Current.SavePropertiesAsync();
            if (slope != null && offset != null) {
                setCalibration((double)slope, (double)offset);
            } else {
                setCalibration(oldSlope, oldOffset);
            }
        }

        /// <summary>
        /// Before the calibration is sent, speed and heating are set to 0. If there is no
        /// connection, an alert is shown, m900 is cleared and nothing is sent.
        /// </summary>
        void setCalibration(double Slope, double Offset) {
            m900 = OptionsInterface.GetWifiInterface();
            if (!m900.IsConnected) {
                DisplayAlert("Connection Error", "WiFi Connection to " + deviceModel + " could not be established. Please check your WiFi connection.", "OK");
                m900 = null;
                return;
            }

            m900.SetSpeed(0);
            m900.SetHeating(0);
            m900.Set800ETemperatureCalibration(Slope, Offset);

            // Detaching here means a save does not leave this page subscribed to the interface it
            // just used.
            if (m900 != null) {
                m900.OnConnected -= M900_OnConnected;
                m900.OnDataUpdated -= M900_OnDataUpdated;
                m900.OnDisconnected -= M900_OnDisconnected;
            }
        }

        void btnAdd_Clicked(object sender, EventArgs e) {
            // Rows added here are shown and can be sampled, but Calculate ignores any row after
            // the second.
            listTempData.Add(new TemperatureCalibrationData());
        }

        void btnCalculate_Clicked(object sender, EventArgs e) {
            if (Calculate()) {
                saveCurrentCalibration();
                DisplayAlert("Temperature Calibration", "Calibration sucessful.\n\nSlope = " + slope.ToString() + "\nOffset = " + offset.ToString(), "OK");
            }
        }

        async void btnReset_Clicked(object sender, EventArgs e) {
            bool confirmed = await DisplayAlert("Reset Calibration", "Are you sure you want to reset calibrations?", "Yes", "No");
            if (confirmed) {
                // Setting both values lets saveCurrentCalibration store and send the identity
                // calibration.
                slope = 1;
                offset = 0;
                saveCurrentCalibration();
                DisplayAlert("Reset Calibration", "Calibration has been reset.\n\nSlope = 1\nOffset = 0", "OK");
            }
        }

        void btnRefresh_Clicked(object sender, EventArgs e) {
            // A running timer means a row is already sampling, so a second press is ignored until
            // StopTest clears the timer.
            if (timer != null)
                return;
            m900 = OptionsInterface.GetWifiInterface();

            // Removing each handler before adding it keeps exactly one subscription even after
            // repeated presses.
            m900.OnConnected -= M900_OnConnected;
            m900.OnConnected += M900_OnConnected;
            m900.OnDisconnected -= M900_OnDisconnected;
            m900.OnDisconnected += M900_OnDisconnected;

            if (!m900.IsConnected) {
                DisplayAlert("Connection Error", "WiFi Connection to " + deviceModel + " could not be established. Please check your WiFi connection.", "OK");
                // The handlers just attached are let go with the interface.
                m900.OnConnected -= M900_OnConnected;
                m900.OnDisconnected -= M900_OnDisconnected;
                m900 = null;
                return;
            }

            Button b = sender as Button;
            if (b == null)
                return;
            // The button's CommandParameter carries the row it belongs to, so its index identifies
            // which row receives the samples.
            TemperatureCalibrationData row = (TemperatureCalibrationData)b.CommandParameter;
            if (row == null)
                return;
            rowIndex = listTempData.IndexOf(row);
            if (rowIndex == -1)
                return;

            listTempData[rowIndex].EnabledImage = "connect0.png";
            listTempData[rowIndex].DisabledImage = "connect1.png";
            // State 1 marks the row as sampling; Timer_Elapsed then alternates it between 1 and 2,
            // and StopTest returns it to 0.
            listTempData[rowIndex].ButtonState = 1;

            measData = new List<double>();
            // The samples are taken only once the row and the list are set, so an update during
            // the press cannot write the previous row.
            m900.OnDataUpdated -= M900_OnDataUpdated;
            m900.OnDataUpdated += M900_OnDataUpdated;

            startTime = DateTime.Now.ToOADate();
            timer = new Timer() {
                Interval = 500,
            };
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }

        /// <summary>
        /// The two points are compared in their displayed values for the zero-denominator check and
        /// then passed through TemperatureInterface.convertToCelsius before fitting. For example,
        /// converted references 100 and 0 with readings 98 and 2 give a slope of 100/96 ≈ 1.0417.
        /// Both midpoints are 50, so the offset is 50 − 1.0417·50 ≈ −2.083, and 98 maps back to
        /// 100.
        /// </summary>
        bool Calculate() {
            if (listTempData.Count < 2)
                return false;

            if (listTempData[0].RawReading - listTempData[1].RawReading == 0) {
                DisplayAlert("Error", "Temperature slope calculated to be infinite. Calculation rejected.", "OK");
                return false;
            }

            double firstReference = TemperatureInterface.convertToCelsius(listTempData[0].MeasuredTemperature);
            double secondReference = TemperatureInterface.convertToCelsius(listTempData[1].MeasuredTemperature);
            double firstReading = TemperatureInterface.convertToCelsius(listTempData[0].RawReading);
            double secondReading = TemperatureInterface.convertToCelsius(listTempData[1].RawReading);

            slope = (firstReference - secondReference) / (firstReading - secondReading);
            // The line is anchored at the midpoint of both points, which places it exactly through
            // each of them.
            double readingMidpoint = 0.5 * (firstReading + secondReading);
            double referenceMidpoint = 0.5 * (firstReference + secondReference);
            offset = referenceMidpoint - slope * readingMidpoint;
            return true;
        }

        /// <summary>
        /// Reached either from the ten-second limit in Timer_Elapsed or from a disconnect. It also
        /// sets speed and heating to 0 on the instrument.
        /// </summary>
        void StopTest() {
            if (timer != null) {
                timer.Stop();
                try {
                    timer.Dispose();
                } catch (Exception ex) {
                    Console.WriteLine(ex.Message + "\n" + ex.StackTrace);
                }
            }
            timer = null;
            if (m900 != null) {
                m900.SetSpeed(0);
                m900.SetHeating(0);
                m900.OnConnected -= M900_OnConnected;
                m900.OnDataUpdated -= M900_OnDataUpdated;
                m900.OnDisconnected -= M900_OnDisconnected;
            }
            // The average replaces the last live value written by M900_OnDataUpdated, rounded to
            // two places in the preferred unit. With no samples, the last shown reading is kept.
            if (measData.Count > 0 && rowIndex > -1) {
                double avg = measData.Average();
                listTempData[rowIndex].RawReading = Math.Round(TemperatureInterface.getTempUnitPreference(avg), 2);
            }

            listTempData[rowIndex].ButtonState = 0;
        }

        /// <summary>
        /// Subscribed so that the handler can be detached symmetrically; it takes no action.
        /// </summary>
        void M900_OnConnected(string HostAddress, int PortNumber) {
        }

        void M900_OnDisconnected(string HostAddress, int PortNumber) {
            StopTest();
        }

        /// <summary>
        /// The raw SampleTemp is stored for averaging. Only the displayed value is converted to the
        /// preferred unit and rounded.
        /// </summary>
        void M900_OnDataUpdated(ProcessedData ProcessedData) {
            measData.Add(ProcessedData.SampleTemp);
            listTempData[rowIndex].RawReading = Math.Round(TemperatureInterface.getTempUnitPreference(ProcessedData.SampleTemp), 2);
        }

        void Timer_Elapsed(object sender, ElapsedEventArgs e) {
            currentTime = DateTime.Now.ToOADate();

            if (listTempData[rowIndex].ButtonState == 1) {
                listTempData[rowIndex].ButtonState = 2;
            } else if (listTempData[rowIndex].ButtonState == 2) {
                listTempData[rowIndex].ButtonState = 1;
            }

            // Days are converted to seconds by 24·60·60 = 86400. A difference of about 0.0001157
            // days is 10 seconds, which at the 500 ms interval is roughly 20 ticks.
            double elapsedSeconds = (currentTime - startTime) * 24 * 60 * 60;
            if (elapsedSeconds >= 10) {
                StopTest();
                return;
            }
        }
    }
}
