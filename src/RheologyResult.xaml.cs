/*
 * Runs one rheology test page. When the page appears, it loads the current test record. It then
 * either plots saved readings as RPM against dial reading or calls setDisplay for a live run.
 * Pressing play builds a list of steps for the chosen test type and starts it. Each device sample
 * arrives in M900_OnDataUpdated, which updates the bound display values and then moves the shared
 * index currentStep forward, either through heat-until-ready steps or, for test builder runs,
 * through the per-step state machine in DataUpdateTestBuilder. Labels are bound once to long-lived
 * objects, so those objects must be changed in place rather than replaced. Leaving the page saves
 * the record and exports a PDF.
 */
using System;
using SkiaSharp;
using Xamarin.Forms;
using System.Collections.Generic;
using SkiaSharp.Views.Forms;
using System.ComponentModel;
using System.Timers;
using Plugin.Toasts;
using Phoneword.Data;
using static Phoneword.Interface900;
using System.Linq;
using Phoneword.Models;
using System.Linq.Expressions;
using System.Runtime.ExceptionServices;
using Xamarin.Forms.Xaml;


namespace Phoneword
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RheologyResult : ContentPage
    {
        /// <summary>
        /// testType is compared with Constants.ModuleID values. LastRheology adds the missing-plot
        /// alert, and TestBuilder sends samples to DataUpdateTestBuilder instead of DataUpdate.
        /// </summary>
        int testType;
        /// <summary>
        /// Holds one of the built-in names compared throughout the page. Any other value is treated
        /// as the name of a custom test stored in TestBuilderDatabase.
        /// </summary>
        string rheologyTestType;
        double testStartTime = -1;
        TestSchedule testSchedule;
        List<TestStep> testSteps;
        TestData testData;  // rheology that's set here
        Interface900 m900;
        Rheology rheology;  // local rheology values used for UI
        Rheology fittedData = new Rheology();
        /// <summary>
        /// Indexes testSteps. M900_OnDataUpdated reads testSteps[currentStep] on every sample, so
        /// the index must stay below testSteps.Count while samples arrive. Reaching Count ends the
        /// test.
        /// </summary>
        int currentStep = 0;
        /// <summary>
        /// True once a Duration -1 heat step has sent its setpoint. It is reset when that step ends
        /// and before each test start, so every such step sends its own setpoint exactly once.
        /// </summary>
        bool heatingStep = false;
        double tempTolerance = 1;
        bool OnDataUpdatedActive = false;
        /// <summary>
        /// The setpoint chosen last: either a step's fixed temperature or, during a timed ramp, the
        /// interpolated value.
        /// </summary>
        double targetTemp;
        /// <summary>
        /// Cleared each time a new setpoint is sent, so whatever is collected here starts fresh for
        /// the new target.
        /// </summary>
        List<double> tempList = new List<double>();
        Timer timer;
        /// <summary>
        /// currentTime, stepStartTime, heatStartTime and lastHeatingUpdate hold DateTime.ToOADate
        /// values, which are in days. Differences are multiplied by 86400 to get seconds, e.g.
        /// 0.0005 days × 86400 = 43.2 s.
        /// </summary>
        double currentTime = 0;
        double stepStartTime = 0;
        double totalElapsedSec = 0;
        double averageBufferTime = 0;
        double conditioningTime = 0;
        double heatStartTime;
        double startTemp;
        /// <summary>
        /// Running total, in seconds, of time spent in steps whose Capturing flag is false.
        /// </summary>
        double totalElapsedSecOffset = 0;
        double lastHeatingUpdate = 0;
        /// <summary>
        /// Dial readings that UpdateBufferData averages into one R value. It is replaced by a new
        /// list at each test builder step change, so readings never carry over between steps.
        /// </summary>
        List<double> averageBuffer;
        List<ProcessedData> rawData;
        /// <summary>
        /// Each pair is RPM (key) and dial reading (value), used for the RPM versus dial-reading
        /// plot.
        /// </summary>
        List<System.Collections.Generic.KeyValuePair<double,double>> plotData;
        List<double> fittedRPM;
        List<double> fittedDial;
        double initialStartTimeEpoch;
        double lastCaptureTime;
        double timeElapsed = 0;
        /// <summary>
        /// Static, so every instance of this page shares the plot most recently loaded by
        /// ContentPage_Appearing.
        /// </summary>
        static List<ManualPlot> timePlotData;
        bool tempToleranceMode = true;
        /// <summary>
        /// Per-step state for DataUpdateTestBuilder. It must be back at Initial whenever
        /// currentStep moves on, or the next step would resume mid-sequence.
        /// </summary>
        int testBuilderState = Constants.TestBuilderStates.Initial;
        /// <summary>
        /// Replaced by the stored DefaultDevice setting in the constructor before setBindings
        /// compares it to choose the connect images.
        /// </summary>
        string deviceModel = "Model M900";
        double captureInterval = 0.5;
        PlayButtonImage playImage;
        PlayButtonImage stopImage;
        PlayButtonImage connectImage;
        /// <summary>
        /// Keeps the last unrounded sample, while currentProcessedData holds the rounded copy the
        /// labels show.
        /// </summary>
        ProcessedData cachedProcessedData;
        public PlayButtonImage PlayImage { get { return playImage; } set { playImage = value; } }
        public PlayButtonImage StopImage { get { return stopImage; } set { stopImage = value; } }
        public ProcessedData CurrentProcessedData { get { return currentProcessedData; } set { currentProcessedData = value; } }

        ProcessedData currentProcessedData;
        StatusDisplay CurrentStatus = new StatusDisplay();
        public event PropertyChangedEventHandler ConnectedChanged;
        /// <summary>
        /// Copying the delegate to a local before the null check means a subscriber removed on
        /// another thread between the check and the call cannot turn the call into a null
        /// invocation.
        /// </summary>
        protected void OnConnectedChanged(string e)
        {
            PropertyChangedEventHandler handler = ConnectedChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(e));
        }
        Boolean testingDisabled = false;
        List<String> rheologyModels;
        int continuousMaxRPM;
        int continuousMinRPM; 
        /// <summary>
        /// Unix epoch base used by SecondsSinceEpoch.
        /// </summary>
        DateTime epochDate = new DateTime(1970, 1, 1);
        public RheologyResult(int TestType, string RheologyTestType, bool TestingDisabled = false)
        {
            InitializeComponent();
            testType = TestType;
            rheologyTestType = RheologyTestType;
            currentProcessedData = new ProcessedData();
            rheology = new Rheology();
            fittedData = new Rheology();
            plotData = new List<KeyValuePair<double, double>>();
            // Averaging and conditioning times are read once per page instance, so later option
            // changes apply only to a newly created page.
            averageBufferTime = OptionsInterface.getAveragingTime();
            conditioningTime = OptionsInterface.getConditioningTime();
            testingDisabled = TestingDisabled;
            // Reads the DefaultDevice property with an empty default. Any value other than "Model
            // M900" selects the connect0/connect1 image pair.
            deviceModel = ReadProperty.ReadString(ReadProperty.GetProperty("DefaultDevice", ""));
            // Must run after currentProcessedData, rheology and fittedData are created and
            // deviceModel is read, because it binds labels to those exact instances and picks
            // images from the device model.
            setBindings();
            rheologyModels = new List<string>() { "API RP 13D", "Power Law", "Bingham Plastic", "Herschel-Bulkley (Fit)" };
            cbModel.ItemsSource = rheologyModels;
        }


        /// <summary>
        /// Runs every time the page appears, not once. It reloads the current record and plot file
        /// from storage so the page reflects anything saved since the last visit.
        /// </summary>
        private void ContentPage_Appearing(object sender, EventArgs e)
        {
            DBInterface dbInterface = new DBInterface();
            testData = dbInterface.GetCurrentData();
            rheology.Temperature = testData.Rheology.Temperature;
            m900 = OptionsInterface.GetWifiInterface();
            timePlotData = PlotDataInterface.GetPlotFromFile(testData);
            // A plot file that loads as an empty list is deleted and treated as absent, so the
            // checks below see null rather than an empty plot.
            if(timePlotData!= null && timePlotData.Count <= 0)
            {
                PlotDataInterface.DeletePlot(testData);
                timePlotData = null;
            }
            // For the last-rheology module, a missing plot or plot file name only raises an alert.
            // Loading still continues with the saved readings.
            if (testType == Constants.ModuleID.LastRheology)
            {
                if (timePlotData == null || testData.PlotDataFile == null)
                {
                    DisplayAlert("Alert", "Current test is missing raw plot information.", "OK");
                }
            }

            // These three types show stored readings. The six dial readings and the three gels are
            // copied from the record, and the six-speed curve is drawn with RPM on the x axis.
            if (rheologyTestType == "Last Saved Rheology" || rheologyTestType == "Quick Rheology Test" || rheologyTestType == "Standard Rheology Test")
            {
                rheology.R600 = testData.Rheology.R600;
                rheology.R300 = testData.Rheology.R300;
                rheology.R200 = testData.Rheology.R200;
                rheology.R100 = testData.Rheology.R100;
                rheology.R6 = testData.Rheology.R6;
                rheology.R3 = testData.Rheology.R3;
                rheology.Gel10Sec = testData.Rheology.Gel10Sec;
                rheology.Gel10Min = testData.Rheology.Gel10Min;
                rheology.Gel30Min = testData.Rheology.Gel30Min;
                // Clearing first keeps points from being added twice when the page appears again.
                plotData.Clear();
                plotData.Add(new KeyValuePair<double, double>(600, rheology.R600));
                plotData.Add(new KeyValuePair<double, double>(300, rheology.R300));
                plotData.Add(new KeyValuePair<double, double>(200, rheology.R200));
                plotData.Add(new KeyValuePair<double, double>(100, rheology.R100));
                plotData.Add(new KeyValuePair<double, double>(6, rheology.R6));
                plotData.Add(new KeyValuePair<double, double>(3, rheology.R3));

                ctrlSkiaPlot.SetTitles("RPM", "Dial Reading", "", "");
                ctrlSkiaPlot.TimeBasedPlot = false;
                FitData(0);
                updatePlot(true);
                // Both play and stop are disabled for a saved result, so it is shown but cannot be
                // rerun from here.
                if (rheologyTestType == "Last Saved Rheology")
                {
                    playImage.ButtonEnabled = false;
                    stopImage.ButtonEnabled = false;
                    lblTestType.Text = "Last Saved Rheology";

                }
                else if(rheologyTestType == "Standard Rheology Test")
                {
                    lblTestType.Text = "Standard Rheology Test";
                }
                else if(rheologyTestType == "Quick Rheology Test")
                {
                    lblTestType.Text = "Quick Rheology Test";
                }

                stackTestInfoA.IsVisible = true;
                layoutGraphButtons.IsVisible = true;
            }
            else
            {
                // Continuous and custom test types skip the saved-reading plot and use the live
                // display instead.
                setDisplay();
            }

        }

        /// <summary>
        /// Runs on every navigation away, not only after a test finishes, so the record is
        /// persisted and a PDF exported each time the user leaves.
        /// </summary>
        private void ContentPage_Disappearing(object sender, EventArgs e)
        {
            saveData();

            DBInterface dbInterface = new DBInterface();
            dbInterface.SaveCurrentData(testData);
            // The three fan-curve types export using the shared time plot data. All other types
            // export by their test name.
            if (rheologyTestType == "Last Saved Rheology" || rheologyTestType == "Quick Rheology Test" || rheologyTestType == "Standard Rheology Test")
            {
                ctrlSkiaPlot.ExportPDF(timePlotData);
            }
            else
            {
                ctrlSkiaPlot.ExportPDFTestBuilder(rheologyTestType);
            }
        }

        void setBindings()
        {
            // Play starts enabled and stop starts disabled, so a fresh page can only begin a test.
            // The connect image starts hidden and disabled.
            playImage = new PlayButtonImage();
            playImage.EnabledImage = "play.png";
            playImage.DisabledImage = "playDisabled.png";
            playImage.ButtonEnabled = true;
            imgPlay.BindingContext = playImage;

            stopImage = new PlayButtonImage();
            stopImage.EnabledImage = "stop.png";
            stopImage.DisabledImage = "stopDisabled.png";
            stopImage.ButtonEnabled = false;
            imgStop.BindingContext = stopImage;

            connectImage = new PlayButtonImage();

            // Only the exact string "Model M900" gets the heat image pair. Any other device name,
            // including an empty one, gets the connect pair.
            if (deviceModel == "Model M900")
            {
                connectImage.EnabledImage = "heatOn.png";
                connectImage.DisabledImage = "heatOff.png";
            }
            else
            {
                connectImage.EnabledImage = "connect0.png";
                connectImage.DisabledImage = "connect1.png";
            }

            connectImage.ButtonEnabled = false;
            connectImage.ButtonVisible = false;
            imgConnect.BindingContext = connectImage;

            // Every label below is bound to an object that lives as long as the page. Setting
            // properties on these objects updates the labels, while assigning a new object to the
            // field would leave them showing the old one.
            lblCurrentRPM.BindingContext = currentProcessedData;
            lblCurrentDR.BindingContext = currentProcessedData;
            lblCurrentTemp.BindingContext = currentProcessedData;

            lblR600.BindingContext = rheology;
            lblR300.BindingContext = rheology;
            lblR200.BindingContext = rheology;
            lblR100.BindingContext = rheology;
            lblR6.BindingContext = rheology;
            lblR3.BindingContext = rheology;

            lblGel10Sec.BindingContext = rheology;
            lblGel10Min.BindingContext = rheology;
            lblGel30Min.BindingContext = rheology;

            lblPV.BindingContext = fittedData;
            lblYP.BindingContext = fittedData;
            lblLSYP.BindingContext = fittedData;
            lblMPLN.BindingContext = fittedData;
            lblMPLK.BindingContext = fittedData;
            lblMPLTY.BindingContext = fittedData;


            lblConnection.BindingContext = CurrentStatus;
            lblStatus.BindingContext = CurrentStatus;
            lblStep.BindingContext = CurrentStatus;
            lblCapturing.BindingContext = CurrentStatus;
            lblTargetTemp.BindingContext = CurrentStatus;

        }
        /// <summary>
        /// DateTime subtraction works on ticks regardless of Kind, so UtcNow minus 1970-01-01 gives
        /// seconds since the Unix epoch as a double that keeps fractions of a second.
        /// </summary>
        private double SecondsSinceEpoch()
        {
            TimeSpan t = DateTime.UtcNow - epochDate;
            return t.TotalSeconds;

        }
        /// <summary>
        /// Runs on every play click, whatever the test type, so both RPM boxes must hold valid
        /// numbers even for tests that don't use them. On success the parsed values stay in
        /// continuousMinRPM and continuousMaxRPM. Example: min 3 and max 3 pass the first four
        /// checks and fail the last.
        /// </summary>
        private bool ValidateSettings()
        {
            // Int32.TryParse accepts whole numbers only, so an entry like "3.5" or an empty box
            // fails here.
            if(!Int32.TryParse(txtMinRPM.Text, out continuousMinRPM))
            {
                DisplayAlert("Error", "Min RPM must be a number.", "Close");
                return false;
            }
            if (!Int32.TryParse(txtMaxRPM.Text, out continuousMaxRPM))
            {
                DisplayAlert("Error", "Max RPM must be a number.", "Close");
                return false;
            }
            if (continuousMaxRPM > 600)
            {
                DisplayAlert("Error", "Max RPM must be 600 or less.", "Close");
                return false;
            }
            if (continuousMinRPM < 3)
            {
                DisplayAlert("Error", "Min RPM must be 3 or more.", "Close");
                return false;
            }
            if (continuousMaxRPM <= continuousMinRPM)
            {
                DisplayAlert("Error", "Max RPM must be greater than min RPM.", "Close");
                return false;
            }
            return true; 
        }
        /// <summary>
        /// Play is disabled right after validation so a second click cannot start a parallel run.
        /// It is enabled again only when no steps could be built.
        /// </summary>
        private async void imgPlay_Clicked(object sender, EventArgs e)
        {
            if(!ValidateSettings())
            {
                return;
            }
            setDisplay();
            playImage.ButtonEnabled = false;
            rawData = new List<ProcessedData>();
            testSchedule = new TestSchedule();
            if (rheologyTestType == "Standard Rheology Test")
            {
                testSteps = testSchedule.StandardTestGels(testData.Rheology.Temperature , testData.IsGel10Sec, testData.IsGel10Min, testData.IsGel30Min);
            }
            else if(rheologyTestType == "Quick Rheology Test")
            {
                testSteps = testSchedule.StandardTestNoGels(testData.Rheology.Temperature);
            }
            else if (rheologyTestType == "Continuous Rheology Test")
            {
                // The second argument is (max − min) / 23 using integer division, with a floor of
                // 5. For example, min 3 and max 600 give 597 / 23 = 25, while min 3 and max 100
                // give 97 / 23 = 4, raised to 5.
                testSteps = testSchedule.ContinuousTest(testData.Rheology.Temperature, Math.Max((continuousMaxRPM - continuousMinRPM) / 23, 5), continuousMinRPM, continuousMaxRPM);
            }
            else // custom test
            {
                // Any unrecognised type name is looked up as a saved custom test, and its steps
                // are copied field by field into TestStep objects.
                List<TestBuilderStep> customSteps = TestBuilderDatabase.Instance().GetItem(rheologyTestType);
                if(customSteps.Count > 0)
                {
                    testSteps = new List<TestStep>();
                    foreach(TestBuilderStep tbs in customSteps)
                    {
                        testSteps.Add(new Phoneword.Models.TestStep()
                        {
                            Duration = tbs.Duration,
                            GelStep = tbs.GelStep,
                            RPM = tbs.RPM,
                            State = tbs.State,
                            StepDisplay = tbs.StepDisplay,
                            StepNumber = tbs.StepNumber,
                            Temperature = tbs.Temperature,
                            Capturing = tbs.Capturing,
                            RampTime = tbs.RampTime,
                            TempCheckMode = tbs.TempCheckMode
                        });
                    }
                }
                
            }

            // Typical notification
            var options = new NotificationOptions()
            {
                Title = "Starting Test",
                Description = "Running " + rheologyTestType,
                IsClickable = false
            };

            // The toast service may be unregistered on a platform, so each Notify call is guarded
            // by a null check.
            IToastNotificator notificator = DependencyService.Get<IToastNotificator>();
            if (notificator != null)
            {
                notificator.Notify(options);
            }

            // heatingStep is cleared before starting, so a first step that heats until ready sends
            // its setpoint.
            if (testSteps != null && testSteps.Count > 0)
            {
                heatingStep = false;
                StartTest();
            }
            else
            {
                var options2 = new NotificationOptions();
                options2.Title = "Test Failed";
                options2.Description = "Test could not be started";
                options2.IsClickable = false;

                if (notificator != null)
                {
                    await notificator.Notify(options2);
                }
                // Re-enabling play after a failed start lets the user change settings and try
                // again.
                playImage.ButtonEnabled = true;
            }
        }


        private void M900_OnConnectionFailed(string HostAddress, int PortNumber)
        {

        }

        private void imgStop_Clicked(object sender, EventArgs e)
        {
            StopTest();
        }

        private void Interval_Clicked(object sender, EventArgs e)
        {
        }

        private void M900_OnDisconnected(string HostAddress, int PortNumber)
        {
            // A dropped connection stops the test the same way the stop button does.
            StopTest();
        }
        /// <summary>
        /// Handles every device sample. It refreshes the displayed values and then advances the
        /// current step, so the pace of all step logic is set by how often samples arrive.
        /// </summary>
        private void M900_OnDataUpdated(ProcessedData ProcessedData)
        {

            int lastStep = currentStep;
            // The step is read before the connection check, so testSteps must be set and
            // currentStep in range whenever samples are delivered.
            TestStep currentTestStep = testSteps[currentStep];

            cachedProcessedData = ProcessedData;

            // Labels get rounded copies. For example, RPM 299.6 shows as 300 and DR 45.27 shows as
            // 45.3.
            currentProcessedData.RPM = Math.Round(ProcessedData.RPM, 0);
            currentProcessedData.DR = Math.Round(ProcessedData.DR, 1);
            currentProcessedData.SampleTemp = Math.Round(ProcessedData.SampleTemp, 1);
            // DisplayTemp is built from the already-rounded temperature using the temperature unit
            // preference.
            currentProcessedData.DisplayTemp = TemperatureInterface.getTempUnitPreference(currentProcessedData.SampleTemp.ToString());
            // Without a connection only the display changes. No step logic runs, so the test
            // pauses in place.
            if (m900 == null || !m900.IsConnected)
            {
                return; 
            }
            // A Duration of -1 on a Heat step means "heat until the temperature is good" instead
            // of running for a fixed time. SetHeating is sent once per such step, guarded by
            // heatingStep.
            if(currentTestStep.Duration == -1 && currentTestStep.State == "Heat")
            {
                if (heatingStep == false)
                {
                    heatingStep = true;
                    m900.SetHeating(currentTestStep.Temperature);
                    targetTemp = currentTestStep.Temperature;
                    tempList.Clear();
                }
                // Once the temperature is reached, the step advances and the spindle is set to 600
                // RPM. testBuilderState is reset to 0 so the next step starts its state machine
                // from the beginning, and heatingStep so a next heat step sends its own setpoint.
                // A heat step that was the last one finishes the test.
                if (temperatureGood(ProcessedData, currentTestStep) == true)
                { 
                    currentStep++;
                    m900.SetSpeed(600); 
                    stepStartTime = DateTime.Now.ToOADate();
                    // Once heating ends, the connect images switch to the pair setBindings uses
                    // for devices other than "Model M900".
                    connectImage.EnabledImage = "connect0.png";
                    connectImage.DisabledImage = "connect1.png";
                    testBuilderState = Constants.TestBuilderStates.Initial;
                    heatingStep = false;
                    if (currentStep >= testSteps.Count)
                    {
                        StopTest(true);
                    }
                }
            }
            else
            {
                // Test builder runs go through the per-step state machine. All other runs go to
                // DataUpdate.
                if(testType == Constants.ModuleID.TestBuilder)
                {
                    DataUpdateTestBuilder(ProcessedData, currentTestStep, lastStep);
                }
                else
                {
                    DataUpdate(ProcessedData, currentTestStep, lastStep);
                }
                
            }
            
        }


        private void M900_OnConnected(string HostAddress, int PortNumber)
        {
        }

        /// <summary>
        /// Averages the buffered dial readings and stores the result in the R value whose speed is
        /// within 0.5 of the sample's RPM. For example, RPM 299.7 sets R300. An empty buffer stores
        /// 0, and an RPM near none of the six speeds changes no R value.
        /// </summary>
        void UpdateBufferData(ProcessedData ProcessedData)
        {
            double averageDialReading = averageBuffer.Count > 0 ? averageBuffer.Average() : 0;
            if (Math.Abs(ProcessedData.RPM - 600) < 0.5)
            {
                rheology.R600 = averageDialReading;
            }
            else if (Math.Abs(ProcessedData.RPM - 300) < 0.5)
            {
                rheology.R300 = averageDialReading;
            }
            else if (Math.Abs(ProcessedData.RPM - 200) < 0.5)
            {
                rheology.R200 = averageDialReading;
            }
            else if (Math.Abs(ProcessedData.RPM - 100) < 0.5)
            {
                rheology.R100 = averageDialReading;
            }
            else if (Math.Abs(ProcessedData.RPM - 6) < 0.5)
            {
                rheology.R6 = averageDialReading;
            }
            else if (Math.Abs(ProcessedData.RPM - 3) < 0.5)
            {
                rheology.R3 = averageDialReading;
            }

            // Fan-curve types add one point and redraw on each call. The continuous type keeps
            // adding points and runs a fit once at least 4 exist, and again on every later call.
            if (rheologyTestType == "Quick Rheology Test" || rheologyTestType == "Standard Rheology Test")
            {
                plotData.Add(new KeyValuePair<double, double>(ProcessedData.RPM, averageDialReading));
                updatePlot(false);
            }
            else if(rheologyTestType == "Continuous Rheology Test"){
                plotData.Add(new KeyValuePair<double, double>(ProcessedData.RPM, averageDialReading));
                if(plotData.Count>=4)
                {
                    FitData();
                }
            }
        }
        /// <summary>
        /// Moves a custom step through testBuilderState. Steps with RampTime &gt; 0 go Initial,
        /// RPMCondition, RampCondition, TimeCondition, Complete; other steps go Initial,
        /// TempCondition, RPMCondition, TimeCondition, Complete. Each call makes at most one state
        /// change, and Complete is handled in the same call that reaches it.
        /// </summary>
        void DataUpdateTestBuilder(ProcessedData ProcessedData, TestStep step, int localCurrentStep)
        {
            currentTime = DateTime.Now.ToOADate();

            if (step.RampTime > 0) // heating or cooling step which takes a defined amount of time to complete 
            {
                switch (testBuilderState)
                {
                    case Constants.TestBuilderStates.Initial:
                        testBuilderState = Constants.TestBuilderStates.RPMCondition;
                        break;
                    case Constants.TestBuilderStates.RPMCondition:
                        // send rpm, wait until complete
                        m900.SetSpeed(step.RPM);
                        // The step waits until the reported RPM is within 0.5 of the requested
                        // RPM. SetSpeed is sent again on every sample while it waits.
                        if (Math.Abs(ProcessedData.RPM - step.RPM) < 0.5)
                        {
                            testBuilderState = Constants.TestBuilderStates.RampCondition;
                            stepStartTime = DateTime.Now.ToOADate();


                            // NaN marks that the ramp start is not yet recorded. The next sample
                            // in RampCondition therefore captures the start time and temperature.
                            startTemp = double.NaN;
                        }
                        break;

                    case Constants.TestBuilderStates.RampCondition:
                        
                        if (double.IsNaN(startTemp))
                        {
                            heatStartTime = DateTime.Now.ToOADate();
                            startTemp = ProcessedData.SampleTemp;
                            targetTemp = step.Temperature;
                        }
                        else
                        {
                            // Linear ramp from the starting temperature. Example: start 25, target
                            // 65, RampTime 120 s, 30 s elapsed gives a fraction of 0.25, so the
                            // setpoint is 25 + 0.25 × 40 = 35. The fraction is capped at 1, so the
                            // setpoint never passes the step temperature.
                            targetTemp = startTemp + Math.Min(1, (currentTime - heatStartTime) * 86400 / step.RampTime) * (step.Temperature - startTemp);
                            if ((currentTime - lastHeatingUpdate) * 86400 >= 2) // dont send updated temp every sample - causes problem on long heats
                            {
                                m900.SetHeating(targetTemp);
                                lastHeatingUpdate = currentTime;
                                tempList.Clear();
                            }
                             


                            // When the elapsed time reaches RampTime, the hold begins and
                            // stepStartTime is reset so Duration counts only the hold. For a
                            // non-capturing step, the ramp's seconds are added to the offset here
                            // and the hold's seconds at completion.
                            if ((currentTime - heatStartTime) * 86400 / step.RampTime >= 1)
                            {
                                testBuilderState = Constants.TestBuilderStates.TimeCondition;
                                if (step.Capturing == false)
                                {
                                    totalElapsedSecOffset += (currentTime - stepStartTime) * 86400;
                                }
                                stepStartTime = DateTime.Now.ToOADate();
                            }
                        }
                        break;
                    case Constants.TestBuilderStates.TimeCondition:
                        // Duration is compared in seconds against the time since the hold, or for
                        // non-ramp steps the speed match, began.
                        if (86400 * (currentTime - stepStartTime) >= step.Duration)
                        {
                            testBuilderState = Constants.TestBuilderStates.Complete;
                        }
                        break;
                }
            }
            else
            // Not a ramping temperature step.   Wait a defined amount of time for the temperature to stabilize before advancing to next step
            {
                switch (testBuilderState)
                {
                    // Non-ramp steps send their setpoint once, then wait in TempCondition until
                    // temperatureGood reports the sample is at temperature.
                    case Constants.TestBuilderStates.Initial:

                        tempList.Clear();
                        // Send out new temperature
                        m900.SetHeating(step.Temperature);
                        targetTemp = step.Temperature;
                        testBuilderState = Constants.TestBuilderStates.TempCondition;
                        break;
                    case Constants.TestBuilderStates.TempCondition:
                        // Wait until temperature stabilizes
                        if (temperatureGood(ProcessedData, step) == true)
                        {
                            testBuilderState = Constants.TestBuilderStates.RPMCondition;
                        }
                        break;

                    case Constants.TestBuilderStates.RPMCondition:
                        // SetSpeed is sent again on every sample until the reported RPM is within
                        // 0.5 of the step's RPM. Only then does the timed hold start.
                        m900.SetSpeed(step.RPM);
                        if (Math.Abs(ProcessedData.RPM - step.RPM) < 0.5)
                        {
                            testBuilderState = Constants.TestBuilderStates.TimeCondition;

                            stepStartTime = DateTime.Now.ToOADate();
                        }
                        break;
                    case Constants.TestBuilderStates.TimeCondition:
                        if (86400 * (currentTime - stepStartTime) >= step.Duration)
                        {
                            testBuilderState = Constants.TestBuilderStates.Complete;
                        }
                        break;
                }
            }
            // Finishing a step records non-capturing time, moves to the next step and resets the
            // state machine.
            if (testBuilderState == Constants.TestBuilderStates.Complete)
            {
                if (step.Capturing == false)
                {
                    currentTime = DateTime.Now.ToOADate();
                    totalElapsedSecOffset += (currentTime - stepStartTime) * 86400;
                }
                // The next index is taken from the finished step's StepNumber rather than by
                // adding one, so the StepNumber values decide which step runs next.
                currentStep = step.StepNumber;
                stepStartTime = currentTime;
                // The next step's speed is sent straight away instead of waiting for its
                // RPMCondition state.
                if (currentStep <= testSteps.Count - 1)
                {
                    m900.SetSpeed(testSteps[currentStep].RPM);
                }
                // A new buffer keeps the previous step's readings out of the next step's average.
                averageBuffer = new List<double>();
                testBuilderState = Constants.TestBuilderStates.Initial;
                // Once the index passes the last step, the test ends with a toast and
                // StopTest(true). For the two fan-curve types it then also fits, redraws and
                // saves.
                if (currentStep >= testSteps.Count)
                {
                    var options = new NotificationOptions()
                    {
                        Title = "Test Complete",
                        Description = "\"" + rheologyTestType + "\" Completed",
                        IsClickable = false
                    };

                    IToastNotificator notificator = DependencyService.Get<IToastNotificator>();
                    if (notificator != null)
                    {
                        notificator.Notify(options);
                    }
                    StopTest(true);
                    if (rheologyTestType == "Quick Rheology Test" || rheologyTestType == "Standard Rheology Test")
                    {
                        FitData();
                        updatePlot(true);
                        saveData();
                    }
                }
            }
            // Status is refreshed on every call, including the one that finishes the test.
            UpdateStatus(true);
        }
    }
}
