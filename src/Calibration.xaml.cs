/*
 * Runs a calibration against a device reached over WiFi. On appearing, the page loads the current
 * test record and copies its calibration fields into a bound CalibrationData. It then draws
 * reference dial readings derived from the reference viscosity, along with any stored measured
 * readings. Pressing play checks the inputs, connects through the shared interface and lets
 * M900_OnDataUpdated walk the scheduled steps, averaging the dial reading at the end of each
 * rotate step run at 600, 300, 200 or 100 RPM. After the last step the device is stopped, the
 * final plot drawn and the record archived and saved as current. A separate button reads sample
 * temperature for five seconds at 300 RPM, and StopTest halts the device, its timer and its
 * handlers after any start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Phoneword.Data;
using Phoneword.Models;
using Newtonsoft.Json;

namespace Phoneword
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Calibration : ContentPage
    {
        /// <summary>
        /// Bound states of the play, stop and connect icons; StartTest and StopTest set play and
        /// stop opposite each other, and the connect icon is shown only while a run is active.
        /// </summary>
        private PlayButtonImage playImage;
        private PlayButtonImage stopImage;
        private PlayButtonImage connectImage;
        /// <summary>
        /// One instance, created in setBindings and bound to the entry fields;
        /// ContentPage_Appearing fills it in place, because replacing it would leave the entries
        /// bound to the old object.
        /// </summary>
        private CalibrationData calibrationData;
        private ProcessedData currentProcessedData;
        /// <summary>
        /// Backing field of FitCoefficient; writing it directly skips the rounding and raises no
        /// change, so callers raise OnPropertyChanged themselves.
        /// </summary>
        private double fitRSquared;
        private TestSchedule testSchedule;
        private List<TestStep> testSteps;
        private TestData testData;
        private Interface900 m900;
        /// <summary>
        /// Index into testSteps; it equals testSteps.Count once the last step has finished, which
        /// is the end signal checked on the next update.
        /// </summary>
        private int currentStep;
        private System.Timers.Timer timer;
        /// <summary>
        /// currentTime and stepStartTime are OLE Automation dates in days, while averageBufferTime
        /// is compared as seconds after conversion.
        /// </summary>
        private double currentTime;
        private double stepStartTime;
        private double averageBufferTime;
        private double conditioningTime;
        /// <summary>
        /// Dial readings gathered during the closing averaging window of the current step; replaced
        /// with a new list at each step change.
        /// </summary>
        private List<double> averageBuffer;
        /// <summary>
        /// Either empty or exactly four points in the order 600, 300, 200, 100, since
        /// updateReferenceDataPlot clears it only just before adding all four; updatePlot indexes
        /// those four directly.
        /// </summary>
        private List<KeyValuePair<double, double>> listStandard;
        /// <summary>
        /// Measured points as (RPM, dial reading); one speed can appear more than once if the
        /// schedule visits it twice.
        /// </summary>
        private List<KeyValuePair<double, double>> listMeasured;
        private string deviceModel = "Model M900";

        public PlayButtonImage PlayImage { get => playImage; set => playImage = value; }
        public PlayButtonImage StopImage { get => stopImage; set => stopImage = value; }
        public ProcessedData CurrentProcessedData { get => currentProcessedData; set => currentProcessedData = value; }
        /// <summary>
        /// Rounds to six decimals on write; the label bound to this property updates only when
        /// OnPropertyChanged("FitCoefficient") is raised.
        /// </summary>
        public double FitCoefficient { get => fitRSquared; set => fitRSquared = Math.Round(value, 6); }

        /// <summary>
        /// setBindings must run before ContentPage_Appearing, which writes into the CalibrationData
        /// it creates; setDisplay creates the two point lists that Appearing uses.
        /// </summary>
        public Calibration()
        {
            InitializeComponent();
            setBindings();
            setDisplay();            
            // Replaces the field's default name; an unset property yields whatever ReadString
            // returns for the default "".
            deviceModel = ReadProperty.ReadString(ReadProperty.GetProperty("DefaultDevice",""));
        }

        /// <summary>
        /// Runs each time the page shows, including on return from a page pushed over it, so all
        /// displayed state is reloaded from the stored current record.
        /// </summary>
        private void ContentPage_Appearing(object sender, EventArgs e)
        {
            averageBufferTime = OptionsInterface.getAveragingTime();
            conditioningTime = OptionsInterface.getConditioningTime();
            currentProcessedData = new ProcessedData();
            DBInterface dbInterface = new DBInterface();
            testData = dbInterface.GetCurrentData();
            // The loaded record is marked as a calibration for the configured device before any
            // later save or archive.
            testData.TestType = (int)TestData.TestTypes.calibration;
            testData.DeviceName = deviceModel;
            // Values are copied field by field into the existing bound instance rather than
            // assigning testData.CalibrationData, which keeps the entry bindings intact.
            calibrationData.MeasuredR100 = testData.CalibrationData.MeasuredR100;
            calibrationData.MeasuredR200 = testData.CalibrationData.MeasuredR200;
            calibrationData.MeasuredR300 = testData.CalibrationData.MeasuredR300;
            calibrationData.MeasuredR600 = testData.CalibrationData.MeasuredR600;
            calibrationData.CalibrationViscosity = testData.CalibrationData.CalibrationViscosity;

            // A missing or negative viscosity falls back to 100, so updateReferenceDataPlot below
            // always fills the four reference points that updatePlot indexes.
            if (calibrationData.CalibrationViscosity <= 0)
                calibrationData.CalibrationViscosity = 100;

            calibrationData.CalibrationComments = testData.CalibrationData.CalibrationComments;
            calibrationData.CalibrationTemperature = testData.CalibrationData.CalibrationTemperature;

            calibrationData.CalibrationBob = testData.CalibrationData.CalibrationBob;
            calibrationData.CalibrationSpring = testData.CalibrationData.CalibrationSpring;
            calibrationData.CalibrationModel = testData.CalibrationData.CalibrationModel;
            calibrationData.CalibrationModelSerialNumber = testData.CalibrationData.CalibrationModelSerialNumber;

            // Clears the plot and draws the reference curve before the measured points are added
            // on top.
            updateReferenceDataPlot();

            // Only stored readings that are present and positive are plotted. They are added in
            // the order 600, 300, 200, 100, matching the order updatePlot pairs them with. The list
            // is emptied first, as the page appears again when a page above it is closed.
            listMeasured.Clear();
            if (calibrationData.MeasuredR600 != null)
            {
                if (calibrationData.MeasuredR600 > 0)
                    listMeasured.Add(new KeyValuePair<double, double>(600, (double)calibrationData.MeasuredR600));
            }
            if (calibrationData.MeasuredR300 != null)
            {
                if (calibrationData.MeasuredR300 > 0)
                    listMeasured.Add(new KeyValuePair<double, double>(300, (double)calibrationData.MeasuredR300));
            }
            if (calibrationData.MeasuredR200 != null)
            {
                if (calibrationData.MeasuredR200 > 0)
                    listMeasured.Add(new KeyValuePair<double, double>(200, (double)calibrationData.MeasuredR200));
            }
            if (calibrationData.MeasuredR100 != null)
            {
                if (calibrationData.MeasuredR100 > 0)
                    listMeasured.Add(new KeyValuePair<double, double>(100, (double)calibrationData.MeasuredR100));
            }

            // Draws the stored points without the final axis scaling or any save.
            updatePlot();
            // Goes through the property so the stored value is rounded, then notifies the label.
            FitCoefficient = testData.CalibrationData.FitCoefficient;
            OnPropertyChanged("FitCoefficient");
            txtSampleTemp.Text = string.Format("{0:F2}", TemperatureInterface.getTempUnitPreference(calibrationData.CalibrationTemperature));
            // Holding the interface here makes the navigation handlers call StopTest, which sends
            // speed and heating zero, even if no run was started.
            m900 = OptionsInterface.GetWifiInterface();
        }

        /// <summary>
        /// Exports the calibration plot as a PDF whenever the page leaves view, including when a
        /// run is still going.
        /// </summary>
        private void ContentPage_Disappearing(object sender, EventArgs e)
        {
            ctrlSkiaPlot.ExportPDFCalibration();
        }

        /// <summary>
        /// Builds the icon state objects and the calibration data object and binds the page
        /// controls to them; runs once from the constructor.
        /// </summary>
        private void setBindings()
        {
            playImage = new PlayButtonImage();
            playImage.EnabledImage = "play.png";
            playImage.DisabledImage = "playDisabled.png";
            playImage.ButtonEnabled = true;
            imgPlay.BindingContext = playImage;

            stopImage = new PlayButtonImage
            {
                EnabledImage = "stop.png",
                DisabledImage = "stopDisabled.png",
                ButtonEnabled = false
            };
            imgStop.BindingContext = stopImage;

            connectImage = new PlayButtonImage
            {
                EnabledImage = "connect0.png",
                DisabledImage = "connect1.png",
                ButtonEnabled = true,
                ButtonVisible = false
            };
            imgConnect.BindingContext = connectImage;

            calibrationData = new CalibrationData();
            txtComments.BindingContext = calibrationData;
            txtReferenceVisc.BindingContext = calibrationData;
            txtR600.BindingContext = calibrationData;
            txtR300.BindingContext = calibrationData;
            txtR200.BindingContext = calibrationData;
            txtR100.BindingContext = calibrationData;
            txtBob.BindingContext = calibrationData;
            txtSpring.BindingContext = calibrationData;
            // The fit label binds to the page itself, reading the FitCoefficient property.
            lblFitCoefficient.BindingContext = this;

            txtSampleTemp.Text = string.Format("{0:F2}", TemperatureInterface.getTempUnitPreference(calibrationData.CalibrationTemperature));
            // Any unit setting other than "Celsius" is labelled as Fahrenheit.
            lblTempText.Text = OptionsInterface.tempUnit.Equals("Celsius") ? "Sample Temp (°C)" : "Sample Temp (°F)";
        }

        /// <summary>
        /// Stops any held device before leaving, so the device is not left rotating or heating.
        /// </summary>
        private async void imgLogo_Clicked(object sender, EventArgs e)
        {
            if (m900 != null)
                imgStop_Clicked(sender, e);
            await Navigation.PushAsync(new HomePage(), false);
        }

        /// <summary>
        /// Behaves exactly like the logo button: stop the device if held, then push the home page.
        /// </summary>
        private async void imgPrevious_Clicked(object sender, EventArgs e)
        {
            if (m900 != null)
                imgStop_Clicked(sender, e);
            await Navigation.PushAsync(new HomePage(), false);
        }

        /// <summary>
        /// Stops the device if held, then opens the archive page.
        /// </summary>
        private async void imgNext_Clicked(object sender, EventArgs e)
        {
            if (m900 != null)
                imgStop_Clicked(sender, e);
            await Navigation.PushAsync(new ArchivePage(false), false);
        }

        /// <summary>
        /// Shows the help text for the calibration page only when some is found.
        /// </summary>
        private void imgHelp_Clicked(object sender, EventArgs e)
        {
            string message = HelpFile.GetHelp("CALIBRATION");
            if (!string.IsNullOrEmpty(message))
                DisplayAlert("About", message, "Close");
        }

        /// <summary>
        /// Validates inputs, connects, builds the step list and starts the run; each early return
        /// re-enables the play button it disabled first.
        /// </summary>
        private void imgPlay_Clicked(object sender, EventArgs e)
        {
            PlayImage.ButtonEnabled = false;

            // Only a viscosity of exactly zero stops the run here.
            if (calibrationData.CalibrationViscosity == 0)
            {
                DisplayAlert("Error", "Please input \"Reference Visc\"", "OK");
                Vibration.Vibrate(TimeSpan.FromSeconds(1));
                PlayImage.ButtonEnabled = true;
                return;
            }

            // A temperature of zero or below means no sample reading yet; the sample temperature
            // button supplies one.
            if (calibrationData.CalibrationTemperature <= 0)
            {
                DisplayAlert("Error", "Please update \"Sample Temp\"", "OK");
                Vibration.Vibrate(TimeSpan.FromSeconds(1));
                PlayImage.ButtonEnabled = true;
                return;
            }

            // The shared interface is taken again, so a press after a failed one checks the link
            // anew. Each handler is removed before it is added, so repeated presses never attach
            // it twice and fire it twice per update.
            m900 = OptionsInterface.GetWifiInterface();
            m900.OnConnected -= M900_OnConnected;
            m900.OnConnected += M900_OnConnected;
            m900.OnDisconnected -= M900_OnDisconnected;
            m900.OnDisconnected += M900_OnDisconnected;
            if (!m900.IsConnected)
            {
                DisplayAlert("Connection Error", "WiFi Connection to " + deviceModel + " could not be established. Please check your WiFi connection.", "OK");
                // After a failed connection the handlers just attached are let go and the
                // interface is dropped, so the navigation handlers skip stopping it.
                StopTest();
                m900 = null;
                PlayImage.ButtonEnabled = true;
                return;
            }

            // The schedule gives the ordered steps whose speeds and durations M900_OnDataUpdated
            // follows.
            testSchedule = new TestSchedule();
            testSteps = testSchedule.CalibrationSteps(0);
            StartTest();
            // The run's handler is attached once its step and clock are reset, so an update
            // arriving during the press cannot end or save the previous run.
            m900.OnDataUpdated -= M900_OnDataUpdated;
            m900.OnDataUpdated += M900_OnDataUpdated;
        }

        /// <summary>
        /// Reads sample temperature: spins the device at 300 RPM, and M900_OnSampleTempUpdated
        /// records each update until five seconds have passed.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            playImage.ButtonEnabled = false;
            imgSampleTemp.IsEnabled = false;
            m900 = OptionsInterface.GetWifiInterface();
            m900.OnConnected -= M900_OnConnected;
            m900.OnConnected += M900_OnConnected;
            m900.OnDisconnected -= M900_OnDisconnected;
            m900.OnDisconnected += M900_OnDisconnected;
            if (!m900.IsConnected)
            {
                DisplayAlert("Connection Error", "WiFi Connection to " + deviceModel + " could not be established. Please check your WiFi connection.", "OK");
                StopTest();
                m900 = null;
                imgSampleTemp.IsEnabled = true;
                playImage.ButtonEnabled = true;
                return;
            }

            // The device is spun during the temperature reading.
            m900.SetSpeed(300);
            stepStartTime = DateTime.Now.ToOADate();
            // Attached only now: with an older start time the first update would end the reading
            // at once.
            m900.OnDataUpdated -= M900_OnSampleTempUpdated;
            m900.OnDataUpdated += M900_OnSampleTempUpdated;
            // Blinks the connect icon every 500 ms during the reading, as in StartTest.
            timer = new System.Timers.Timer();
            timer.Interval = 500;
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }

        private void imgStop_Clicked(object sender, EventArgs e)
        {
            StopTest();
        }

        /// <summary>
        /// A dropped link ends the run or reading and detaches all handlers.
        /// </summary>
        private void M900_OnDisconnected(string HostAddress, int PortNumber)
        {
            StopTest();
        }

        /// <summary>
        /// Drives the calibration run: each update either ends the run, closes the current step or
        /// adds to the averaging buffer.
        /// </summary>
        private void M900_OnDataUpdated(ProcessedData ProcessedData)
        {
            // A rounded copy of the latest update is kept on the page's CurrentProcessedData
            // property.
            currentProcessedData.RPM = Math.Round(ProcessedData.RPM, 0);
            currentProcessedData.DR = Math.Round(ProcessedData.DR, 1);
            currentProcessedData.SampleTemp = Math.Round(ProcessedData.SampleTemp, 1);

            // Checked before the connection, on the update after the last step closed: stops the
            // device, shows the fit, draws the final plot (which archives) and then saves the
            // record as current.
            if (currentStep > testSteps.Count - 1)
            {
                StopTest();
                fitRSquared = Math.Round(calibrationData.FitCoefficient, 6);
                OnPropertyChanged("FitCoefficient");
                updatePlot(true);
                saveData();
                return;
            }

            // Updates after disconnecting or after the interface is dropped are ignored.
            if (m900 == null || !m900.IsConnected)
                return;

            TestStep testStep = testSteps[currentStep];
            currentTime = DateTime.Now.ToOADate();
            // Converts the day difference to seconds; for example a difference of 0.00011574 days
            // gives about 10 s.
            var testStepDuration = 24 * 60 * 60 * (currentTime - stepStartTime);

            // The step closes on the first update at or after its duration, so a step runs at
            // least as long as its Duration.
            if (testStepDuration >= Convert.ToDouble(testStep.Duration))
            {
                // Only rotate steps without a GelStep record a reading; other steps just advance.
                if (testStep.GelStep == string.Empty && testStep.State == "Rotate")
                {
                    // The buffer holds only the samples from the last averaging window of this
                    // step. A window that got no samples (averaging time 0) takes this reading.
                    double dialAverage = averageBuffer.Count > 0 ? averageBuffer.Average() : ProcessedData.DR;
                    // The speed is taken from the device's reported RPM, not the step, and must be
                    // within 0.5 of 600, 300, 200 or 100; any other speed records nothing.
                    if (Math.Abs(ProcessedData.RPM - 600) < .5)
                    {
                        calibrationData.MeasuredR600 = dialAverage;
                        listMeasured.Add(new KeyValuePair<double, double>(600, dialAverage));
                        {
                            updatePlot();
                        }
                    }
                    else if (Math.Abs(ProcessedData.RPM - 300) < .5)
                    {
                        calibrationData.MeasuredR300 = dialAverage;
                        listMeasured.Add(new KeyValuePair<double, double>(300, dialAverage));
                        {
                            updatePlot();
                        }
                    }
                    else if (Math.Abs(ProcessedData.RPM - 200) < .5)
                    {
                        calibrationData.MeasuredR200 = dialAverage;
                        listMeasured.Add(new KeyValuePair<double, double>(200, dialAverage));
                        {
                            updatePlot();
                        }
                    }
                    else if (Math.Abs(ProcessedData.RPM - 100) < .5)
                    {
                        calibrationData.MeasuredR100 = dialAverage;
                        listMeasured.Add(new KeyValuePair<double, double>(100, dialAverage));
                        {
                            updatePlot();
                        }
                    }
                }
                // Advancing also restarts the step clock; past the last step no speed is sent, and
                // the next update ends the run.
                currentStep++;
                stepStartTime = currentTime;
                if (currentStep <= testSteps.Count - 1)
                {
                    m900.SetSpeed(testSteps[currentStep].RPM);
                }
                // The new step starts with an empty buffer, so readings never mix across steps.
                averageBuffer = new List<double>();
                return;
            }
            // Collects readings in the last averageBufferTime seconds; with a 30 s step and 10 s
            // averaging, updates from 20 s up to but not including 30 s are buffered, since the
            // closing update is handled above.
            if (testStepDuration >= (Convert.ToDouble(testStep.Duration) - averageBufferTime))
            {
                averageBuffer.Add(ProcessedData.DR);
            }
        }

        private void M900_OnConnected(string HostAddress, int PortNumber)
        {
            
        }

        /// <summary>
        /// Each edit redraws the reference curve; a value of zero or less leaves the previous curve
        /// and points in place.
        /// </summary>
        private void txtReferenceVisc_TextChanged(object sender, TextChangedEventArgs e)
        {
            updateReferenceDataPlot();
        }

        /// <summary>
        /// Resets the step index, buffer, measured points and readings before the first speed
        /// command. The timer only blinks the connection icon.
        /// </summary>
        private void StartTest()
        {
            playImage.ButtonEnabled = false;
            imgSampleTemp.IsEnabled = false;
            stopImage.ButtonEnabled = true;
            connectImage.ButtonVisible = true;
            // The first step is timed from here, and its speed is sent at once.
            stepStartTime = DateTime.Now.ToOADate();
            currentStep = 0;
            averageBuffer = new List<double>();
            m900.SetSpeed(testSteps[currentStep].RPM);
            listMeasured.Clear();
            // Readings from an earlier run are cleared so that only this run's values are saved.
            calibrationData.MeasuredR600 = calibrationData.MeasuredR300 = calibrationData.MeasuredR200 = calibrationData.MeasuredR100 = null;
            // Redraws the plot with just the reference curve, removing earlier measured points.
            updateReferenceDataPlot();
            timer = new System.Timers.Timer();
            timer.Interval = 500;
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }        

        private void Label_Focused(object sender, FocusEventArgs e)
        {
        }

        /// <summary>
        /// Records sample temperature from each update and stops the device once five seconds have
        /// passed since the button press.
        /// </summary>
        private void M900_OnSampleTempUpdated(ProcessedData ProcessedData)
        {
            currentTime = DateTime.Now.ToOADate();
            var testStepDuration = 24 * 60 * 60 * (currentTime - stepStartTime);
            // The update that crosses five seconds still stores its temperature below.
            if (testStepDuration >= 5) 
            {
                StopTest();
            }
            // This value is what imgPlay_Clicked checks before allowing a run.
            calibrationData.CalibrationTemperature = ProcessedData.SampleTemp;
            // The displayed text is set through the main thread dispatcher, converted to the
            // preferred unit.
            Device.BeginInvokeOnMainThread(() =>
            {
                txtSampleTemp.Text = string.Format("{0:F2}", TemperatureInterface.getTempUnitPreference(calibrationData.CalibrationTemperature));
            });
        }

        /// <summary>
        /// Stops the device if held, then opens temperature calibration.
        /// </summary>
        private async void btnCalibrateTemperature_Clicked(object sender, EventArgs e)
        {
            if (m900 != null)
                imgStop_Clicked(sender, e);
            await Navigation.PushAsync(new TemperatureCalibration(), false);
        }

        /// <summary>
        /// Ends any run or temperature reading: hides the connect icon, disposes the timer, sets
        /// speed and heating to zero and detaches every handler the page attaches.
        /// </summary>
        private void StopTest()
        {
            stopImage.ButtonEnabled = false;
            connectImage.ButtonVisible = false;
            // A disposal failure is only logged, so the device is still stopped below.
            if (timer != null)
            {
                timer.Stop();
                try
                {
                    timer.Dispose();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message + "\n" + ex.StackTrace);
                }
            }
            timer = null;
            // Skipped when the interface was never taken or was dropped after a failed connection.
            if (m900 != null)
            {
                m900.SetSpeed(0);
                m900.SetHeating(0);
                m900.OnConnected -= M900_OnConnected;
                m900.OnDataUpdated -= M900_OnDataUpdated;
                m900.OnDisconnected -= M900_OnDisconnected;
                m900.OnDataUpdated -= M900_OnSampleTempUpdated;
            }
            // The play and temperature buttons become usable again after any stop.
            playImage.ButtonEnabled = true;
            imgSampleTemp.IsEnabled = true;
        }

        /// <summary>
        /// Alternates the connect icon between its two images every 500 ms.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            connectImage.ButtonEnabled = !connectImage.ButtonEnabled;
        }

        /// <summary>
        /// Creates the empty point lists and sets up a plot of dial reading against RPM; the log
        /// axis flags are not read.
        /// </summary>
        private void setDisplay(bool LogXAxis = false, bool LogYAxis = false)
        {
            listMeasured = new List<KeyValuePair<double, double>>();
            listStandard = new List<KeyValuePair<double, double>>();
            ctrlSkiaPlot.TimeBasedPlot = false;
            ctrlSkiaPlot.SetTitles("RPM", "Dial Reading", "", "");
            ctrlSkiaPlot.ClearPlot();
        }

        /// <summary>
        /// Pushes reference and measured points to the plot; with PlotFittedData it first stores
        /// the record to file and archive and scales the X axis up to the highest reference speed.
        /// </summary>
        private void updatePlot(bool PlotFittedData = false)
        {
            List<double> dials = new List<double>();
            List<double> rpms = new List<double>();
            List<double> fitteddials = new List<double>();
            List<double> fittedrpms = new List<double>();
            // The final plot takes the four reference points and the measured points, each at its
            // own speed; a reading left out for its speed leaves fewer than four.
            if (PlotFittedData)
            {
                dials = listMeasured.Select(x => x.Value).ToList();
                rpms = listMeasured.Select(x => x.Key).ToList();
                fitteddials = new List<double>() { listStandard[0].Value, listStandard[1].Value, listStandard[2].Value, listStandard[3].Value };
                fittedrpms = new List<double> { 600, 300, 200, 100 };

                DBInterface dbInterface = new DBInterface();
                // The record receives the same calibration object that saveData stores as current
                // afterwards.
                testData.CurrentDate = DateTime.Now;
                testData.CalibrationData = this.calibrationData;
                PlotDataInterface.SavePlotToFile(testData, null);
                dbInterface.ArchiveCurrentData(testData);

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // With the keys always 600 to 100, the axis runs from 0 to 600 in steps of
                    // 100.
                    ctrlSkiaPlot.SetXAxisScale(0, Math.Ceiling(listStandard.Max(x => x.Key)), 100);
                    ctrlSkiaPlot.AddFittedData(fittedrpms.ToArray(), fitteddials.ToArray());
                    ctrlSkiaPlot.AddData(rpms.ToArray(), dials.ToArray());
                });
                return;
            }

            // Measured points are drawn in the order they were added.
            if (listMeasured != null)
            {
                foreach (var dataPoint in listMeasured)
                {
                    rpms.Add(dataPoint.Key);
                    dials.Add(dataPoint.Value);
                }
            }

            // The four reference speeds match the order of listStandard entries.
            fittedrpms = new List<double> { 600, 300, 200, 100 };
            if (listStandard != null)
            {
                fitteddials = new List<double>() { listStandard[0].Value, listStandard[1].Value, listStandard[2].Value, listStandard[3].Value };
            }
            // Plot calls are queued to the main thread, since this method also runs from device
            // updates.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                ctrlSkiaPlot.AddFittedData(fittedrpms.ToArray(), fitteddials.ToArray());
                ctrlSkiaPlot.AddData(rpms.ToArray(), dials.ToArray());
            });
        }

        /// <summary>
        /// Rebuilds the four reference dial readings from the reference viscosity; with 100, they
        /// are 600 → 198.02, 300 → 100, 200 → 66.67 and 100 → 33.33.
        /// </summary>
        private void updateReferenceDataPlot()
        {
            if (calibrationData.CalibrationViscosity > 0)
            {
                listStandard.Clear();
                double refVis = calibrationData.CalibrationViscosity;
                listStandard.Add(new KeyValuePair<double, double>(600, refVis / 0.505));
                listStandard.Add(new KeyValuePair<double, double>(300, refVis * 1.0));
                listStandard.Add(new KeyValuePair<double, double>(200, refVis * 2.0 / 3.0));
                listStandard.Add(new KeyValuePair<double, double>(100, refVis * 1.0 / 3.0));
                List<double> fittedrpms = new List<double>() { 600, 300, 200, 100 };
                List<double> fitteddials = new List<double>() { listStandard[0].Value, listStandard[1].Value, listStandard[2].Value, listStandard[3].Value };
                // Clearing first removes any measured points along with the old curve.
                ctrlSkiaPlot.ClearPlot();
                ctrlSkiaPlot.AddFittedData(fittedrpms.ToArray(), fitteddials.ToArray());
            }
        }

        /// <summary>
        /// Stores the calibration on the record and saves it as the current data that
        /// ContentPage_Appearing loads next time.
        /// </summary>
        private void saveData()
        {
            testData.CalibrationData = calibrationData;
            testData.CurrentDate = DateTime.Now;
            DBInterface dBInterface = new DBInterface();
            dBInterface.SaveCurrentData(testData);
        }
    }
}
