/*
 * Runs a rheometer test on the result page and then shows, fits and archives its readings.
 * StartTest clears the readings and plots, subscribes to the device events, sets the first step's
 * speed and starts a timer. From there DataUpdate moves through testSteps as each step's duration
 * passes, and Timer_Elapsed adds a sample from cachedProcessedData to timePlotData on every tick.
 * When the last step finishes, DataUpdate calls StopTest. For quick and standard tests it then
 * runs FitData, updatePlot and saveData in that order and archives testData. setDisplay sets up
 * labels, axes and captureInterval for each test type, and UpdateStatus and temperatureGood serve
 * the test builder's step states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Phoneword.Data;
using Phoneword.Models;
using Plugin.Toasts;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Phoneword
{
    public partial class RheologyResult : ContentPage
    {
        /// <summary>
        /// Called with the step it belongs to and that step's index. The caller's index is compared
        /// with currentStep before advancing, so a late call for a step that has already finished
        /// cannot move the test on a second time.
        /// </summary>
        private void DataUpdate(ProcessedData ProcessedData, TestStep step, int localCurrentStep)
        {
            // OADate values are in days, so the difference is multiplied by 86400 to give seconds;
            // for example 0.0005 days is 43.2 s.
            currentTime = DateTime.Now.ToOADate();
            double stepElapsedSec = 86400.0 * (currentTime - stepStartTime);
            // A step is over once its elapsed seconds reach step.Duration, which is in seconds as
            // well.
            if (stepElapsedSec >= step.Duration)
            {
                // A rotating step that is not a gel step passes the current processed data to
                // UpdateBufferData when it ends.
                if (string.IsNullOrEmpty(step.GelStep) && step.State == "Rotate")
                {
                    UpdateBufferData(ProcessedData);
                }
                else if (step.GelStep != string.Empty)
                {
                    // A gel step buffers every reading for its whole length (see the branch at the
                    // end), so its gel value is the highest dial reading in that time; a buffer of
                    // {12, 15, 14} gives 15.
                    double Gel = averageBuffer.Max();
                    // A GelStep name other than these three sets none of the gel readings.
                    if (step.GelStep == "10-Sec Gel")
                    {
                        rheology.Gel10Sec = Gel;
                    }
                    else if (step.GelStep == "10-Min Gel")
                    {
                        rheology.Gel10Min = Gel;
                    }
                    else if (step.GelStep == "30-Min Gel")
                    {
                        rheology.Gel30Min = Gel;
                    }
                }
                if (localCurrentStep == currentStep)
                {
                    // The next step's clock starts at the same instant this one ended, so no time
                    // is lost between steps.
                    currentStep += 1;
                    stepStartTime = currentTime;
                    // The speed is sent only while another step exists; after the last step
                    // currentStep equals testSteps.Count and StopTest sets the speed to zero.
                    if (currentStep <= testSteps.Count - 1)
                    {
                        m900.SetSpeed(testSteps[currentStep].RPM);
                    }
                    // A fresh buffer keeps one step's readings out of the next step's average or
                    // gel maximum.
                    averageBuffer = new List<double>();
                    testBuilderState = Constants.TestBuilderStates.Initial;
                    // The index has now gone past the last step, so the whole test is finished.
                    if (currentStep >= testSteps.Count)
                    {
                        var notificator = DependencyService.Get<IToastNotificator>();
                        var options = new NotificationOptions()
                        {
                            Title = "Test Complete",
                            Description = rheologyTestType + "Completed",
                            IsClickable = false
                        };
                        // The null-conditional call skips the toast when no notificator is
                        // registered, and the result of Notify is discarded.
                        _ = (notificator?.Notify(options));
                        // StopTest stops the timer and the motor before fitting and archiving, so
                        // no more samples are added while the results are saved.
                        StopTest(true);
                        if (rheologyTestType == "Quick Rheology Test" || rheologyTestType == "Standard Rheology Test")
                        {
                            // The order matters: FitData fills fittedData, saveData copies it into
                            // testData, and the archive then stores testData with the plot file.
                            // A hydraulics run (type 4) is archived by HydraulicsResult with its losses.
                            FitData();
                            updatePlot(true);
                            saveData();
                            DBInterface db = new DBInterface();
                            testData.CurrentDate = DateTime.Now;
                            PlotDataInterface.SavePlotToFile(testData, timePlotData);
                            if (testData.TestType != Constants.ModuleID.Hydraulics) db.ArchiveCurrentData(testData);
                        }
                    }
                }
            }
            else if ((stepElapsedSec >= step.Duration - averageBufferTime) || (step.GelStep != string.Empty))
            {
                // Outside gel steps, readings are buffered only in the last averageBufferTime
                // seconds of a step. For example, with Duration 20 and averageBufferTime 5,
                // buffering starts at 15 s.
                averageBuffer.Add(ProcessedData.DR);
            }
        }

        /// <summary>
        /// Prepares the page and the device for a new run. If m900 is null it returns with nothing
        /// changed.
        /// </summary>
        private void StartTest()
        {
            if (m900 == null)
            {
                return;
            }
            // Play is disabled at once so a second tap cannot start the test twice while setup is
            // still running.
            playImage.ButtonEnabled = false;
            // Removing each handler before adding it leaves exactly one subscription, even when
            // StartTest runs several times; otherwise every event would call the handler once per
            // earlier start.
            m900.OnConnected -= M900_OnConnected;       // clear subscribers first
            m900.OnConnected += M900_OnConnected;       // create subscriber

            m900.OnDataUpdated -= M900_OnDataUpdated;   // clear subscribers first
            m900.OnDataUpdated += M900_OnDataUpdated;   // create subscriber

            m900.OnDisconnected -= M900_OnDisconnected; // clear subscribers first
            m900.OnDisconnected += M900_OnDisconnected; // create subscriber

            m900.OnConnectionFailed -= M900_OnConnectionFailed; // clear subscribers first
            m900.OnConnectionFailed += M900_OnConnectionFailed; // create subscriber

            // When the device is not connected, play is enabled again and the method returns. The
            // handlers stay subscribed, but no timer or speed is set.
            if (!m900.IsConnected)
            {
                DisplayAlert("Connection Error", "WiFi Connection to " + deviceModel + " could not be established. Please check your WiFi connection.", "OK");
                playImage.ButtonEnabled = true;
                return;
            }

            plotData.Clear();
            ctrlSkiaPlot.ClearPlot();
            timePlotData.Clear();
            // The default time-axis scales. The temperature axis runs from 20 to 25 when the unit
            // is Celsius and from 65 to 75 otherwise.
            if (ctrlSkiaPlot.TimeBasedPlot)
            {
                ctrlSkiaPlot.SetXAxisScale(0.0, 10.0, 100.0);
                ctrlSkiaPlot.SetY1AxisScale(0.0, 300.0, 10.0);
                ctrlSkiaPlot.SetY2AxisScale(0.0, 600.0, 10.0);
                ctrlSkiaPlot.SetY3AxisScale(OptionsInterface.tempUnit.Equals("Celsius")?20:65, OptionsInterface.tempUnit.Equals("Celsius") ? 25 : 75, 10.0);
            }

            // The readings and gels are set to zero so that values from an earlier run cannot go
            // into this run's fit or archive.
            rheology.R600 = 0.0;
            rheology.R300 = 0.0;
            rheology.R200 = 0.0;
            rheology.R100 = 0.0;
            rheology.R6 = 0.0;
            rheology.R3 = 0.0;
            rheology.Gel10Sec = 0.0;
            rheology.Gel10Min = 0.0;
            rheology.Gel30Min = 0.0;

            UpdateStatus(false);

            playImage.ButtonEnabled = false;
            stopImage.ButtonEnabled = true;
            connectImage.ButtonVisible = true;

            // stepStartTime times the first step for DataUpdate. testStartTime is set to -1 so the
            // first capturing tick in Timer_Elapsed knows to record the real start.
            stepStartTime = DateTime.Now.ToOADate();
            testStartTime = -1.0;
            currentStep = 0;
            averageBuffer = new List<double>();
            // Only the first step's speed is set here; DataUpdate sets the speed of each later
            // step as it moves on.
            m900.SetSpeed(testSteps[currentStep].RPM);

            // A new System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI
            // thread.
            timer = new System.Timers.Timer();
            // captureInterval is in seconds. For example, 0.5 gives a 500 ms timer. It comes from
            // the DAQRate property parsed in setDisplay, or stays 0.5 when none is stored.
            timer.Interval = captureInterval * 1000.0;
            timer.Elapsed += Timer_Elapsed;
            timer.Start();

            // These values start the time axis at zero and clear the offset for the new run.
            timeElapsed = 0.0;
            totalElapsedSecOffset = 0.0;
            testBuilderState = Constants.TestBuilderStates.Initial;
            // The tolerance and mode are read once for each run; temperatureGood uses them for
            // every check.
            tempTolerance = OptionsInterface.getTolerance();
            tempToleranceMode = OptionsInterface.getTempMode().Equals("Tolerance");
            tempList.Clear();
            // A hydraulics run keeps its type; any other run takes the page's testType.
            if (testData.TestType != Constants.ModuleID.Hydraulics) testData.TestType = testType;
            testData.TestName = rheologyTestType;
            testData.DeviceName = deviceModel;
            testData.PlotDataFile = null;
            // With no cached sample, Timer_Elapsed records nothing until new processed data is
            // stored in it again.
            cachedProcessedData = null;
        }

        /// <summary>
        /// Stops the run and returns the device and the page to idle. testComplete is true only
        /// when DataUpdate has finished the last step.
        /// </summary>
        private void StopTest(bool testComplete = false)
        {
            // A page that shows archived results (testingDisabled) does nothing here, so the
            // device and the buttons are left as they are.
            if (testingDisabled)
            {
                return;
            }
            playImage.ButtonEnabled = true;
            stopImage.ButtonEnabled = false;
            connectImage.ButtonVisible = false;
            // The timer is stopped before it is disposed, so no tick starts during teardown; an
            // exception from Dispose is only logged.
            if (timer != null)
            {
                timer.Stop();
                try
                {
                    timer.Dispose();
                }
                catch (Exception er)
                {
                    Console.WriteLine(er.Message + "\n" + er.StackTrace);
                }
            }

            // Setting the timer to null makes the check above skip a timer that has already been
            // disposed, and the next StartTest creates a new one.
            timer = null;

            if (m900 != null)
            {
                // Speed and heating are set to zero before the handlers are removed, so the device
                // is stopped even though this page no longer receives its events.
                m900.SetSpeed(0.0);
                m900.SetHeating(0.0);
                m900.OnConnected -= M900_OnConnected;       // clear subscribers first
                m900.OnDataUpdated -= M900_OnDataUpdated;   // clear subscribers first
                m900.OnDisconnected -= M900_OnDisconnected; // clear subscribers first
                m900.OnConnectionFailed -= M900_OnConnectionFailed; // clear subscribers first
            }

            if (rawData != null)
            {
                // The raw data is saved with a fire-and-forget call; StopTest goes on without
                // waiting for the save to finish.
                saveRawData();
            }
            if (rheologyTestType == "Quick Rheology Test" || rheologyTestType == "Standard Rheology Test")
            {
                if (testComplete)
                {
                    // When this is called from DataUpdate, the plot is drawn here before FitData
                    // runs, and DataUpdate draws it again after the fit.
                    updatePlot(testComplete);
                }
            }
            // A completed test-builder run is archived here together with its time plot file,
            // because DataUpdate archives only quick and standard tests.
            if (testComplete && testData.TestType == Constants.ModuleID.TestBuilder)
            {
                testData.CurrentDate = DateTime.Now;
                DBInterface db = new DBInterface();
                PlotDataInterface.SavePlotToFile(testData, timePlotData);
                db.ArchiveCurrentData(testData);
            }

            tempList.Clear();

            UpdateStatus(false);

            CurrentStatus.Status = "Test stopped";
            Console.WriteLine("Test stopped");

            // reset Time plot reference
            timeElapsed = 0.0;
            // A zero lastCaptureTime makes the next Timer_Elapsed tick seed the capture clock
            // again from the current time.
            lastCaptureTime = 0.0;
            currentTime = 0.0;
        }


        /// <summary>
        /// Stores rawData as an application property and then saves all properties. Because it is
        /// async void, the caller cannot wait for it or catch its errors.
        /// </summary>
        private async void saveRawData()
        {
            ReadProperty.SetProperty("RawRheologyData", rawData);
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Runs once every captureInterval seconds and adds at most one sample. Each time point
        /// comes from the same cached sample until new device data replaces it.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // No device data has arrived since StartTest, so there is nothing to record.
            if (cachedProcessedData == null)
            {
                return;
            }

            if (rheologyTestType == "Quick Rheology Test" || rheologyTestType == "Standard Rheology Test" || rheologyTestType == "Last Saved Rheology")
            {
                currentTime = SecondsSinceEpoch();
                // On the first tick the clock is set one interval back, so the increment below
                // makes it equal to now. For example, with currentTime 1000 and an interval of
                // 0.5, it goes to 999.5 and then to 1000.
                if (lastCaptureTime == 0.0)
                {
                    lastCaptureTime = currentTime - captureInterval;
                    initialStartTimeEpoch = currentTime;
                }
                lastCaptureTime += captureInterval;
                // The x value counts ticks, not wall-clock time. Four ticks at 0.5 s give the
                // points 0, 0.5, 1.0 and 1.5, even if a tick comes late.
                timePlotData.Add(new ManualPlot(timeElapsed, cachedProcessedData.RPM, cachedProcessedData.DR, cachedProcessedData.SampleTemp));
                timeElapsed += captureInterval;
            }
            else
            {
                // currentStep can equal testSteps.Count after the last step, until StopTest stops
                // the timer; a tick at that moment records nothing.
                if (currentStep < testSteps.Count && testSteps[currentStep].Capturing)
                {
                    // The first capturing tick fixes the test start, and totalElapsedSec is
                    // measured from that moment.
                    if (testStartTime == -1.0)
                    {
                        testStartTime = DateTime.Now.ToOADate();
                    }
                    currentTime = SecondsSinceEpoch();
                    totalElapsedSec = 86400.0 * (DateTime.Now.ToOADate() - testStartTime);
                    if (lastCaptureTime == 0.0)
                    {
                        lastCaptureTime = currentTime - captureInterval;
                    }
                    lastCaptureTime += captureInterval;
                    timePlotData.Add(new ManualPlot(timeElapsed, cachedProcessedData.RPM, cachedProcessedData.DR, cachedProcessedData.SampleTemp));
                    // In these test types the point is also drawn at once, with its temperature
                    // converted to the unit the user has chosen.
                    ctrlSkiaPlot.AddData(timeElapsed, cachedProcessedData.RPM, cachedProcessedData.DR, TemperatureInterface.getTempUnitPreference(cachedProcessedData.SampleTemp));
                    timeElapsed += captureInterval;
                }
            }

            if (m900 != null && m900.IsConnected)
            {
                // Switching the enabled state on every tick makes the connect icon blink while the
                // device is connected.
                connectImage.ButtonEnabled = !connectImage.ButtonEnabled;
            }
        }

        /// <summary>
        /// Fills fittedData and the fitted curve (fittedRPM, fittedDial). Model 0 passes the six
        /// readings to SetRheology, 1 uses the power-law fit, 2 the Bingham plastic fit and 3
        /// HBFit. It matches cbModel's index, and any other value runs no fit.
        /// </summary>
        private void FitData(int Model = 0)
        {
            Calculations calculations = new Calculations();
            if (rheologyTestType == "Continuous Rheology Test")
            {
                List<double> rpm = new List<double>();
                List<double> r = new List<double>();
                foreach (KeyValuePair<double, double> kvp in plotData)
                {
                    rpm.Add(kvp.Key);
                    r.Add(kvp.Value);
                }
                double[] d = calculations.ContinuousRheologyFit(rpm.ToArray(), r.ToArray());
                rheology.R600 = d[0];
                rheology.R300 = d[1];
                rheology.R200 = d[2];
                rheology.R100 = d[3];
                rheology.R6 = d[4];
                rheology.R3 = d[5];
            }
            if (Model == 0)
            {
                calculations.SetRheology(rheology.R600, rheology.R300, rheology.R200, rheology.R100, rheology.R6, rheology.R3);
            }
            else if (Model == 1)
            {
                calculations.PowerLawFit(rheology);
            }
            else if (Model == 2)
            {
                calculations.BinghamPlasticFit(rheology);
            }
            else if (Model == 3)
            {
                calculations.HBFit(rheology);
            }

            // All of these values come from the Calculations instance, so the chosen model decides
            // every value that saveData stores later.
            fittedData.R600 = calculations.TestData.Rheology.R600;
            fittedData.R300 = calculations.TestData.Rheology.R300;
            fittedData.R200 = calculations.TestData.Rheology.R200;
            fittedData.R100 = calculations.TestData.Rheology.R100;
            fittedData.R6 = calculations.TestData.Rheology.R6;
            fittedData.R3 = calculations.TestData.Rheology.R3;
            fittedData.PV = calculations.TestData.Rheology.PV;
            fittedData.YP = calculations.TestData.Rheology.YP;
            fittedData.LSYP = calculations.TestData.Rheology.LSYP;
            fittedData.MPLN = calculations.TestData.Rheology.MPLN;
            fittedData.MPLK = calculations.TestData.Rheology.MPLK;
            fittedData.MPLTy = calculations.TestData.Rheology.MPLTy;
            // This builds 20 speeds in a geometric series from 3 to 600 RPM. The ratio is
            // 200^(1/19), about 1.32, so i = 1 gives about 3.96 and i = 19 gives 3 × 200 = 600.
            double q = 200.0;
            double ratio = Math.Pow(q, 1.0 / 19);
            fittedRPM = new List<double>();
            fittedDial = new List<double>();
            for (int i = 0; i < 20; i++)
            {
                double RPM = 3.0 * Math.Pow(ratio, i);
                // Each point is MPLTy + MPLK × (1.703 × RPM)^MPLN; at 600 RPM the base becomes
                // 1021.8. For model 3 the value is then divided by 1.067.
                double mpl = fittedData.MPLTy + fittedData.MPLK * Math.Pow(1.703 * RPM, fittedData.MPLN);
                fittedRPM.Add(RPM);
                if (Model == 3)
                {
                    fittedDial.Add(mpl / 1.067);
                }
                else
                {
                    fittedDial.Add(mpl);
                }
            }
        }

        /// <summary>
        /// Copies the measured readings and gels from rheology and the model parameters from
        /// fittedData into testData. FitData must run first; otherwise the parameters copied are
        /// from an earlier fit.
        /// </summary>
        private void saveData()
        {
            testData.Rheology.Temperature = rheology.Temperature;

            testData.Rheology.R600 = rheology.R600;
            testData.Rheology.R300 = rheology.R300;
            testData.Rheology.R200 = rheology.R200;
            testData.Rheology.R100 = rheology.R100;
            testData.Rheology.R6 = rheology.R6;
            testData.Rheology.R3 = rheology.R3;
            testData.Rheology.Gel10Sec = rheology.Gel10Sec;
            testData.Rheology.Gel10Min = rheology.Gel10Min;
            testData.Rheology.Gel30Min = rheology.Gel30Min;

            testData.Rheology.PV = fittedData.PV;
            testData.Rheology.YP = fittedData.YP;
            testData.Rheology.LSYP = fittedData.LSYP;
            testData.Rheology.MPLN = fittedData.MPLN;
            testData.Rheology.MPLK = fittedData.MPLK;
            testData.Rheology.MPLTy = fittedData.MPLTy;
        }

        /// <summary>
        /// Sets up the page for the current test type and replays any stored time plot. It also
        /// reads the capture interval that StartTest uses.
        /// </summary>
        private void setDisplay()
        {
            if (testData.PlotDataFile != null)
            {
                // A stored plot file replaces timePlotData, and each point is replayed with its
                // temperature converted to the user's unit.
                timePlotData = PlotDataInterface.GetPlotFromFile(testData.PlotDataFile);
            }
            ctrlSkiaPlot.ClearPlot();
            if (timePlotData != null)
            {
                foreach (ManualPlot point in timePlotData)
                {
                    ctrlSkiaPlot.AddData(point.TimeStamp, point.RPM, point.DialReading, TemperatureInterface.getTempUnitPreference(point.SampleTemp));
                }
            }
            else
            {
                // An empty list lets Timer_Elapsed and the save calls add to timePlotData without
                // a null check.
                timePlotData = new List<ManualPlot>();
            }
            lblTempText.Text = OptionsInterface.tempUnit.Equals("Celsius")?"T (°C)":"T (°F)";
            if (testType == Constants.ModuleID.TestBuilder)
            {
                lblTestType.Text = "Test Builder - " + rheologyTestType;
                stackTestInfoB.IsVisible = true;
                // The steps are looked up by rheologyTestType, and the x axis is first set to the
                // sum of their durations.
                List<TestBuilderStep> builder = TestBuilderDatabase.Instance().GetItem(rheologyTestType);
                if (builder.Count > 0)
                {
                    double xAxisMax = builder.Sum(x => x.Duration);
                    ctrlSkiaPlot.SetTitles("Time (s)", "Temp " + (OptionsInterface.tempUnit.Equals("Celsius") ? "(°C)" : "(°F)"), "Dial Reading", "RPM");
                    ctrlSkiaPlot.TimeBasedPlot = true;
                    ctrlSkiaPlot.SharedPlot = true;
                    ctrlSkiaPlot.SetXAxisScale(0.0, xAxisMax, 100.0);
                    ctrlSkiaPlot.SetY1AxisScale(0.0, 300.0, 10.0);
                    ctrlSkiaPlot.SetY2AxisScale(0.0, 600.0, 10.0);
                    ctrlSkiaPlot.SetY3AxisScale(OptionsInterface.tempUnit.Equals("Celsius") ? 20 : 65, OptionsInterface.tempUnit.Equals("Celsius") ? 25 : 75, 10.0);
                    if (timePlotData != null && timePlotData.Count > 0)
                    {
                        double xMin = Math.Min(0.0, timePlotData.Min(point => point.TimeStamp));
                        double xMax = Math.Ceiling(timePlotData.Max(point => point.TimeStamp));
                        // This rounds the largest time up to a multiple of 10, and to at least 10.
                        // For 47.2 it goes to 48, then ceil(3.8) = 4, then 40 + 10 = 50. A value
                        // of 3 gives ceil(-0.7) = 0, so the result is 10.
                        xMax = Math.Ceiling((xMax-10.0)/10.0) * 10.0 + 10.0;
                        ctrlSkiaPlot.SetXAxisScale(xMin, xMax, 100.0);
                        ctrlSkiaPlot.AdjustGraphBounds();
                    }
                }
            }
            else if (rheologyTestType == "Continuous Rheology Test")
            {
                lblTestType.Text = "Continuous Rheology Test";
                ctrlSkiaPlot.SetTitles("Time (s)", "Temp " + (OptionsInterface.tempUnit.Equals("Celsius") ? "(°C)" : "(°F)"), "Dial Reading", "RPM");
                // The input frame is shown only when a live test can run, not when archived
                // results are being viewed.
                if (!testingDisabled)
                {
                    frameContinuousInput.IsVisible = true;
                }
                stackTestInfoA.IsVisible = true;
                ctrlSkiaPlot.TimeBasedPlot = true;
                ctrlSkiaPlot.SharedPlot = true;
                // The stored readings are copied into rheology so that fitting and display use the
                // saved values of the test.
                rheology.R600 = testData.Rheology.R600;
                rheology.R300 = testData.Rheology.R300;
                rheology.R200 = testData.Rheology.R200;
                rheology.R100 = testData.Rheology.R100;
                rheology.R6 = testData.Rheology.R6;
                rheology.R3 = testData.Rheology.R3;
                if (timePlotData != null)
                {
                    ctrlSkiaPlot.SetY1AxisScale(0.0, 300.0, 10.0);
                    ctrlSkiaPlot.SetY2AxisScale(0.0, 600.0, 10.0);
                    ctrlSkiaPlot.SetY3AxisScale(OptionsInterface.tempUnit.Equals("Celsius") ? 20 : 65, OptionsInterface.tempUnit.Equals("Celsius") ? 25 : 75, 10.0);
                    if (timePlotData.Count > 0)
                    {
                        double xMin = Math.Min(0.0, timePlotData.Min(point => point.TimeStamp));
                        double xMax = Math.Ceiling(timePlotData.Max(point => point.TimeStamp));
                        xMax = Math.Ceiling((xMax - 10.0) / 10.0) * 10.0 + 10.0;
                        ctrlSkiaPlot.SetXAxisScale(xMin, xMax, 100.0);
                        ctrlSkiaPlot.AdjustGraphBounds();
                    }
                }
            }
            else if (rheologyTestType == "Standard Rheology Test")
            {
                lblTestType.Text = "Standard Rheology Test";
                // Quick and standard tests plot dial reading against RPM instead of against time,
                // and they show the graph buttons.
                ctrlSkiaPlot.SetTitles("RPM", "Dial Reading", "", "");
                ctrlSkiaPlot.TimeBasedPlot = false;
                stackTestInfoA.IsVisible = true;
                layoutGraphButtons.IsVisible = true;
            }

            else if (rheologyTestType == "Quick Rheology Test")
            {
                lblTestType.Text = "Quick Rheology Test";
                ctrlSkiaPlot.SetTitles("RPM", "Dial Reading", "", "");
                ctrlSkiaPlot.TimeBasedPlot = false;
                stackTestInfoA.IsVisible = true;
                layoutGraphButtons.IsVisible = true;
            }

            // Viewing archived results keeps play and stop disabled, whatever the test type.
            if (testingDisabled)
            {
                playImage.ButtonEnabled = false;
                stopImage.ButtonEnabled = false;
            }

            if (ctrlSkiaPlot.TimeBasedPlot)
            {
                // The model picker applies only to RPM-versus-dial plots, so it is hidden when the
                // plot is time-based.
                frameRheologyModel.IsVisible = false;
            }

            // A missing, invalid or non-positive DAQRate keeps captureInterval as it is (0.5 s at
            // first), so the timer never gets a zero interval.
            if (double.TryParse(ReadProperty.ReadString(ReadProperty.GetProperty("DAQRate", captureInterval)), out double daqRate) && daqRate > 0)
                captureInterval = daqRate;
        }

        /// <summary>
        /// plotData is copied into arrays on the calling thread, and the drawing is then posted to
        /// the main thread. The fitted curve is added before the measured points, and only when it
        /// is requested and both of its lists exist.
        /// </summary>
        private void updatePlot(bool PlotFittedData = false)
        {
            List<double> dials = new List<double>();
            List<double> rpms = new List<double>();
            foreach (KeyValuePair<double, double> kvp in plotData)
            {
                rpms.Add(kvp.Key);
                dials.Add(kvp.Value);
            }

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (fittedRPM != null && fittedDial != null && PlotFittedData)
                {
                    ctrlSkiaPlot.AddFittedData(fittedRPM.ToArray(), fittedDial.ToArray());
                }
                ctrlSkiaPlot.AddData(rpms.ToArray(), dials.ToArray());
            });
        }

        private byte[] captureScreen()
        {
            // Asks the platform service registered with DependencyService for a screenshot and
            // returns it as bytes.
            return DependencyService.Get<IScreenshotService>().Capture();
        }

        private void ToggleAxis(int WhichAxis)
        {
        }

        private void isLogX_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Either switch sets both axes from the current state of both toggles, so the X and Y
            // log settings always change together.
            if (!(sender is Switch))
                return;

            ctrlSkiaPlot.SetAxisType(isLogX.IsToggled, isLogY.IsToggled);
        }

        private void isLogY_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!(sender is Switch))
                return;

            ctrlSkiaPlot.SetAxisType(isLogX.IsToggled, isLogY.IsToggled);
        }

        private void cbModel_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An index of -1 means nothing is selected. Any other index is used as FitData's model
            // number, and the plot is then drawn again with the new curve.
            if (cbModel.SelectedIndex > -1)
            {
                FitData(cbModel.SelectedIndex);
                updatePlot(true);
            }
        }

        private async void imgPrevious_Clicked(object sender, System.EventArgs e)
        {
            // A running test is stopped through the stop button's handler before the page is left.
            if (m900 != null)
            {
                imgStop_Clicked(sender, e);
            }
            // The previous page depends on the mode: archive viewing goes to RheologyTest, test
            // builder goes to TestBuilder, and every other mode goes to setup.
            if (testingDisabled)
            {
                await Navigation.PushAsync(new RheologyTest(testType), false);
            }
            else if (testType == Constants.ModuleID.TestBuilder)
            {
                await Navigation.PushAsync(new TestBuilder(testType, Constants.ModuleID.TestBuilder), false);
            }
            else
            {
                await Navigation.PushAsync(new RheologySetup(testType, rheologyTestType, false), false);
            }
        }

        private async void imgNext_Clicked(object sender, System.EventArgs e)
        {
            if (ctrlSkiaPlot == null)
            {
                return;
            }
            if (m900 != null)
            {
                imgStop_Clicked(sender, e);
            }
            // Except for the test builder, the type of the saved data decides the next page, so a
            // hydraulics run can lead to HydraulicsResult.
            if (testType != Constants.ModuleID.TestBuilder)
            {
                testType = testData.TestType;
            }

            // This depends on the numeric order of ModuleID: every type up to QuickRheology goes
            // to the archive page with timePlotData.
            if(testType <= Constants.ModuleID.QuickRheology)
            {
                await Navigation.PushAsync(new ArchivePage(testType, rheologyTestType, timePlotData), false);
            }
            else if (testType == Constants.ModuleID.LastRheology)
            {
                await Navigation.PushAsync(new ArchivePage(testType, rheologyTestType, timePlotData), false);
            }
            else if (ctrlSkiaPlot.SharedPlot)
            {
                await Navigation.PushAsync(new ArchivePage(testType, rheologyTestType, timePlotData), false);
            }
            else
            {
                await Navigation.PushAsync(new HydraulicsResult(testType, rheologyTestType, testingDisabled), false);
            }
        }

        private void imgHelp_Clicked(object sender, System.EventArgs e)
        {
            string helpString = HelpFile.GetHelp("RHEOLOGYRESULT");
            // A paragraph for the test type is added only when the base help text exists; other
            // test types get only the base text.
            if (!string.IsNullOrEmpty(helpString))
            {
                switch (testType)
                {
                    case Constants.ModuleID.StandardRheology:
                        helpString += "\n\nThe standard rheology will perform gel tests after the initial RPM readings. The gel test selection can be made in the previous page.";
                        break;
                    case Constants.ModuleID.QuickRheology:
                        helpString += "\n\nThe quick rheology will only perform the initial RPM readings. No gel tests are performed.";
                        break;
                    case Constants.ModuleID.ContinuousRheology:
                        helpString += "\n\nThe continuous rheology will perform an RPM sweep and record its sensor readings. Only the raw CSV data is generated to be emailed.";
                        break;
                    case Constants.ModuleID.TestBuilder:
                        helpString += "\n\nThe test builder will perform a custom test and record its sensor readings. Only the raw CSV data is generated to be emailed.";
                        break;
                    case Constants.ModuleID.Hydraulics:
                        helpString += "\n\nThe hydraulics will perform a DR vs RPM test and adjust it based on hydraulic inputs.";
                        break;
                }
                DisplayAlert("About", helpString, "Close");
            }
        }


        private async void imgLogo_Clicked(object sender, EventArgs e)
        {
            // The test is stopped before going home, so the device does not keep turning once this
            // page is gone.
            if (m900 != null)
            {
                imgStop_Clicked(sender, e);
            }
            await Navigation.PushAsync(new HomePage(), false);
        }

        /// <summary>
        /// Only test-builder runs update CurrentStatus. Connection is always updated, and the step
        /// fields only when testActive is true and the step index is still valid.
        /// </summary>
        private void UpdateStatus(bool testActive)
        {
            if (testType != Constants.ModuleID.TestBuilder)
            {
                return;
            }
            if (m900 != null)
            {
                CurrentStatus.Connection = m900.IsConnected ? "ONLINE" : "OFFLINE";
            }
            else
            {
                CurrentStatus.Connection = "OFFLINE";
            }
            if (!testActive)
            {
                return;
            }
            CurrentStatus.TargetTemp = TemperatureInterface.getTempUnitPreference(targetTemp.ToString("F1"));
            // After the last step currentStep equals testSteps.Count, so the step fields keep
            // their last values.
            if (testSteps == null || currentStep >= testSteps.Count)
            {
                return;
            }
            TestStep step = testSteps[currentStep];
            CurrentStatus.Capturing = step.Capturing ? "True" : "False";
            CurrentStatus.Step = (currentStep + 1).ToString();
            switch (testBuilderState)
            {
                case Constants.TestBuilderStates.Initial:
                    CurrentStatus.Status = "Initial step setup";
                    break;
                case Constants.TestBuilderStates.TempCondition:
                    if(tempToleranceMode)
                        CurrentStatus.Status = "Wait until sensor temp reaches " + TemperatureInterface.getTempUnitPreference(step.Temperature.ToString()) + " or greatly exceeds.";
                    else
                        CurrentStatus.Status = "Wait until sensor temp stabilizes.";
                    break;
                case Constants.TestBuilderStates.RPMCondition:
                    CurrentStatus.Status = "Setting RPM to " + step.RPM.ToString();
                    break;
                case Constants.TestBuilderStates.RampCondition:
                    var rampSec = 86400.0 * (currentTime - stepStartTime);
                    // The remaining seconds are floor(RampTime - elapsed), with a minimum of 0.
                    // For example, RampTime 60 with 12.4 s elapsed shows 47.
                    CurrentStatus.Status = "Ramp temp to target of " + TemperatureInterface.getTempUnitPreference(step.Temperature.ToString()) + " in " + step.RampTime.ToString() + " s. (" + Math.Max(0, Math.Floor(step.RampTime - rampSec)).ToString() + ")";
                    break;
                case Constants.TestBuilderStates.TimeCondition:
                    var stepSec = 86400.0 * (currentTime - stepStartTime);
                    if (step.Capturing)
                    {
                        CurrentStatus.Status = "Capturing data for duration of " + step.Duration.ToString() + " s. (" + Math.Max(0, Math.Floor(step.Duration - stepSec)).ToString() + ")";
                    }
                    else
                    {
                        CurrentStatus.Status = "Holding state for duration of " + step.Duration.ToString() + " s. (" + Math.Max(0, Math.Floor(step.Duration - stepSec)).ToString() + ")";
                    }
                    break;
                case Constants.TestBuilderStates.Complete:
                    CurrentStatus.Status = "Step complete";
                    break;
                default:
                    CurrentStatus.Status = "UNKNOWN";
                    break;
            }
        }

        /// <summary>
        /// A negative step temperature means there is no temperature condition, so the check passes
        /// at once.
        /// </summary>
        private bool temperatureGood(ProcessedData ProcessedData, TestStep step)
        {
            if(step.Temperature < 0)
            {
                return true;
            }
            if (tempToleranceMode)
            {
                // In tolerance mode the check passes while the reading is strictly within
                // tempTolerance of the target. For example, a target of 50 with a tolerance of 0.5
                // passes at 50.3 but not at 50.5.
                if(Math.Abs(ProcessedData.SampleTemp - step.Temperature) < tempTolerance)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // In stability mode, calls add readings until the list holds 121. The next call
                // checks their spread without adding its own reading, so a result can come only
                // every 122 calls. Clearing the list in both cases starts a new window after a
                // failure.
                if (tempList.Count > 120)
                {
                    double maxTemp = tempList.Max();
                    double minTemp = tempList.Min();
                    tempList.Clear();
                    // A spread of up to 0.3 counts as stable. Readings from 25.0 to 25.2 (a spread
                    // of 0.2) pass; readings from 25.0 to 25.4 fail.
                    if (Math.Abs(maxTemp - minTemp) > 0.3)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    tempList.Add(ProcessedData.SampleTemp);
                    return false;
                }
            }
        }
    }
}
