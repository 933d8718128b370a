/*
 * Draws a chart with SkiaSharp and writes one-page PDF reports that embed the last drawn chart.
 * Callers store samples and axis settings in fields, and most of these calls end in UpdatePlot,
 * which invalidates the canvas so skCanvasView_PaintSurface redraws on the UI thread. That handler
 * picks one of three layouts, maps data to pixels through paired scale and inverse helpers, and
 * snapshots the result into graphBitmap. Touch events store a point and repaint, so the handler
 * can show the nearest sample's values. MainMutexLock is held around appends and around series
 * reads while painting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Phoneword.Data;
using Phoneword.Models;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Extensions = SkiaSharp.Views.Forms.Extensions;
using Rect = Xamarin.Forms.Rect;
using TouchTracking;

namespace Phoneword
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ctrlSkiaPlot : ContentView
    {
        /// <summary>
        /// Used only when SharedPlot is false, where true selects the two-band time layout and
        /// false the RPM-against-dial layout. The setter does not repaint, so a change first shows
        /// on the next UpdatePlot from some other call.
        /// </summary>
        public bool TimeBasedPlot { get { return timeBasedPlot; } set { timeBasedPlot = value; } }

        bool timeBasedPlot = true;

        /// <summary>
        /// When true, the paint handler draws the three-axis layout and widens plotLeft to 170 and
        /// rightGap to 100. AdjustGraphBounds also widens the Y ranges from the whole series only
        /// while this is set. The setter does not repaint.
        /// </summary>
        public bool SharedPlot { get { return sharedPlot; } set { sharedPlot = value; } }

        bool sharedPlot = false;

        /// <summary>
        /// Unlike the other two flags, setting this one queues a repaint through UpdatePlot.
        /// </summary>
        public bool DarkTheme { get { return darkTheme; } set { darkTheme = value; UpdatePlot(); } }

        bool darkTheme = false;

        TouchTrackingPoint previousPoint;

        /// <summary>
        /// Pixel margins of the plot window inside the canvas. The paint handler reassigns rightGap
        /// and plotLeft at the start of every paint from SharedPlot, so only plotTop and bottomGap
        /// keep these starting values.
        /// </summary>
        double rightGap = 20;

        double bottomGap = 80;

        double plotTop = 30;

        double plotLeft = 100;

        /// <summary>
        /// X range and tick step in data units. The time-based and shared layouts map minX..maxX
        /// linearly onto the plot width through GetScaledTime and GetTime. The RPM layout
        /// overwrites all three in setAxisScales on each paint, so setter values do not survive
        /// there.
        /// </summary>
        double minX;

        double maxX = 600;

        double incrX = 100;

        /// <summary>
        /// Y1 is the dial axis. GetScaledDial and GetDial map minY1..maxY1 to pixels, either
        /// linearly or in log10 when isLogY is set. All three layouts use these two helpers.
        /// </summary>
        double minY1;

        double maxY1 = 100;

        double incrY1 = 10;

        /// <summary>
        /// Y2 is the RPM axis on the vertical side, mapped by GetScaledRPMY and GetRPMY. It is used
        /// by the time-based and shared layouts. The RPM layout places RPM horizontally with the X
        /// range instead.
        /// </summary>
        double minY2;

        double maxY2 = 100;

        double incrY2 = 10;

        /// <summary>
        /// Y3 is the temperature range, drawn only by the shared layout through GetScaledTemp and
        /// GetTemp. AddData widens it in both directions, so it can go below zero.
        /// </summary>
        double minY3;

        double maxY3 = 100;

        double incrY3 = 10;

        /// <summary>
        /// Axis titles. In the time-based layout titleY2 labels the upper RPM band and titleY1 the
        /// lower dial band. In the shared layout titleY1 is drawn in salmon beside the temperature
        /// labels, titleY3 in blue beside the RPM labels, and titleY2 in green on the right.
        /// </summary>
        string titleX = string.Empty;

        string titleY1 = string.Empty;

        string titleY2 = string.Empty;

        string titleY3 = string.Empty;

        /// <summary>
        /// These are recreated at the start of every paint and then recoloured and resized in place
        /// as the handler moves from grid to titles to data to readout. Each draw call therefore
        /// uses whatever settings were applied last before it.
        /// </summary>
        SKPaint strokePaint;

        SKPaint fillPaint;

        SKPaint textPaint;


        /// <summary>
        /// These are parallel series. AddData(double, double, double, double) appends one entry to
        /// each of these four lists, so index i of each describes the same sample. The time-based
        /// drawing loops rely on that equal length.
        /// </summary>
        List<double> times;

        List<double> rpms;

        List<double> dials;

        List<double> temps;

        /// <summary>
        /// The fitted curve, drawn as a grey line only in the RPM layout. fittedRPMS[i] pairs with
        /// fittedDials[i], and the drawing loop indexes fittedDials by fittedRPMS positions.
        /// </summary>
        List<double> fittedRPMS;

        List<double> fittedDials;

        /// <summary>
        /// MainMutexLock guards the series lists between the thread that appends samples and the
        /// paint and lookup code. InvalidateMutexLock serializes InvalidateSurface inside the
        /// actions that UpdatePlot posts to the main thread.
        /// </summary>
        readonly object MainMutexLock = new object();
        readonly object InvalidateMutexLock = new object();

        /// <summary>
        /// A value of -1 means no finger is down and no readout is drawn. Otherwise it holds the id
        /// from the Pressed event, and only Moved events with that id update touchPoint.
        /// </summary>
        long touchId;

        /// <summary>
        /// Touch position in view units, as reported by the touch effect. ConvertToPixel rescales
        /// it to canvas pixels before any plot math uses it.
        /// </summary>
        TouchTrackingPoint touchPoint;

        /// <summary>
        /// These change only through SetAxisType. setAxisScales and the RPM-X and dial helpers read
        /// them. Because GetScaledDial and GetDial serve every layout, isLogY also affects dial
        /// placement in the time-based and shared layouts.
        /// </summary>
        private bool isLogX;

        private bool isLogY;

        /// <summary>
        /// Each export method reloads this from the database before drawing the report.
        /// </summary>
        private TestData testData;

        /// <summary>
        /// Holds the last painted surface, encoded to PNG and decoded back into a bitmap. The paint
        /// handler disposes the previous bitmap before replacing it, and the exports draw it into
        /// the PDF.
        /// </summary>
        SKBitmap graphBitmap;

        public ctrlSkiaPlot()
        {
            // This must run before UpdatePlot below, because UpdatePlot uses skCanvasView, which
            // the XAML load creates.
            InitializeComponent();
            // All six lists start empty rather than null. This lets AddData append at once and
            // lets the paint handler test Count without a null check for times.
            times = new List<double>();
            rpms = new List<double>();
            dials = new List<double>();
            temps = new List<double>();
            fittedDials = new List<double>();
            fittedRPMS = new List<double>();
            touchId = -1;
            UpdatePlot();
        }

        /// <summary>
        /// Only posts work to the main thread and returns at once, so it can be called from a data
        /// thread. The redraw itself happens later in skCanvasView_PaintSurface. Several calls
        /// before that paint can still fold into one redraw.
        /// </summary>
        public void UpdatePlot()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lock(InvalidateMutexLock)
                {
                    skCanvasView.InvalidateSurface();
                }
            });
        }

        /// <summary>
        /// Empties every series and restores the starting axis ranges: X 0..600 in steps of 100,
        /// and each Y axis 0..100 in steps of 10. It leaves titles, log flags and touch state as
        /// they are, then repaints.
        /// </summary>
        public void ClearPlot()
        {
            rpms.Clear();
            dials.Clear();
            temps.Clear();
            times.Clear();
            fittedDials.Clear();
            fittedRPMS.Clear();
            minX = 0;
            maxX = 600;
            incrX = 100;
            minY1 = 0;
            maxY1 = 100;
            incrY1 = 10;
            minY2 = 0;
            maxY2 = 100;
            incrY2 = 10;
            minY3 = 0;
            maxY3 = 100;
            incrY3 = 10;
            UpdatePlot();
        }

        /// <summary>
        /// Stores the titles only. No repaint is queued, so they appear on the next paint that some
        /// other call triggers.
        /// </summary>
        public void SetTitles(string TitleX, string TitleY1, string TitleY2 = "", string TitleY3 = "")
        {
            titleX = TitleX;
            titleY1 = TitleY1; 
            titleY2 = TitleY2; 
            titleY3 = TitleY3;
        }

        /// <summary>
        /// The time-based and shared layouts keep these values until AddData raises maxX. The RPM
        /// layout replaces them in setAxisScales before drawing.
        /// </summary>
        public void SetXAxisScale(double MinValue, double MaxValue, double Increment = 100)
        {
            minX = MinValue;
            maxX = MaxValue;
            incrX = Increment;
            UpdatePlot();
        }

        /// <summary>
        /// In the time-based layout, the next AddData resets minY1 to 0 and replaces incrY1 with
        /// its own step. The RPM layout recomputes this axis on every paint.
        /// </summary>
        public void SetY1AxisScale(double MinValue, double MaxValue, double Increment = 10)
        {
            minY1 = MinValue;
            maxY1 = MaxValue;
            incrY1 = Increment;
            UpdatePlot();
        }

        /// <summary>
        /// AddData later pins minY2 to 0 and sets incrY2 to 10 or 100 from maxY2, so a step set
        /// here lasts only until the next sample.
        /// </summary>
        public void SetY2AxisScale(double MinValue, double MaxValue, double Increment = 10)
        {
            minY2 = MinValue;
            maxY2 = MaxValue;
            incrY2 = Increment;
            UpdatePlot();
        }

        /// <summary>
        /// AddData only widens this range afterwards, so a minimum or maximum set here stays unless
        /// a sample falls outside it.
        /// </summary>
        public void SetY3AxisScale(double MinValue, double MaxValue, double Increment = 10)
        {
            minY3 = MinValue;
            maxY3 = MaxValue;
            incrY3 = Increment;
            UpdatePlot();
        }

        /// <summary>
        /// Appends one sample under the lock, then grows the axis ranges outside it. Temp defaults
        /// to -1, and that default also pulls minY3 down to -1 or lower, because the temperature
        /// range follows every value passed in.
        /// </summary>
        public void AddData(double Time, double RPM, double Dial, double Temp = -1)
        {
            lock (MainMutexLock)
            {
                times.Add(Time);
                rpms.Add(RPM);
                dials.Add(Dial);
                temps.Add(Temp);
            }

            //Reset lower boundaries
            minY1 = 0;
            // Dial and RPM ranges start at 0 and only ratchet upward. Each maximum becomes the
            // largest value seen since the last ClearPlot or axis setter call.
            maxY1 = Math.Max(maxY1, Dial);
            minY2 = 0;
            maxY2 = Math.Max(maxY2, RPM);
            // Temperature is the one range that can grow downward as well as upward.
            minY3 = Math.Min(minY3, Temp);
            maxY3 = Math.Max(maxY3, Temp);
            // This pads the ranges in shared mode from the full lists and does nothing otherwise.
            // Its padded values are then rounded by the steps below.
            AdjustGraphBounds();

            maxX = Math.Max(maxX, Time);
            // Rounds the time axis up to a multiple of 10. A sample at time 432 makes maxX 440,
            // and a value already at 440 stays 440.
            maxX = 10 * Math.Ceiling(maxX / 10);

            // Picks the dial tick step from the axis maximum: 10 up to 100, 20 above 100 up to
            // 200, and 50 beyond that.
            if (maxY1 <= 100)
            {
                incrY1 = 10;
            }
            else if (maxY1 > 100 && maxY1 <= 200)
            {
                incrY1 = 20;
            }
            else
            {
                incrY1 = 50;
            }
            // Rounds maxY1 up to a whole number of steps. Example: a maximum of 137 gets step 20,
            // and Truncate(6.85) * 20 = 120. Since 120 is below 137, one step is added, giving
            // 140. An exact 140 is left unchanged.
            double intMaxY1 = incrY1 * Math.Truncate(maxY1 / incrY1);
            if (intMaxY1 < maxY1)
            {
                intMaxY1 = intMaxY1 + incrY1;
            }

            maxY1 = intMaxY1;

            // maxY2 is not rounded, so the time layout's band count (maxY2 - minY2) / incrY2 is
            // truncated. With maxY2 650 and step 100 there are 6 bands, each labelled in steps of
            // about 108 via GetRPMY.
            if (maxY2 <= 100)
            {
                incrY2 = 10;
            }
            else
            {
                incrY2 = 100;
            }
            UpdatePlot();
        }

        /// <summary>
        /// Widens the ranges from whole series, and only in shared mode. Temperature gets 5 units
        /// of room below the floored minimum and above the ceilinged maximum. Dial and RPM maxima
        /// are rounded up to multiples of 5. Example: a dial maximum of 47.2 gives Ceiling(9.44) *
        /// 5 = 50. Min and Max throw on empty lists, so this relies on AddData having appended
        /// first.
        /// </summary>
        public void AdjustGraphBounds()
        {
            if (SharedPlot)
            {
                lock (MainMutexLock)
                {
                    // Shared mode keeps the dial and RPM axes starting from zero.
                    minY1 = 0; minY2 = 0;
                    minY3 = Math.Min(minY3, Math.Floor(temps.Min()) - 5);
                    maxY1 = Math.Max(maxY1, Math.Ceiling(dials.Max() / 5.0) * 5.0);
                    maxY2 = Math.Max(maxY2, Math.Ceiling(rpms.Max() / 5.0) * 5.0);
                    maxY3 = Math.Max(maxY3, Math.Ceiling(temps.Max()) + 5);
                }
            }
        }

        /// <summary>
        /// Replaces the RPM and dial series with copies of the arrays and leaves times and temps as
        /// they are. The RPM-against-dial layout is the one that reads rpms and dials without
        /// pairing them with times. The two arrays should be the same length, because that layout
        /// indexes dials by rpms positions.
        /// </summary>
        public void AddData(double[] RPM, double[] Dial)
        {
            rpms = RPM.ToList();
            dials = Dial.ToList();
            UpdatePlot();
        }

        /// <summary>
        /// Replaces the fitted curve without queuing a repaint, so the curve shows on the next
        /// UpdatePlot. The arrays should match in length, since drawing and the touch lookup index
        /// fittedDials by fittedRPMS positions.
        /// </summary>
        public void AddFittedData(double[] RPM, double[] Dial)
        {
            fittedRPMS = RPM.ToList();
            fittedDials = Dial.ToList();
        }

        /// <summary>
        /// Repaints only when at least one flag actually changes, so repeating the current setting
        /// costs nothing.
        /// </summary>
        public void SetAxisType(bool LogX = false, bool LogY = false)
        {
            bool update = false;
            if(LogX != isLogX)
            {
                isLogX = LogX;
                update = true;
            }
            if (LogY != isLogY)
            {
                isLogY = LogY;
                update = true;
            }
            if(update)
            {
                UpdatePlot();
            }
        }

        /// <summary>
        /// Builds a single 850 by 1100 page named temp.pdf in the local application data folder. It
        /// uses the current test record, the chosen temperature and the last on-screen chart.
        /// plotData matters only when the stored rheology temperature is below 1. In that case the
        /// SampleTemp values are averaged for the temperature cell.
        /// </summary>
        public void ExportPDF(List<ManualPlot> plotData)
        {
            //Get the path to a directy that we are allowed to use
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            //Create a filename for our Gem
            DateTime now = DateTime.Now;
            // The file name is fixed, so every export from this class, including the calibration
            // and test-step reports, targets the same path.
            string path = Path.Combine(folder, "temp.pdf");

            //Our Paint
            SKPaint strokepaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.Black,
                StrokeWidth = 0,
                IsAntialias = true
            };

            //Our Paint
            SKPaint fillpaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = Color.FromRgb(220, 220, 220).ToSKColor()
            };

            //Our Paint
            SKPaint textpaint = new SKPaint
            {
                Style = SKPaintStyle.StrokeAndFill,
                Color = SKColors.Black,
                IsAntialias = true,
                TextSize = 35,
            };

            // The report values come from the database record rather than from the plotted series.
            // testData is reassigned here on every export.
            DBInterface dBInterface = new DBInterface();
            testData = dBInterface.GetCurrentData();
            Rheology rheology = testData.Rheology;

            // The assembly is needed to read the embedded logo image from the manifest resources.
            Assembly assembly = GetType().GetTypeInfo().Assembly;

            // All drawing happens on one page inside these nested using blocks, which dispose the
            // page canvas before the document.
            using (var document = SKDocument.CreatePdf(path))
            {
                // canvas for page 1
                using (var page1canvas = document.BeginPage(850, 1100))
                {
                    //Our Stream
                    double paintX = 100, paintY = 275;
                    // The logo is decoded from the embedded stream and scaled into a 100 by 70 box
                    // at the top left. The bitmap is disposed as soon as it is drawn.
                    using (var stream = assembly.GetManifestResourceStream("Phoneword.Resources.logo_lanrera2.png"))
                    {
                        var bmp = SKBitmap.Decode(stream);
                        var dest = new SKRect(100, 20, 200, 90);
                        page1canvas.DrawBitmap(bmp, dest);
                        bmp.Dispose();
                    }

                    //Draw text
                    textpaint.TextSize = 18;
                    // Right alignment at x 800 makes the titles end on the right margin. That
                    // margin matches the 100..800 content width that every table below uses.
                    textpaint.TextAlign = SKTextAlign.Right;
                    textpaint.FakeBoldText = false;
                    paintX = 100;
                    paintY = 275;
                    // Hydraulics records get a fixed heading. Every other test type gets the
                    // rheology heading with the device name.
                    if (testData.TestType == Constants.ModuleID.Hydraulics)
                    {
                        page1canvas.DrawText("Hydraulics Analysis Results", new SKPoint(800, 60), textpaint);
                    }
                    else
                    {
                        page1canvas.DrawText("Rheology Test Results - " + testData.DeviceName, new SKPoint(800, 60), textpaint);
                    }
                    // The creation stamp is the export time and is printed smaller under the
                    // title. The test's own time comes from CurrentDate further down.
                    textpaint.TextSize = 12;
                    page1canvas.DrawText("Created: " + DateTime.Now.ToString("MMM dd yyyy HH:mm:ss"), new SKPoint(800, 90), textpaint);
                    textpaint.TextAlign = SKTextAlign.Left;
                    //Draw Main Header Line
                    strokepaint.StrokeWidth = 2;
                    // The header rule is drawn 2 units thick from 100 to 800. The stroke width
                    // then returns to 0, a hairline, for every later table line.
                    page1canvas.DrawLine((float)paintX, 100, 800, 100, strokepaint);
                    strokepaint.StrokeWidth = 0;
                    // paintY acts as a vertical cursor, and each section below advances it by
                    // fixed amounts rather than by measured content.
                    paintY = 160;

                    //Meta data
                    page1canvas.DrawText("Test Date and Time: " + testData.CurrentDate.ToString("MMM dd yyyy HH:mm:ss"), new SKPoint(100, (float)paintY), textpaint);
                    page1canvas.DrawText("Comments: " + testData.RheologyComments, new SKPoint(100, (float)paintY + 25), textpaint);
                    // The two metadata lines sit 25 apart, and the cursor then moves 50 below the
                    // first of them.
                    paintY = paintY + 50;

                    //Data Input Text
                    page1canvas.DrawText("Test Data", new SKPoint((float)paintX, (float)paintY), textpaint);

                    //Data header
                    double[] columnWidths;
                    string[] stringsHeader;
                    string[] stringsData;

                    string tStringHeader;
                    double tStringData;
                    // A stored temperature below 1 is treated as absent. The value then comes from
                    // averaging SampleTemp over plotData and passing the average through
                    // getTempUnitPreference, or it is 0 when plotData is null or empty. Both
                    // branches pick the same header from the Celsius or Fahrenheit setting.
                    if (testData.Rheology.Temperature < 1)
                    {
                        tStringHeader = OptionsInterface.tempUnit.Equals("Celsius") ? "T (°C)" : "T (°F)";
                        if (plotData != null && plotData.Count > 0)
                        {
                            tStringData = Math.Round(TemperatureInterface.getTempUnitPreference(plotData.Average(item => item.SampleTemp)), 2);
                        }
                        else
                        {
                            tStringData = 0;
                        }
                    }
                    else
                    {
                        tStringHeader = OptionsInterface.tempUnit.Equals("Celsius") ? "T (°C)" : "T (°F)";
                        tStringData = Math.Round(TemperatureInterface.getTempUnitPreference(testData.Rheology.Temperature), 2);
                    }

                    // Ten columns: seven of 60 and three of 93, 699 in all, which fits inside the
                    // 700-wide box drawn below.
                    columnWidths = new double[] { 60, 60, 60, 60, 60, 60, 60, 93, 93, 93 };
                    stringsHeader = new string[] { tStringHeader, "R600 (DR)", "R300 (DR)", "R200 (DR)", "R100 (DR)", "R6 (DR)", "R3 (DR)", "Gel-10s (DR)", "Gel-10M (DR)", "Gel-30M (DR)" };
                    // Every cell uses the N1 format, one decimal place with group separators, so a
                    // reading of 42 prints as 42.0.
                    stringsData = new string[] { tStringData.ToString("N1"), rheology.R600.ToString("N1"), rheology.R300.ToString("N1"),
                        rheology.R200.ToString("N1"), rheology.R100.ToString("N1"), rheology.R6.ToString("N1"), rheology.R3.ToString("N1"),
                        rheology.Gel10Sec.ToString("N1"), rheology.Gel10Min.ToString("N1"), rheology.Gel30Min.ToString("N1") };

                    // This is the table pattern shared by every section: a grey band 25 high for
                    // headers, an outline 50 high, and a divider at +30. Header text sits at +20
                    // and data text at +45.
                    page1canvas.DrawRect((float)paintX, (float)paintY + 5, 700, 25, fillpaint);
                    page1canvas.DrawRect((float)paintX, (float)paintY + 5, 700, 50, strokepaint);
                    page1canvas.DrawLine((float)paintX, (float)paintY + 30, 800, (float)paintY + 30, strokepaint);
                    textpaint.TextAlign = SKTextAlign.Center;

                    //Paint data header
                    for (int i = 0; i < 10; i++)
                    {
                        // Each column draws its own left edge before the cursor advances. The
                        // outline's right side closes the last column.
                        page1canvas.DrawLine((float)paintX, (float)paintY + 5, (float)paintX, (float)paintY + 55, strokepaint);

                        textpaint.FakeBoldText = false;
                        page1canvas.DrawText(stringsHeader[i], new SKPoint((float)(paintX + 0.5 * columnWidths[i]), (float)paintY + 20), textpaint);

                        textpaint.FakeBoldText = false;
                        page1canvas.DrawText(stringsData[i], new SKPoint((float)(paintX + 0.5 * columnWidths[i]), (float)paintY + 45), textpaint);

                        // paintX walks across the row, so each column's text is centred half a
                        // width to the right of its left edge.
                        paintX = paintX + columnWidths[i];
                    }

                    //Change paint controls and move cursor
                    paintX = 100;
                    // The cursor returns to the left margin and moves 100 down, leaving space
                    // between the table and the next heading.
                    paintY = paintY + 100;
                    textpaint.TextAlign = SKTextAlign.Left;
                    textpaint.FakeBoldText = false;

                    //Test Results Text
                    page1canvas.DrawText("Test Results", new SKPoint(100, (float)paintY), textpaint);

                    //Data Header
                    columnWidths = new double[] { 100, 100, 100, 100, 150, 150 };
                    // Six columns: four of 100 and two of 150, 700 in all.
                    stringsHeader = new string[] { "PV", "YP", "LSYP", "MPLN", "MPLK", "MPLTy" };
                    // MPLN prints with three decimals (N3), and the other results print with one.
                    stringsData = new string[] { rheology.PV.ToString("N1"), rheology.YP.ToString("N1"), rheology.LSYP.ToString("N1"), rheology.MPLN.ToString("N3"), rheology.MPLK.ToString("N1"), rheology.MPLTy.ToString("N1") };

                    //Paing Data Header Box and Controls
                    page1canvas.DrawRect((float)paintX, (float)paintY + 5, 700, 25, fillpaint);
                    page1canvas.DrawRect((float)paintX, (float)paintY + 5, 700, 50, strokepaint);
                    page1canvas.DrawLine((float)paintX, (float)paintY + 30, 800, (float)paintY + 30, strokepaint);
                    textpaint.TextAlign = SKTextAlign.Center;
                    for (int i = 0; i < 6; i++)
                    {
                        page1canvas.DrawLine((float)paintX, (float)paintY + 5, (float)paintX, (float)paintY + 55, strokepaint);

                        textpaint.FakeBoldText = false;
                        page1canvas.DrawText(stringsHeader[i], new SKPoint((float)(paintX + 0.5 * columnWidths[i]), (float)paintY + 20), textpaint);

                        textpaint.FakeBoldText = false;
                        // Data text in this table sits at +50, five units lower than in the input
                        // table above.
                        page1canvas.DrawText(stringsData[i], new SKPoint((float)(paintX + 0.5 * columnWidths[i]), (float)paintY + 50), textpaint);

                        paintX = paintX + columnWidths[i];
                    }

                    //Pressure Loss Box for Hydraulics Test
                    if (testData.TestType == Constants.ModuleID.Hydraulics)
                    {
                        // Hydraulics reports add a pressure-loss table and two well-geometry
                        // tables. Each starts 100 below the previous block.
                        paintX = 100;

                        paintY = paintY + 100;
                        textpaint.TextAlign = SKTextAlign.Left;
                        textpaint.FakeBoldText = false;
                        page1canvas.DrawText("Pressure Loss Results", (float)paintX, (float)paintY, textpaint);

                        //Data Header
                        columnWidths = new double[] { 100, 100, 100, 100, 150, 150 };
                        stringsHeader = new string[] { "Total (psi)", "Ann (psi)", "Pipe (psi)", "Bit (psi)", "ECD @Shoe (lb/gal)", "ECD @TD (lb/gal)" };
                        // Pressure losses print as whole numbers (N0), and the two
                        // equivalent-density values print with two decimals (N2).
                        stringsData = new string[] { testData.TotalLoss.ToString("N0"), testData.AnnLoss.ToString("N0"), testData.PipeLoss.ToString("N0"), testData.BitLoss.ToString("N0"), testData.ECDCsg.ToString("N2"), testData.ECDTD.ToString("N2") };
                        page1canvas.DrawRect((float)paintX, (float)paintY + 5, 700, 25, fillpaint);
                        page1canvas.DrawRect((float)paintX, (float)paintY + 5, 700, 50, strokepaint);
                        page1canvas.DrawLine((float)paintX, (float)paintY + 30, 800, (float)paintY + 30, textpaint);
                        textpaint.TextAlign = SKTextAlign.Center;
                        for (int i = 0; i < 6; i++)
                        {
                            page1canvas.DrawLine((float)paintX, (float)paintY + 5, (float)paintX, (float)paintY + 55, textpaint);

                            textpaint.FakeBoldText = false;
                            page1canvas.DrawText(stringsHeader[i], (float)(paintX + 0.5 * columnWidths[i]), (float)paintY + 20, textpaint);

                            textpaint.FakeBoldText = false;
                            page1canvas.DrawText(stringsData[i], (float)(paintX + 0.5 * columnWidths[i]), (float)paintY + 45, textpaint);

                            paintX = paintX + columnWidths[i];
                        }

                        //Move cursor and change text controls
                        paintX = 100;
                        paintY = paintY + 100;
                        textpaint.FakeBoldText = false; textpaint.TextAlign = SKTextAlign.Left;

                        //Well Geometry Text
                        page1canvas.DrawText("Well Geometry", (float)paintX, (float)paintY, textpaint);

                        //Data Header
                        stringsHeader = new string[] { "Well Depth (ft)", "Casing Depth (ft)", "Bit Size (in)", "Kickoff Point (ft)", "Pipe OD (in)", "Density (lb/gal)" };
                        // Well geometry is a key/value table 200 wide with rows 20 apart. Labels
                        // are left-aligned at +2 and values right-aligned at +198, so each value
                        // ends at the box's right edge. Bitsize, PipeOD and Density use default
                        // ToString without a fixed format.
                        stringsData = new string[] { testData.WellDepth.ToString("N0"), testData.CasingDepth.ToString("N0"), testData.Bitsize.ToString(),
                            testData.KOP.ToString("N0"), testData.PipeOD.ToString(), testData.Density.ToString() };
                        for (int i = 0; i < 6; i++)
                        {
                            paintX = 100;

                            textpaint.FakeBoldText = false;
                            textpaint.TextAlign = SKTextAlign.Left;
                            page1canvas.DrawText(stringsHeader[i], (float)paintX + 2, (float)paintY + 20 + i * 20, textpaint);
                            textpaint.TextAlign = SKTextAlign.Right;
                            page1canvas.DrawText(stringsData[i], (float)paintX + 198, (float)paintY + 20 + i * 20, textpaint);
                            // Row separators fall at paintY + 5 + (i + 1) * 20. For i = 0 that is
                            // +25, and for i = 5 it is +125, where the 120-high outline below also
                            // ends.
                            page1canvas.DrawLine((float)paintX, (float)paintY + 5 + (i + 1) * 20, (float)paintX + 200, (float)paintY + 5 + (i + 1) * 20, strokepaint);
                        }
                        page1canvas.DrawRect((float)paintX, (float)paintY + 5, 200, 120, strokepaint);
                        // The vertical line at +100 separates the label half from the value half
                        // of the first geometry table.
                        page1canvas.DrawLine((float)paintX + 100, (float)paintY + 5, (float)paintX + 100, (float)paintY + 5 + 125, strokepaint);

                        //More Well Geometry
                        paintX = 500;

                        //Data Header
                        stringsHeader = new string[] { "Max Angle (°)", "Casing ID (in)", "Bit TFA (in²)", "Landing Depth (ft)", "Pipe ID (in)", "Flow Rate (gal/min)" };
                        // The second geometry table starts at x 500 and is 300 wide, so it reaches
                        // the 800 margin. Its values end at +298 and its divider sits at +150.
                        stringsData = new string[] { testData.MaxAngle.ToString("N0"), testData.CasingID.ToString(), testData.BitTFA.ToString(), testData.LandingDepth.ToString("N0"),
                            testData.PipeID.ToString(), testData.Flowrate.ToString() };
                        for (int i = 0; i < 6; i++)
                        {
                            textpaint.FakeBoldText = false;
                            textpaint.TextAlign = SKTextAlign.Left;
                            page1canvas.DrawText(stringsHeader[i], (float)paintX + 2, (float)paintY + 20 + i * 20, textpaint);
                            textpaint.TextAlign = SKTextAlign.Right;
                            page1canvas.DrawText(stringsData[i], (float)paintX + 298, (float)paintY + 20 + i * 20, textpaint);
                            page1canvas.DrawLine((float)paintX, (float)paintY + 5 + (i + 1) * 20, (float)paintX + 300, (float)paintY + 5 + (i + 1) * 20, strokepaint);
                        }
                        page1canvas.DrawRect((float)paintX, (float)paintY + 5, 300, 120, strokepaint);
                        page1canvas.DrawLine((float)paintX + 150, (float)paintY + 5, (float)paintX + 150, (float)paintY + 5 + 125, strokepaint);

                        // The cursor returns to the left margin once the hydraulics tables are
                        // done.
                        paintX = 100;
                    }

                    SKRect dest1;
                    // The chart goes in a box given as left, top, right, bottom. Hydraulics
                    // reports use a 450 by 330 box starting at (180, 680), below their extra
                    // tables. Other reports use 700 by 510 from (100, 500). DrawBitmap stretches
                    // the snapshot to fit the box.
                    if (testData.TestType == Constants.ModuleID.Hydraulics)
                    {
                        dest1 = new SKRect(180, 680, 630, 1010);
                    }
                    else
                    {
                        dest1 = new SKRect(100, 500, 800, 1010);
                    }
                    // graphBitmap is the image from the last on-screen paint; a plot that never
                    // painted leaves the chart out.
                    if (graphBitmap != null) page1canvas.DrawBitmap(graphBitmap, dest1);
                }
            }
        }

        /// <summary>
        /// Uses the same page setup, logo and header as ExportPDF and writes to the same temp.pdf.
        /// The body holds a parameters table and a four-speed calibration table with per-row and
        /// overall pass/fail, followed by the chart snapshot.
        /// </summary>
        public void ExportPDFCalibration()
        {
            //Get the path to a directy that we are allowed to use
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            //Create a filename for our Gem
            string path = Path.Combine(folder, "temp.pdf");

            //Our Paint
            SKPaint strokepaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.Black,
                StrokeWidth = 0,
                IsAntialias = true
            };

            //Our Paint
            SKPaint fillpaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = Color.FromRgb(220, 220, 220).ToSKColor()
            };

            //Our Paint
            SKPaint textpaint = new SKPaint
            {
                Style = SKPaintStyle.StrokeAndFill,
                Color = SKColors.Black,
                IsAntialias = true,
                TextSize = 35,
            };

            DBInterface dBInterface = new DBInterface();
            testData = dBInterface.GetCurrentData();
            // Calibration values come from the calibration part of the current record. The
            // rheology part is read as well, but the tables below draw from calibrationData.
            CalibrationData calibrationData = testData.CalibrationData;
            Rheology rheology = testData.Rheology;

            Assembly assembly = GetType().GetTypeInfo().Assembly;

            using (var document = SKDocument.CreatePdf(path))
            {
                // canvas for page 1
                using (var page1canvas = document.BeginPage(850, 1100))
                {
                    //Our Stream
                    double paintX = 100, paintY = 275;
                    using (var stream = assembly.GetManifestResourceStream("Phoneword.Resources.logo_lanrera2.png"))
                    {
                        var bmp = SKBitmap.Decode(stream);
                        var dest = new SKRect(100, 20, 200, 90);
                        page1canvas.DrawBitmap(bmp, dest);
                        bmp.Dispose();
                    }

                    //Draw text
                    textpaint.TextSize = 18;
                    textpaint.TextAlign = SKTextAlign.Right;
                    textpaint.FakeBoldText = false;
                    paintX = 100;
                    paintY = 275;
                    // The calibration heading does not depend on the test type, unlike the
                    // ExportPDF heading.
                    page1canvas.DrawText("Calibration Results - " + testData.DeviceName, new SKPoint(800, 60), textpaint);
                    textpaint.TextSize = 12;
                    page1canvas.DrawText("Created: " + DateTime.Now.ToString("MMM dd yyyy HH:mm:ss"), new SKPoint(800, 90), textpaint);
                    textpaint.TextAlign = SKTextAlign.Left;
                    //Draw Main Header Line
                    strokepaint.StrokeWidth = 2;
                    page1canvas.DrawLine((float)paintX, 100, 800, 100, strokepaint);
                    strokepaint.StrokeWidth = 0;
                    paintY = 160;

                    //Meta data
                    page1canvas.DrawText("Test Date and Time: " + testData.CurrentDate.ToString("MMM dd yyyy HH:mm:ss"), new SKPoint(100, (float)paintY), textpaint);
                    // Comments come from the calibration data rather than the rheology comments
                    // used by the other exports.
                    page1canvas.DrawText("Comments: " + calibrationData.CalibrationComments, new SKPoint(100, (float)paintY + 25), textpaint);
                    textpaint.FakeBoldText = false;
                    paintY = paintY + 50;

                    //Data Input Text
                    textpaint.FakeBoldText = false;
                    page1canvas.DrawText("Calibration Parameters", new SKPoint((float)paintX, (float)paintY), textpaint);

                    //Data Header
                    double[] columnWidths = new double[] { 140, 140, 140, 140, 140 };
                    // Five columns of 140 fill the 700-wide box.
                    string[] stringsHeader = new string[] { "Reference Visc (cP)", "Reference Temp (°C)", "Model", "Bob", "Spring" };
                    // The numbers use default ToString, so their decimals appear as stored. Bob
                    // and spring are strings that may be empty.
                    string[] stringsData = new string[] { calibrationData.CalibrationViscosity.ToString(), calibrationData.CalibrationTemperature.ToString(),
                        testData.DeviceName, calibrationData.CalibrationBob, calibrationData.CalibrationSpring  };
                    page1canvas.DrawRect((float)paintX, (float)paintY + 5, 700, 25, fillpaint);
                    page1canvas.DrawRect((float)paintX, (float)paintY + 5, 700, 50, strokepaint);
                    page1canvas.DrawLine((float)paintX, (float)paintY + 30, 800, (float)paintY + 30, strokepaint);
                    textpaint.TextAlign = SKTextAlign.Center;
                    for (int i = 0; i < 5; i++)
                    {
                        page1canvas.DrawLine((float)paintX, (float)paintY + 5, (float)paintX, (float)paintY + 55, strokepaint);

                        textpaint.FakeBoldText = false;
                        // Null or empty cells are skipped, so a missing bob or spring name leaves
                        // its cell blank.
                        if (!(String.IsNullOrEmpty(stringsHeader[i])))
                        {
                            page1canvas.DrawText(stringsHeader[i], new SKPoint((float)(paintX + 0.5 * columnWidths[i]), (float)paintY + 20), textpaint);
                        }

                        textpaint.FakeBoldText = false;
                        if (!(String.IsNullOrEmpty(stringsData[i])))
                        {
                            page1canvas.DrawText(stringsData[i], new SKPoint((float)(paintX + 0.5 * columnWidths[i]), (float)paintY + 45), textpaint);
                        }
                        paintX = paintX + columnWidths[i];
                    }

                    paintX = 100;
                    // A smaller step of 75 is used here, since the parameters table ends 55 below
                    // its heading.
                    paintY += 75;
                    // Six columns: five of 110 and one of 150, 700 in all.
                    stringsHeader = new string[] { "RPM", "DR", "Visc", "Expected DR", "Deviation", "Pass/Fail" };
                    columnWidths = new double[] { 110, 110, 110, 110, 110, 150 };
                    textpaint.TextAlign = SKTextAlign.Left;
                    textpaint.FakeBoldText = false;
                    page1canvas.DrawText("Calibration Data", new SKPoint((float)paintX, (float)paintY), textpaint);

                    //Data Header
                    page1canvas.DrawRect((float)paintX, (float)paintY + 5, 700, 25, fillpaint);
                    // The outline is 125 high: a 25-unit header plus four data rows of 25.
                    page1canvas.DrawRect((float)paintX, (float)paintY + 5, 700, 125, strokepaint);
                    page1canvas.DrawLine((float)paintX, (float)paintY + 30, 800, (float)paintY + 30, strokepaint);
                    for (int i = 0; i < 6; i++)
                    {
                        textpaint.TextAlign = SKTextAlign.Center;
                        textpaint.FakeBoldText = false;
                        page1canvas.DrawText(stringsHeader[i], (float)(paintX + 0.5 * columnWidths[i]), (float)paintY + 20, textpaint);
                        // Vertical lines are drawn at each column's right edge and run the full
                        // 125 height. The last one lands on the outline's right side at 800.
                        page1canvas.DrawLine((float)paintX + (float)columnWidths[i], (float)paintY + 5, (float)paintX + (float)columnWidths[i], (float)paintY + 130, strokepaint);
                        paintX = paintX + columnWidths[i];
                    }
                    // The cursor moves past the header band, so row ii's text baseline is paintY +
                    // 20 + ii * 25 from here.
                    paintY += 25;

                    List<string[]> dataCal = new List<string[]>();
                    double calDial;
                    string passFail = "Pass";

                    //600
                    calDial = calibrationData.MeasuredR600.GetValueOrDefault() * 300 / 600;
                    // Each speed row shows the measured reading, that reading times 300 divided by
                    // the speed (under Visc), the standard reading, and standard minus measured.
                    // Example at 200 RPM: measured 40 gives 40 * 300 / 200 = 60. With a standard
                    // of 41.2 the deviation is 1.2, which passes. A missing measured value counts
                    // as 0.
                    double calDRDiff = calibrationData.StandardR600 - calibrationData.MeasuredR600.GetValueOrDefault();
                    // The tolerance is exclusive: a deviation of exactly 1.5 in either direction
                    // still passes.
                    if (Math.Abs(calDRDiff) > 1.5) passFail = "Fail"; else passFail = "Pass";
                    dataCal.Add(new string[] { "600", calibrationData.MeasuredR600.GetValueOrDefault().ToString("N1"), calDial.ToString("N1"), calibrationData.StandardR600.ToString("N1"), calDRDiff.ToString("N1"), passFail });

                    //300
                    calDial = calibrationData.MeasuredR300.GetValueOrDefault() * 300 / 300;
                    calDRDiff = calibrationData.StandardR300 - calibrationData.MeasuredR300.GetValueOrDefault();
                    if (Math.Abs(calDRDiff) > 1.5) passFail = "Fail"; else passFail = "Pass";
                    dataCal.Add(new string[] { "300", calibrationData.MeasuredR300.GetValueOrDefault().ToString("N1"), calDial.ToString("N1"), calibrationData.StandardR300.ToString("N1"), calDRDiff.ToString("N1"), passFail });

                    //200
                    calDial = calibrationData.MeasuredR200.GetValueOrDefault() * 300 / 200;
                    calDRDiff = calibrationData.StandardR200 - calibrationData.MeasuredR200.GetValueOrDefault();
                    if (Math.Abs(calDRDiff) > 1.5) passFail = "Fail"; else passFail = "Pass";
                    dataCal.Add(new string[] { "200", calibrationData.MeasuredR200.GetValueOrDefault().ToString("N1"), calDial.ToString("N1"), calibrationData.StandardR200.ToString("N1"), calDRDiff.ToString("N1"), passFail });

                    //100
                    calDial = calibrationData.MeasuredR100.GetValueOrDefault() * 300 / 100;
                    calDRDiff = calibrationData.StandardR100 - calibrationData.MeasuredR100.GetValueOrDefault();
                    if (Math.Abs(calDRDiff) > 1.5) passFail = "Fail"; else passFail = "Pass";
                    dataCal.Add(new string[] { "100", calibrationData.MeasuredR100.GetValueOrDefault().ToString("N1"), calDial.ToString("N1"), calibrationData.StandardR100.ToString("N1"), calDRDiff.ToString("N1"), passFail });

                    //Fill in seg[s
                    paintX = 100;
                    textpaint.FakeBoldText = false;
                    // A single Fail cell in any row turns the overall result to Fail.
                    bool calPass = true;
                    for (int ii = 0; ii < dataCal.Count; ii++)
                    {
                        string[] arrCurr = dataCal[ii];
                        for (int jj = 0; jj < 6; jj++)
                        {
                            textpaint.TextAlign = SKTextAlign.Center;
                            // The colour is reset for every cell, so only Fail entries draw red
                            // while neighbouring cells stay black.
                            if (arrCurr[jj] == "Fail")
                            {
                                textpaint.Color = SKColors.Red;
                                calPass = false;
                            }
                            else
                            {
                                textpaint.Color = SKColors.Black;
                            }
                            page1canvas.DrawText(arrCurr[jj], (float)(paintX + 0.5 * columnWidths[jj]), (float)paintY + 20 + ii * 25, textpaint);
                            paintX = paintX + columnWidths[jj];
                        }
                        paintX = 100;
                        if (ii < 5)
                        {
                            // A grey separator is drawn under each row at paintY + 30 + ii * 25.
                            // The stroke stays grey until it is set back to black before the
                            // result box.
                            strokepaint.Color = SKColors.Gray;
                            page1canvas.DrawLine((float)paintX, (float)paintY + 30 + ii * 25, 800, (float)paintY + 30 + ii * 25, strokepaint);
                        }
                        else
                        {
                            strokepaint.Color = SKColors.Black;
                        }
                    }
                    // This moves the cursor past the four 25-unit rows plus a gap.
                    paintY += 105;

                    //Calibration Pass/Fail Result
                    textpaint.FakeBoldText = false; textpaint.TextAlign = SKTextAlign.Center;
                    textpaint.Color = SKColors.Black; strokepaint.Color = SKColors.Black;
                    // The result box is 550 wide from x 100, with its label centred at 350. The
                    // coloured verdict is centred at x 725, to the right of the box.
                    page1canvas.DrawRect((float)paintX, (float)paintY, 550, 25, strokepaint);
                    page1canvas.DrawText("Calibration Result", 350, (float)paintY + 15, textpaint);
                    if (calPass == true)
                    {
                        textpaint.Color = SKColors.Green;
                        page1canvas.DrawText("Pass", (float)paintX + 550 + 75, (float)paintY + 15, textpaint);
                    }
                    else
                    {
                        textpaint.Color = SKColors.Red;
                        page1canvas.DrawText("Fail", (float)paintX + 550 + 75, (float)paintY + 15, textpaint);
                    }

                    SKRect dest1;
                    // These are the same test-type choices as ExportPDF, but with slightly
                    // different boxes: 380 by 300 for hydraulics and 700 by 500 otherwise.
                    if (testData.TestType == Constants.ModuleID.Hydraulics)
                    {
                        dest1 = new SKRect(210, 720, 590, 1020);
                    }
                    else
                    {
                        dest1 = new SKRect(100, 500, 800, 1000);
                    }
                    page1canvas.DrawBitmap(graphBitmap, dest1);
                }
            }
        }

        /// <summary>
        /// Builds the same page header as the rheology report, then a three-column table of the
        /// steps stored under rheologyTestType in TestBuilderDatabase, then the chart snapshot. The
        /// file goes to the same temp.pdf path.
        /// </summary>
        public void ExportPDFTestBuilder(string rheologyTestType)
        {
            //Get the path to a directy that we are allowed to use
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            //Create a filename for our Gem
            DateTime now = DateTime.Now;
            string path = Path.Combine(folder, "temp.pdf");

            //Our Paint
            SKPaint strokepaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.Black,
                StrokeWidth = 0,
                IsAntialias = true
            };

            //Our Paint
            SKPaint fillpaint = new SKPaint();
            fillpaint.Style = SKPaintStyle.Fill;
            fillpaint.Color = Color.FromRgb(220, 220, 220).ToSKColor();
            
            //Our Paint
            SKPaint textpaint = new SKPaint
            {
                Style = SKPaintStyle.StrokeAndFill,
                Color = SKColors.Black,
                IsAntialias = true,
                TextSize = 35,
            };

            //Get the test steps
            List<TestBuilderStep> testSteps = TestBuilderDatabase.Instance().GetItem(rheologyTestType);
            DBInterface dBInterface = new DBInterface();
            testData = dBInterface.GetCurrentData();
            // The rheology record is loaded here, but the page below reads only the header fields,
            // device name, date and comments from testData.
            Rheology rheology = testData.Rheology;

            Assembly assembly = GetType().GetTypeInfo().Assembly;

            using (var document = SKDocument.CreatePdf(path))
            {
                // canvas for page 1
                using (var page1canvas = document.BeginPage(850, 1100))
                {
                    //Our Stream
                    double paintX = 100, paintY = 275;
                    using (var stream = assembly.GetManifestResourceStream("Phoneword.Resources.logo_lanrera2.png"))
                    {
                        var bmp = SKBitmap.Decode(stream);
                        var dest = new SKRect(100, 20, 200, 90);
                        page1canvas.DrawBitmap(bmp, dest);
                        bmp.Dispose();
                    }

                    //Draw text
                    textpaint.TextSize = 18;
                    textpaint.TextAlign = SKTextAlign.Right;
                    textpaint.FakeBoldText = false;
                    paintX = 100;
                    paintY = 275;
                    page1canvas.DrawText("Rheology Test Results - " + testData.DeviceName, new SKPoint(800, 60), textpaint);
                    textpaint.TextSize = 12;
                    page1canvas.DrawText("Created: " + DateTime.Now.ToString("MMM dd yyyy HH:mm:ss"), new SKPoint(800, 90), textpaint);
                    textpaint.TextAlign = SKTextAlign.Left;
                    //Draw Main Header Line
                    strokepaint.StrokeWidth = 2;
                    page1canvas.DrawLine((float)paintX, 100, 800, 100, strokepaint);
                    strokepaint.StrokeWidth = 0;
                    paintY = 160;

                    //Meta data
                    page1canvas.DrawText("Test Date and Time: " + testData.CurrentDate.ToString("MMM dd yyyy HH:mm:ss"), new SKPoint(100, (float)paintY), textpaint);
                    page1canvas.DrawText("Comments: " + testData.RheologyComments, new SKPoint(100, (float)paintY + 25), textpaint);
                    paintY = paintY + 50;

                    //Data Input Text
                    page1canvas.DrawText("Test Steps", new SKPoint((float)paintX, (float)paintY), textpaint);

                    //Data header
                    double[] columnWidths;
                    string[,] stringsData;
                    columnWidths = new double[] { 60, 60, 60, 60, 60, 60, 60, 93, 93, 93 };

                    // Row 0 holds the headers and rows 1..Count hold one step each, so the array
                    // has Count + 1 rows. With three steps, GetUpperBound(0) is 3 and the loop
                    // draws four text rows.
                    stringsData = new string[testSteps.Count + 1, 3];
                    stringsData[0, 0] = "RPM";
                    stringsData[0, 1] = "Time";
                    stringsData[0, 2] = "T(°C)";
                    for (int rowItem = 0; rowItem < testSteps.Count; rowItem++)
                    {
                        stringsData[rowItem + 1, 0] = testSteps[rowItem].RPM.ToString();
                        stringsData[rowItem + 1, 1] = testSteps[rowItem].Duration.ToString();
                        stringsData[rowItem + 1, 2] = testSteps[rowItem].Temperature.ToString();
                    }
                    int numRows = testSteps.Count;

                    // The step table starts 5 below its heading, with rows 20 units tall.
                    paintY = paintY + 5;
                    textpaint.TextAlign = SKTextAlign.Center;

                    //Paint data header
                    for (int i = 0; i <= stringsData.GetUpperBound(0); i++)
                    {
                        if (i == 0)
                        {
                            textpaint.FakeBoldText=false;
                        }
                        else
                        {
                            textpaint.FakeBoldText = false;
                        }
                        // Each row's text baseline sits 15 below the row's top edge, at paintY + i
                        // * 20 + 15.
                        page1canvas.DrawText(stringsData[i, 0], (float)(paintX + 0.5 * (100)), (float)paintY + (i * 20) + 15, textpaint);

                        textpaint.FakeBoldText = false;
                        page1canvas.DrawText(stringsData[i, 1], (float)(paintX + 0.5 * (200)), (float)paintY + (i * 20) + 15, textpaint);

                        textpaint.FakeBoldText = false;
                        page1canvas.DrawText(stringsData[i, 2], (float)(paintX + 0.5 * (300)), (float)paintY + (i * 20) + 15, textpaint);

                    
                        // Separators go under every row except the last, since the outline drawn
                        // after the loop closes the bottom.
                        if(i < stringsData.GetUpperBound(0))
                        { 
                            page1canvas.DrawLine((float)paintX, (float)paintY + (20 * (i + 1)), (float)paintX + (3 * 100), (float)paintY + (20 * (i + 1)), strokepaint);
                        }
                    }
                    // The outline is 300 wide and 20 * (Count + 1) high: three steps give 80. Two
                    // vertical lines at +100 and +200 split it into three 100-wide columns.
                    page1canvas.DrawRect((float)paintX, (float)paintY, 100 * 3, 20 * (testSteps.Count + 1), strokepaint);
                    page1canvas.DrawLine((float)paintX + 100, (float)paintY, (float)paintX + 100, (float)paintY + (20 * (testSteps.Count+1)), strokepaint);
                    page1canvas.DrawLine((float)paintX + 200, (float)paintY, (float)paintX + 200, (float)paintY + (20 * (testSteps.Count + 1)), strokepaint);
                    
                    // This uses a fixed chart box of 450 by 330 from (180, 680), whatever the test
                    // type.
                    SKRect dest1 = new SKRect(180, 680, 630, 1010);
                    page1canvas.DrawBitmap(graphBitmap, dest1);
                }
            }
        }

        /// <summary>
        /// Called by the RPM layout at the start of every paint, so it overrides whatever the axis
        /// setters stored. Both axes start from fixed floors and grow to the largest measured or
        /// fitted value. In linear mode the dial maximum is then rounded up to whole steps.
        /// </summary>
        private void setAxisScales()
        {
            if (isLogX)
            {
                minX = 1;
                maxX = 1000;
                if (rpms != null && rpms.Count > 0)
                {
                    // In log mode the X axis spans 1 to at least 1000. Starting at 1 keeps
                    // log10(minX) at 0 in GetScaledRPMX.
                    maxX = Math.Max(maxX, rpms.Max());
                }
                if (fittedRPMS != null && fittedRPMS.Count > 0)
                {
                    maxX = Math.Max(maxX, fittedRPMS.Max());
                }
            }
            else
            {
                minX = 0;
                maxX = 100;
                if (rpms != null && rpms.Count > 0)
                {
                    maxX = Math.Max(maxX, rpms.Max());
                }
                if (fittedRPMS != null && fittedRPMS.Count > 0)
                {
                    maxX = Math.Max(maxX, fittedRPMS.Max());
                }
                // A linear X step of 100 sets the grid count. For example, a top speed of 600
                // gives (600 - 0) / 100 = 6 columns. Log mode leaves incrX as it was, because the
                // grid there counts decades.
                incrX = 100;
            }

            if (isLogY)
            {
                minY1 = 1;
                maxY1 = 100;
                if (dials != null && dials.Count > 0)
                {
                    maxY1 = Math.Max(maxY1, dials.Max());
                }
                if (fittedDials != null && fittedDials.Count > 0)
                {
                    maxY1 = Math.Max(maxY1, fittedDials.Max());
                }
                // The log dial axis ends at 200 only when the largest value lies strictly between
                // 100 and 200. Any other value, including 100 itself when all readings are small,
                // gives 300.
                if (maxY1 > 100 && maxY1 < 200)
                {
                    maxY1 = 200;
                }
                else
                {
                    maxY1 = 300;
                }
            }
            else
            {
                minY1 = 0;
                maxY1 = 50;
                incrY1 = 10;
                if (dials != null && dials.Count > 0)
                {
                    maxY1 = Math.Max(maxY1, dials.Max());
                }
                // A fit of readings that are all 0 is NaN throughout and leaves the axis to the
                // readings.
                if (fittedDials != null && fittedDials.Count > 0 && !double.IsNaN(fittedDials.Max()))
                {
                    maxY1 = Math.Max(maxY1, fittedDials.Max());
                }
                // These are the same step and round-up rules as AddData. For example, a largest
                // dial of 73 gets step 10 and becomes 80, and 215 gets step 50 and becomes 250.
                if (maxY1 <= 100)
                {
                    incrY1 = 10;
                }
                else if (maxY1 > 100 && maxY1 <= 200)
                {
                    incrY1 = 20;
                }
                else
                {
                    incrY1 = 50;
                }
                double intMaxY1 = incrY1 * Math.Truncate(maxY1 / incrY1);
                if (intMaxY1 < maxY1)
                {
                    intMaxY1 = intMaxY1 + incrY1;
                }

                maxY1 = intMaxY1;
            }
        }

        //Instance method to handle PaintSurface events
        void skCanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            // A failure while drawing is caught and written to the console instead of escaping the
            // paint event. The finally block still snapshots whatever reached the surface.
            try
            {
                // The shared layout needs 170 on the left for two label columns and 100 on the
                // right for the dial axis. The other layouts use 100 and 20.
                if(sharedPlot)
                {
                    plotLeft = 170;
                    rightGap = 100;
                }
                else
                {
                    plotLeft = 100;
                    rightGap = 20;
                }
                SKImageInfo info = e.Info;
                SKSurface surface = e.Surface;
                SKCanvas canvas = surface.Canvas;
                canvas.Clear();
                // dividerY is the pixel row that splits stacked bands. It is 0 in the shared
                // layout, 40% down in the time-based layout, and unused in the RPM layout.
                double dividerY = 0;

                //Our painting objects
                strokePaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Extensions.ToSKColor(Color.FromRgb(185, 185, 185)),
                    StrokeWidth = 3,
                    IsAntialias = true
                };
                fillPaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = Extensions.ToSKColor(Color.FromRgb(240, 240, 240))
                };
                textPaint = new SKPaint
                {
                    Style = SKPaintStyle.StrokeAndFill,
                    Color = Color.FromRgb(100, 100, 100).ToSKColor(),
                    IsAntialias = true,
                    TextSize = 30
                };
                //Background fill
                canvas.DrawRoundRect(0, 0, info.Width, info.Height, 15, 15, fillPaint);

                //Plot Window
                Color plotColor = Color.FromRgb(220, 220, 220);
                fillPaint.Color = Extensions.ToSKColor(plotColor);
                // The window spans from plotLeft to Width - rightGap and from plotTop to Height -
                // bottomGap. On a 1000 by 600 canvas outside shared mode, that is x 100..980 and y
                // 30..520.
                canvas.DrawRect((float)plotLeft, (float)plotTop, (float)(info.Width - rightGap - plotLeft), (float)(info.Height - bottomGap - plotTop), fillPaint);
                canvas.DrawRect((float)plotLeft, (float)plotTop, (float)(info.Width - rightGap - plotLeft), (float)(info.Height - bottomGap - plotTop), strokePaint);
                if (sharedPlot)
                {
                    // RPM labels and ticks sit 80 pixels left of the temperature labels. axis3Font
                    // sets how far the vertical titles sit from plotLeft.
                    double axis3Offset = -80;
                    double axis3Font = 50;

                    //Draw lines and data
                    dividerY = 0;
                    // With dividerY at 0, this line runs along the canvas's top edge, above the
                    // plot window. It is painted over later by white strokes.
                    canvas.DrawLine((float)(plotLeft ), (float)dividerY, (float)(info.Width - rightGap), (float)dividerY, strokePaint);
                    strokePaint.Color = Extensions.ToSKColor(Color.FromRgb(85, 85, 85));
                    strokePaint.StrokeWidth = 1;
                    double gridY = plotTop;
                    double plotBottomY = (info.Height - bottomGap);
                    int wholeIncr = 10;
                    // The shared and time-based layouts use a fixed 10 columns, with labels taken
                    // back through GetTime. For example, 0..600 across 880 pixels gives 88 pixels
                    // per column, labelled 60, 120 and so on.
                    double wholeXdist = (info.Width - rightGap - (plotLeft)) / wholeIncr;
                    double localX = (plotLeft) + wholeXdist;
                    textPaint.TextSize = 20;

                    //Axis 1, X Values
                    textPaint.TextAlign = SKTextAlign.Left;
                    canvas.DrawText(minX.ToString(), (float)(plotLeft), (float)(plotBottomY + 25), textPaint);
                    textPaint.TextAlign = SKTextAlign.Center;
                    for (int ii = 1; ii < wholeIncr; ii++)
                    {
                        canvas.DrawLine((float)(localX), (float)gridY, (float)(localX), (float)plotBottomY, strokePaint);
                        double calValue = GetTime(localX, plotLeft, (info.Width - rightGap));
                        canvas.DrawText(calValue.ToString(), (float)(localX), (float)(plotBottomY + 25), textPaint);
                        localX = localX + (info.Width - rightGap - (plotLeft)) / wholeIncr;
                    }
                    textPaint.TextAlign = SKTextAlign.Right;
                    canvas.DrawText(maxX.ToString(), (float)(info.Width - rightGap), (float)(plotBottomY + 25), textPaint);

                    //Axis 2 - Temperature
                    wholeIncr = 10;
                    localX = plotLeft;
                    double gridEndX = info.Width - rightGap;
                    localX = (plotLeft) + wholeXdist;
                    // The horizontal grid uses 10 rows over the full window height, since dividerY
                    // is 0 here. Each row is labelled with the temperature found at that height.
                    gridY = plotTop + dividerY + (info.Height - bottomGap - dividerY - plotTop) / wholeIncr;
                    textPaint.TextAlign = SKTextAlign.Right;
                    textPaint.Color = SKColors.Salmon;
                    textPaint.TextSize = 20;
                    canvas.DrawText(maxY3.ToString("N1"), (float)(plotLeft - 10), (float)(dividerY + textPaint.TextSize + plotTop), textPaint);
                    for (int ii = 1; ii < wholeIncr; ii++)
                    {
                        canvas.DrawLine((float)(localX), (float)gridY, (float)gridEndX, (float)(gridY), strokePaint);
                        // GetTemp receives the bottom pixel first, so the bottom edge reads minY3
                        // and the top reads maxY3.
                        double calValue = GetTemp(gridY, info.Height - bottomGap, dividerY + plotTop);
                        canvas.DrawText(calValue.ToString("N1"), (float)(plotLeft - 10), (float)(gridY + 0.5 * textPaint.TextSize), textPaint);
                        gridY = plotTop + dividerY + (info.Height - bottomGap - dividerY - plotTop) / wholeIncr * (ii + 1);
                    }
                    canvas.DrawText(minY3.ToString("N1"), (float)(plotLeft - 10), (float)(info.Height - bottomGap), textPaint);

                    //Axis 2 - 
                    wholeIncr = 10;
                    localX = (plotLeft + axis3Offset) * 1.5;
                    // Tick marks for the RPM labels run from plotLeft - 80 to (plotLeft - 80) *
                    // 1.5 + 30. With plotLeft 170 that is x 90 to 165.
                    gridEndX = localX + 30;
                    localX = (plotLeft) + wholeXdist;
                    gridY = plotTop + dividerY + (info.Height - bottomGap - dividerY - plotTop) / wholeIncr;
                    textPaint.TextAlign = SKTextAlign.Right;
                    textPaint.Color = SKColors.Blue;
                    textPaint.TextSize = 20;
                    canvas.DrawText(maxY2.ToString("N0"), (float)(plotLeft - 10 + axis3Offset), (float)(dividerY + textPaint.TextSize + plotTop), textPaint);
                    for (int ii = 1; ii < wholeIncr; ii++)
                    {
                        canvas.DrawLine((float)(plotLeft + axis3Offset), (float)gridY, (float)(gridEndX), (float)(gridY), strokePaint);
                        // RPM labels share the temperature grid rows and are read through GetRPMY
                        // with the same bottom-first order.
                        double calValue = GetRPMY(gridY, info.Height - bottomGap, dividerY + plotTop);
                        canvas.DrawText(calValue.ToString("N0"), (float)(plotLeft - 10 + axis3Offset), (float)(gridY + 0.5 * textPaint.TextSize), textPaint);
                        gridY = plotTop + dividerY + (info.Height - bottomGap - dividerY - plotTop) / wholeIncr * (ii + 1);
                    }
                    canvas.DrawText(minY2.ToString("N0"), (float)(plotLeft - 10 + axis3Offset), (float)(info.Height - bottomGap), textPaint);

                    //Axis 3
                    wholeIncr = 10;
                    // Dial ticks stick 30 pixels out to the right of the plot window, and their
                    // labels start 10 pixels past its edge.
                    localX = (info.Width - rightGap);
                    gridEndX = localX + 30;
                    gridY = plotTop + dividerY + (info.Height - bottomGap - dividerY - plotTop) / wholeIncr;
                    textPaint.TextAlign = SKTextAlign.Left;
                    textPaint.Color = SKColors.LimeGreen;
                    textPaint.TextSize = 20;
                    canvas.DrawText(maxY1.ToString("N0"), (float)((info.Width - rightGap) + 10), (float)(dividerY + textPaint.TextSize + plotTop), textPaint);
                    for (int ii = 1; ii < wholeIncr; ii++)
                    {
                        canvas.DrawLine((float)(localX), (float)gridY, (float)(gridEndX), (float)(gridY), strokePaint);
                        double calValue = GetDial(gridY, info.Height - bottomGap, dividerY + plotTop);
                        canvas.DrawText(calValue.ToString("N0"), (float)((info.Width - rightGap) + 10), (float)(gridY + 0.5 * textPaint.TextSize), textPaint);
                        gridY = plotTop + dividerY + (info.Height - bottomGap - dividerY - plotTop) / wholeIncr * (ii + 1);
                    }
                    canvas.DrawText(minY1.ToString("N0"), (float)((info.Width - rightGap) + 10), (float)(info.Height - bottomGap), textPaint);


                    //Axis Titles
                    //Axis 1
                    textPaint.TextAlign = SKTextAlign.Left;
                    textPaint.Color = SKColors.Black;
                    textPaint.TextSize = 30;
                    textPaint.TextAlign = SKTextAlign.Right;
                    SKPath pathX = new SKPath();
                    double textWidthX = textPaint.MeasureText(titleX);
                    // The X title runs along a horizontal path of exactly its measured width,
                    // centred on (plotLeft/2 + (Width - rightGap)/2). Its baseline is 0.1 *
                    // bottomGap above the canvas bottom, which is 8 pixels with the default gap.
                    pathX.MoveTo((float)(((plotLeft / 2) + (0.5 * (info.Width - rightGap)) - 0.5 * textWidthX)), (float)(info.Height - (0.1 * (bottomGap))));
                    pathX.LineTo((float)(((plotLeft / 2) + (0.5 * (info.Width - rightGap)) + 0.5 * textWidthX)), (float)(info.Height - (0.1 * (bottomGap))));
                    canvas.DrawTextOnPath(titleX, pathX, 0.0f, 0.0f, textPaint);
                    pathX.Dispose();

                    //Axis 2
                    textPaint.TextAlign = SKTextAlign.Center;
                    textPaint.Color = SKColors.Salmon;
                    SKPath pathY3 = new SKPath();
                    double textWidthY3 = textPaint.MeasureText(titleY1);
                    // The path starts at the lower point and ends at the upper one, so
                    // DrawTextOnPath writes this title bottom to top. It is centred on the middle
                    // of the window's height.
                    pathY3.MoveTo((float)(plotLeft - axis3Font - 10), (float)(dividerY + 0.5 * ((info.Height - bottomGap) - dividerY) + 0.5 * textWidthY3));
                    pathY3.LineTo((float)(plotLeft - axis3Font - 10), (float)(dividerY + 0.5 * ((info.Height - bottomGap) - dividerY) - 0.5 * textWidthY3));
                    canvas.DrawTextOnPath(titleY1, pathY3, 0.0f, 0.0f, textPaint);
                    pathY3.Dispose();

                    // The white stroke at y = 0 paints over the top-edge line drawn earlier at
                    // dividerY.
                    strokePaint.Color = SKColors.White;
                    strokePaint.StrokeWidth = 3;
                    canvas.DrawLine((float)(plotLeft), (float)dividerY, (float)(info.Width - rightGap), (float)dividerY, strokePaint);
                    textPaint.TextAlign = SKTextAlign.Center;
                    textPaint.Color = SKColors.Blue;
                    SKPath pathY2 = new SKPath();
                    double textWidthY2 = textPaint.MeasureText(titleY3);
                    pathY2.MoveTo((float)(plotLeft - axis3Font + axis3Offset), (float)(dividerY + 0.5 * ((info.Height - bottomGap) - dividerY) + 0.5 * textWidthY2));
                    pathY2.LineTo((float)(plotLeft - axis3Font + axis3Offset), (float)(dividerY + 0.5 * ((info.Height - bottomGap) - dividerY) - 0.5 * textWidthY2));
                    canvas.DrawTextOnPath(titleY3, pathY2, 0.0f, 0.0f, textPaint);
                    pathY2.Dispose();

                    //Axis 3
                    strokePaint.Color = SKColors.White;
                    strokePaint.StrokeWidth = 3;
                    canvas.DrawLine((float)(plotLeft + axis3Offset + axis3Font), (float)dividerY, (float)(info.Width - rightGap), (float)dividerY, strokePaint);
                    textPaint.TextAlign = SKTextAlign.Center;
                    textPaint.Color = SKColors.LimeGreen;
                    SKPath pathY1 = new SKPath();
                    double textWidthY1 = textPaint.MeasureText(titleY2);
                    // This path runs downward, so the right-hand title reads top to bottom and
                    // faces the plot from the other side.
                    pathY1.MoveTo((float)(info.Width - rightGap + 55), (float)(dividerY + 0.5 * ((info.Height - bottomGap) - dividerY) - 0.5 * textWidthY1));
                    pathY1.LineTo((float)(info.Width - rightGap + 55), (float)(dividerY + 0.5 * ((info.Height - bottomGap) - dividerY) + 0.5 * textWidthY1));
                    canvas.DrawTextOnPath(titleY2, pathY1, 0.0f, 0.0f, textPaint);
                    pathY1.Dispose();

                    strokePaint.Color = SKColors.White;
                    strokePaint.StrokeWidth = 3;
                    canvas.DrawLine((float)((info.Width - rightGap) + axis3Offset + 10), (float)dividerY, (float)(info.Width - rightGap), (float)dividerY, strokePaint);

                    textPaint.TextAlign = SKTextAlign.Left;
                    textPaint.Color = SKColors.Black;

                    //Draw plot data
                    if (times.Count > 0)
                    {
                        // Three lines are drawn against time, all with the lock held: RPM in blue,
                        // temperature in red and dial in green. Each loop stops at the shorter of
                        // times and its own series. times[0] and the first entry of each series
                        // must exist once times has any samples.
                        lock (MainMutexLock)
                        {
                            strokePaint.Color = Extensions.ToSKColor(Color.FromRgb(0, 0, 255));
                            strokePaint.StrokeWidth = 6;
                            // The first sample opens the path with MoveTo, and each later sample
                            // is joined with LineTo. The result is one polyline per series rather
                            // than separate segments.
                            SKPoint pointCurr = new SKPoint((float)GetScaledTime(times[0], plotLeft, info.Width - rightGap), (float)GetScaledRPMY(rpms[0], info.Height - bottomGap, dividerY + plotTop));
                            using (var path = new SKPath())
                            {
                                path.MoveTo(pointCurr);
                                for (int ii = 1; ii < Math.Min(times.Count, rpms.Count); ii++)
                                {
                                    SKPoint ptNext = new SKPoint((float)GetScaledTime(times[ii], plotLeft, info.Width - rightGap), (float)GetScaledRPMY(rpms[ii], info.Height - bottomGap, dividerY + plotTop));
                                    path.LineTo(ptNext);
                                    pointCurr = ptNext;
                                }
                                canvas.DrawPath(path, strokePaint);
                            }

                            strokePaint.Color = Extensions.ToSKColor(Color.FromRgb(255, 92, 92));
                            strokePaint.StrokeWidth = 6;
                            // Temperature is placed over the full window height with the Y3 range,
                            // unlike the stacked bands of the time-based layout.
                            pointCurr = new SKPoint((float)GetScaledTime(times[0], plotLeft, info.Width - rightGap), (float)GetScaledTemp(temps[0], info.Height - bottomGap, dividerY + plotTop));
                            using (var path = new SKPath())
                            {
                                path.MoveTo(pointCurr);
                                for (int ii = 1; ii < Math.Min(times.Count, temps.Count); ii++)
                                {
                                    SKPoint ptNext = new SKPoint((float)GetScaledTime(times[ii], plotLeft, info.Width - rightGap), (float)GetScaledTemp(temps[ii], info.Height - bottomGap, dividerY + plotTop));
                                    path.LineTo(ptNext);
                                    pointCurr = ptNext;
                                }
                                canvas.DrawPath(path, strokePaint);
                            }
                            strokePaint.Color = Extensions.ToSKColor(Color.FromRgb(0, 255, 0));
                            strokePaint.StrokeWidth = 6;

                            pointCurr = new SKPoint((float)GetScaledTime(times[0], plotLeft, info.Width - rightGap), (float)GetScaledDial(dials[0], info.Height - bottomGap, dividerY + plotTop));
                            using (var path = new SKPath())
                            {
                                path.MoveTo(pointCurr);
                                for (int ii = 1; ii < Math.Min(times.Count, dials.Count); ii++)
                                {
                                    SKPoint ptNext = new SKPoint((float)GetScaledTime(times[ii], plotLeft, info.Width - rightGap), (float)GetScaledDial(dials[ii], info.Height - bottomGap, dividerY + plotTop));
                                    path.LineTo(ptNext);
                                    pointCurr = ptNext;
                                }
                                canvas.DrawPath(path, strokePaint);
                            }
                        }//mutex
                    }//count RPM >0

                    // Draw touch point
                    if (touchId != -1)
                    {
                        //Get a point within range to view regardless of time or rpms
                        lock (MainMutexLock)
                        {
                            // The touch X is turned into a time and matched to the nearest stored
                            // sample. The temperature lookup runs only if that first lookup
                            // succeeded. Both lookups return -1 when the time lies outside
                            // minX..maxX or nothing is stored.
                            SKPoint touchPixelPoint = ConvertToPixel(touchPoint);
                            double touchTime = GetTime(touchPixelPoint.X, plotLeft, (info.Width - rightGap));
                            double touchRPM = -1;
                            double touchDial = -1;
                            double touchTemp = -1;
                            // C# lock can be re-entered by the same thread, so GetValues and
                            // GetNearestTimeIndex can take MainMutexLock again while this block
                            // holds it.
                            int indResults = GetValues(touchTime, out touchRPM, out touchDial);
                            double touchVisc = 0;
                            if (indResults > -1)
                            {
                                indResults = GetTemp(touchTime, out touchTemp);
                            }
                            if (touchRPM > 0) { touchVisc = touchDial * 300 / touchRPM; }
                            if (indResults > -1)
                            {
                                // The readout lists time, dial, RPM and temperature as four lines
                                // stacked 27 pixels apart from the window's top left. The unit
                                // suffix follows the Celsius setting.
                                string[] valueText = new string[] { "Time = " + touchTime.ToString("N1"), "Dial = " + touchDial.ToString("N1"), "RPM = " + touchRPM.ToString("N0"), "Temp = " + touchTemp.ToString("N1") + " " + (OptionsInterface.tempUnit.Equals("Celsius") ? "(°C)" : "(°F)") };
                                textPaint.TextSize = 25;
                                double startTextY = plotTop + textPaint.TextSize ;
                                for (int ii = 0; ii < valueText.Length; ii++)
                                {
                                    SKPoint currPosition = new SKPoint((float)(plotLeft + 20), (float)startTextY);
                                    canvas.DrawText(valueText[ii], currPosition, textPaint);
                                    startTextY = startTextY + textPaint.TextSize + 2;
                                }
                                strokePaint.Color = SKColors.White;
                                strokePaint.StrokeWidth = 0;
                                // A white hairline at the touch X shows which time the readout
                                // describes.
                                canvas.DrawLine(touchPixelPoint.X, (float)plotTop, touchPixelPoint.X, (float)(info.Height - bottomGap), strokePaint);
                            }
                        }//mutex        
                    }
                }
                else if (timeBasedPlot)
                {
                    //Setup scales for Axis 1, Time scale doesn't change, always zero based
                    dividerY = 0.4 * ((info.Height - bottomGap) - plotTop);
                    //Draw lines and data
                    canvas.DrawLine((float)plotLeft, (float)dividerY, (float)(info.Width - rightGap), (float)dividerY, strokePaint);
                    // dividerY was set to 40% of the window height, measured from the canvas top.
                    // With a height of 600: (520 - 30) * 0.4 = 196. The RPM band then runs from 30
                    // to 196 and the dial band from 196 to 520.
                    strokePaint.Color = Extensions.ToSKColor(Color.FromRgb(85, 85, 85));
                    strokePaint.StrokeWidth = 1;
                    double gridY = plotTop;
                    double plotBottomY = (info.Height - bottomGap);
                    int wholeIncr = 10;
                    double wholeXdist = (info.Width - rightGap - (plotLeft)) / wholeIncr;
                    double localX = (plotLeft) + wholeXdist;
                    textPaint.TextSize = 25;

                    //Axis 1, X Values
                    textPaint.TextAlign = SKTextAlign.Left;
                    canvas.DrawText(minX.ToString(), (float)(plotLeft), (float)(plotBottomY + 25), textPaint);
                    textPaint.TextAlign = SKTextAlign.Center;
                    for (int ii = 1; ii < wholeIncr; ii++)
                    {
                        canvas.DrawLine((float)(localX), (float)gridY, (float)(localX), (float)plotBottomY, strokePaint);
                        double calValue = GetTime(localX, plotLeft, (info.Width - rightGap));
                        canvas.DrawText(calValue.ToString(), (float)(localX), (float)(plotBottomY + 25), textPaint);
                        localX = localX + (info.Width - rightGap - (plotLeft)) / wholeIncr;
                    }
                    textPaint.TextAlign = SKTextAlign.Right;
                    canvas.DrawText(maxX.ToString(), (float)(info.Width - rightGap), (float)(plotBottomY + 25), textPaint);

                    //Axis 2 - Viscometers
                    wholeIncr = (int)((maxY2 - minY2) / incrY2);
                    localX = (plotLeft);
                    // The band count is the range divided by the step and truncated. A range of
                    // 0..100 in steps of 10 gives 10 bands, and 0..650 in steps of 100 gives 6.
                    // The step must not exceed the range, or the count is 0.
                    wholeXdist = (info.Width - rightGap - (plotLeft)) / wholeIncr;
                    gridY = (plotTop) + (dividerY - plotTop) / wholeIncr;
                    textPaint.TextSize = 25;
                    textPaint.TextAlign = SKTextAlign.Right;
                    for (int ii = 1; ii < wholeIncr; ii++)
                    {
                        canvas.DrawLine((float)(plotLeft), (float)gridY, (float)(info.Width - rightGap), (float)(gridY), strokePaint);
                        // The RPM band runs from dividerY at the bottom up to plotTop.
                        double calValue = GetRPMY(gridY, dividerY, plotTop);
                        canvas.DrawText(calValue.ToString("N0"), (float)(plotLeft - 10), (float)(gridY + 0.5 * textPaint.TextSize), textPaint);
                        gridY = gridY + (dividerY - plotTop) / wholeIncr;
                    }
                    // The top label prints maxY2 with default formatting. The grid labels between
                    // use N0 from GetRPMY.
                    canvas.DrawText(maxY2.ToString(), (float)(plotLeft - 10), (float)(plotTop + 0.5 * textPaint.TextSize), textPaint);

                    //Axis 3
                    wholeIncr = (int)((maxY1 - minY1) / incrY1);
                    localX = (plotLeft);
                    wholeXdist = (info.Width - rightGap - (plotLeft)) / wholeIncr;
                    // The dial band runs from dividerY down to the bottom edge of the plot.
                    gridY = dividerY + (info.Height - bottomGap - dividerY) / wholeIncr;
                    textPaint.TextSize = 25;
                    textPaint.TextAlign = SKTextAlign.Right;
                    // The dial band's maximum is labelled at the divider, which is the top of the
                    // lower band.
                    canvas.DrawText(maxY1.ToString("N0"), (float)(plotLeft - 10), (float)(dividerY + textPaint.TextSize), textPaint);
                    for (int ii = 1; ii < wholeIncr; ii++)
                    {
                        canvas.DrawLine((float)(plotLeft), (float)gridY, (float)(info.Width - rightGap), (float)(gridY), strokePaint);
                        // The bottom pixel is passed first, so the divider reads maxY1 and the
                        // window bottom reads minY1.
                        double calValue = GetDial(gridY, info.Height - bottomGap, dividerY);
                        canvas.DrawText(calValue.ToString("N0"), (float)(plotLeft - 10), (float)(gridY + 0.5 * textPaint.TextSize), textPaint);
                        gridY = gridY + (info.Height - bottomGap - dividerY) / wholeIncr;
                    }
                    canvas.DrawText(minY1.ToString("N0"), (float)(plotLeft - 10), (float)(info.Height - bottomGap), textPaint);

                    //Axis Titles
                    textPaint.TextAlign = SKTextAlign.Left;
                    textPaint.TextSize = 35;
                    SKPath pathX = new SKPath();
                    double textWidthX = textPaint.MeasureText(titleX);
                    pathX.MoveTo((float)(((plotLeft / 2) + (0.5 * (info.Width - rightGap)) - 0.5 * textWidthX)), (float)(info.Height - (0.1 * (bottomGap))));
                    pathX.LineTo((float)(((plotLeft / 2) + (0.5 * (info.Width - rightGap)) + 0.5 * textWidthX)), (float)(info.Height - (0.1 * (bottomGap))));
                    canvas.DrawTextOnPath(titleX, pathX, 0.0f, 0.0f, textPaint);
                    pathX.Dispose();

                    //Axis 2
                    SKPath pathY2 = new SKPath();
                    double textWidthY2 = textPaint.MeasureText(titleY2);
                    // Each band title is centred on its own band. The RPM title sits between
                    // plotTop and dividerY, halfway to plotLeft from the canvas edge.
                    pathY2.MoveTo((float)(0.5 * plotLeft), (float)(0.5 * plotTop + 0.5 * dividerY + 0.5 * textWidthY2));
                    pathY2.LineTo((float)(0.5 * plotLeft), (float)(0.5 * plotTop + 0.5 * dividerY - 0.5 * textWidthY2));
                    canvas.DrawTextOnPath(titleY2, pathY2, 0.0f, 0.0f, textPaint);
                    pathY2.Dispose();

                    //Axis 3
                    SKPath pathY1 = new SKPath();
                    double textWidthY1 = textPaint.MeasureText(titleY1);
                    pathY1.MoveTo((float)(0.5 * plotLeft), (float)(dividerY + 0.5 * ((info.Height - bottomGap) - dividerY) + 0.5 * textWidthY1));
                    pathY1.LineTo((float)(0.5 * plotLeft), (float)(dividerY + 0.5 * ((info.Height - bottomGap) - dividerY) - 0.5 * textWidthY1));
                    canvas.DrawTextOnPath(titleY1, pathY1, 0.0f, 0.0f, textPaint);
                    pathY1.Dispose();

                    strokePaint.Color = SKColors.White;
                    strokePaint.StrokeWidth = 3;
                    // The white divider is drawn after the grid so it covers grid lines. It comes
                    // before the data, so the curves are drawn over it.
                    canvas.DrawLine((float)(plotLeft), (float)dividerY, (float)(info.Width - rightGap), (float)dividerY, strokePaint);

                    //Draw plot data
                    if (times.Count > 0)
                    {
                        //Update RPMs
                        lock (MainMutexLock)
                        {
                            // RPM goes in green in the upper band and dial in red in the lower
                            // band. Both loops run to times.Count and index rpms and dials at the
                            // same position, so they depend on AddData keeping the lists equal.
                            strokePaint.Color = Extensions.ToSKColor(Color.FromRgb(0, 255, 0));
                            strokePaint.StrokeWidth = 6;

                            SKPoint pointCurr = new SKPoint((float)GetScaledTime(times[0], plotLeft, info.Width - rightGap), (float)GetScaledRPMY(rpms[0], dividerY, plotTop));
                            using (var path = new SKPath())
                            {
                                path.MoveTo(pointCurr);
                                for (int ii = 1; ii < times.Count; ii++)
                                {
                                    SKPoint ptNext = new SKPoint((float)GetScaledTime(times[ii], plotLeft, info.Width - rightGap), (float)GetScaledRPMY(rpms[ii], dividerY, plotTop));
                                    path.LineTo(ptNext);
                                    pointCurr = ptNext;
                                }
                                canvas.DrawPath(path, strokePaint);
                            }
                            strokePaint.Color = Extensions.ToSKColor(Color.FromRgb(255, 92, 92));
                            strokePaint.StrokeWidth = 6;

                            pointCurr = new SKPoint((float)GetScaledTime(times[0], plotLeft, info.Width - rightGap), (float)GetScaledDial(dials[0], info.Height - bottomGap, dividerY));
                            using (var path = new SKPath())
                            {
                                path.MoveTo(pointCurr);
                                for (int ii = 1; ii < times.Count; ii++)
                                {
                                    SKPoint ptNext = new SKPoint((float)GetScaledTime(times[ii], plotLeft, info.Width - rightGap), (float)GetScaledDial(dials[ii], info.Height - bottomGap, dividerY));
                                    path.LineTo(ptNext);
                                    pointCurr = ptNext;
                                }
                                canvas.DrawPath(path, strokePaint);
                            }
                        } //mutex
                    }//count RPM >0

                    // Draw touch point
                    if (touchId != -1)
                    {
                        //Get a point within range to view regardless of time or rpms
                        lock (MainMutexLock)
                        {
                            SKPoint touchPixelPoint = ConvertToPixel(touchPoint);
                            double touchTime = GetTime(touchPixelPoint.X, plotLeft, (info.Width - rightGap));
                            double touchRPM = -1;
                            double touchDial = -1;
                            int indResults = GetValues(touchTime, out touchRPM, out touchDial);
                            // Visc is the dial reading times 300 divided by RPM. For example, dial
                            // 45 at 300 RPM gives 45. When RPM is 0 or less it shows 0 rather than
                            // dividing.
                            double touchVisc = touchRPM > 0 ? touchDial * 300 / touchRPM : 0;
                            if (indResults > -1)
                            {
                                string[] valueText = new string[] { "Time = " + touchTime.ToString("N1"), "RPM = " + touchRPM.ToString("N0"), "Dial = " + touchDial.ToString("N1"), "Visc = " + touchVisc.ToString("N1") };
                                textPaint.TextSize = 25;
                                double startTextY = plotTop + textPaint.TextSize;
                                for (int ii = 0; ii < valueText.Length; ii++)
                                {
                                    SKPoint currPosition = new SKPoint((float)(plotLeft + 20), (float)startTextY);
                                    canvas.DrawText(valueText[ii], currPosition, textPaint);
                                    startTextY = startTextY + textPaint.TextSize + 2;
                                }
                                strokePaint.Color = SKColors.White;
                                strokePaint.StrokeWidth = 0;
                                canvas.DrawLine(touchPixelPoint.X, (float)plotTop, touchPixelPoint.X, (float)(info.Height - bottomGap), strokePaint);
                            }
                        }//mutex
                    }
                }
                else //RPM vs Dial
                {
                    // Axis ranges are recomputed from the current series and log flags before any
                    // grid is drawn, because every helper below reads them.
                    setAxisScales();
                    //Draw lines and data
                    strokePaint.Color = Extensions.ToSKColor(Color.FromRgb(85, 85, 85));
                    strokePaint.StrokeWidth = 1;
                    double gridY = plotTop;
                    double plotBottomY = (info.Height - bottomGap);
                    // The column count is the range divided by the step, passed through
                    // ReadProperty.ReadInteger. In log mode it is the number of decades up to maxX
                    // instead: 1000 gives Ceiling(3) = 3, and 1500 gives Ceiling(3.18) = 4.
                    int wholeIncr = ReadProperty.ReadInteger(((maxX - minX) / incrX));
                    if(isLogX)
                    {
                        wholeIncr = ReadProperty.ReadInteger(Math.Ceiling(Math.Log10(maxX)));
                    }
                    double wholeXdist = (info.Width - rightGap - (plotLeft)) / wholeIncr;
                    double localX = (plotLeft) + wholeXdist;
                    textPaint.TextSize = 25;

                    //Axis 1, X Values
                    textPaint.TextAlign = SKTextAlign.Left;
                    canvas.DrawText(minX.ToString("N0"), (float)(plotLeft), (float)(plotBottomY + 25), textPaint);
                    textPaint.TextAlign = SKTextAlign.Center;
                    for (int ii = 1; ii < wholeIncr; ii++)
                    {
                        canvas.DrawLine((float)(localX), (float)gridY, (float)(localX), (float)plotBottomY, strokePaint);
                        // Linear labels are ii * maxX / wholeIncr, which assumes minX is 0. Log
                        // labels are minX * 10^ii, so with minX 1 and three decades they read 10
                        // and 100.
                        double calValue = ii * maxX / wholeIncr;
                        if(isLogX)
                        {
                            calValue = minX * Math.Pow(10, ii);
                        }
                        canvas.DrawText(calValue.ToString("N0"), (float)(localX), (float)(plotBottomY + 25), textPaint);
                        localX = localX + (info.Width - rightGap - (plotLeft)) / wholeIncr;
                    }
                    textPaint.TextAlign = SKTextAlign.Right;
                    canvas.DrawText(maxX.ToString("N0"), (float)(info.Width - rightGap), (float)(plotBottomY + 25), textPaint);

                    //Axis 2 - Viscometers
                    wholeIncr = ReadProperty.ReadInteger((maxY1 - minY1) / incrY1);
                    if(isLogY)
                    {
                        // In log mode the row count is the difference in decades. For 1..300 that
                        // is Ceiling(2.48) - 0 = 3. GetDial then labels the rows at 10^0.83 and
                        // 10^1.65, which print as 7 and 45.
                        wholeIncr = ReadProperty.ReadInteger(Math.Ceiling(Math.Log10(maxY1))) - ReadProperty.ReadInteger(Math.Ceiling(Math.Log10(minY1)));
                    }
                    localX = (plotLeft);
                    wholeXdist = (info.Width - rightGap - (plotLeft)) / wholeIncr;
                    // In this layout the dial grid covers the whole window height, with no
                    // divider.
                    gridY = (plotTop) + (info.Height - bottomGap - plotTop) / wholeIncr;
                    textPaint.TextSize = 25;
                    textPaint.TextAlign = SKTextAlign.Right;
                    canvas.DrawText(maxY1.ToString("N0"), (float)(plotLeft - 10), (float)(textPaint.TextSize + plotTop), textPaint);
                    for (int ii = 1; ii < wholeIncr; ii++)
                    {
                        canvas.DrawLine((float)(plotLeft), (float)gridY, (float)(info.Width - rightGap), (float)(gridY), strokePaint);
                        double calValue = GetDial(gridY, info.Height - bottomGap, plotTop);
                        canvas.DrawText(calValue.ToString("N0"), (float)(plotLeft - 10), (float)(gridY + 0.5 * textPaint.TextSize), textPaint);
                        gridY = gridY + (info.Height - bottomGap - plotTop) / wholeIncr;
                    }
                    canvas.DrawText(minY1.ToString("N0"), (float)(plotLeft - 10), (float)(info.Height - bottomGap), textPaint);

                    //Axis Titles
                    textPaint.TextAlign = SKTextAlign.Left;
                    textPaint.TextSize = 35;
                    SKPath pathX = new SKPath();
                    double textWidthX = textPaint.MeasureText(titleX);
                    pathX.MoveTo((float)(((plotLeft / 2) + (0.5 * (info.Width - rightGap)) - 0.5 * textWidthX)), (float)(info.Height - (0.1 * (bottomGap))));
                    pathX.LineTo((float)(((plotLeft / 2) + (0.5 * (info.Width - rightGap)) + 0.5 * textWidthX)), (float)(info.Height - (0.1 * (bottomGap))));
                    canvas.DrawTextOnPath(titleX, pathX, 0.0f, 0.0f, textPaint);
                    pathX.Dispose();

                    //Axis 1
                    SKPath pathY1 = new SKPath();
                    double textWidthY1 = textPaint.MeasureText(titleY1);
                    // The Y title is centred on the window's vertical middle, 10 pixels left of
                    // the midpoint between the canvas edge and plotLeft.
                    pathY1.MoveTo((float)(0.5 * plotLeft) - 10, (float)(0.5 * (info.Height - bottomGap) + 0.5 * textWidthY1));
                    pathY1.LineTo((float)(0.5 * plotLeft) - 10, (float)(0.5 * (info.Height - bottomGap) - 0.5 * textWidthY1));
                    canvas.DrawTextOnPath(titleY1, pathY1, 0.0f, 0.0f, textPaint);
                    pathY1.Dispose();

                    //Draw fitted data
                    if (fittedRPMS != null && fittedRPMS.Count > 0)
                    {
                        // The fitted curve is drawn in grey before the samples, so the sample dots
                        // sit on top of it.
                        lock (MainMutexLock)
                        {
                            strokePaint.Color = Extensions.ToSKColor(Color.FromRgb(128, 128, 128));
                            strokePaint.StrokeWidth = 6;
                            strokePaint.IsStroke = true;

                            SKPoint pointCurr = new SKPoint((float)GetScaledRPMX(fittedRPMS[0], plotLeft, info.Width - rightGap), (float)GetScaledDial(fittedDials[0], info.Height - bottomGap, plotTop));

                            using (var path = new SKPath())
                            {
                                path.MoveTo(pointCurr);
                                for (int ii = 1; ii < fittedRPMS.Count; ii++)
                                {
                                    SKPoint ptNext = new SKPoint((float)GetScaledRPMX(fittedRPMS[ii], plotLeft, info.Width - rightGap), (float)GetScaledDial(fittedDials[ii], info.Height - bottomGap, plotTop));
                                    path.LineTo(ptNext);
                                    pointCurr = ptNext;
                                }
                                canvas.DrawPath(path, strokePaint);
                            }

                        }//mutex
                    }

                    //Draw plot data
                    if (rpms != null && rpms.Count > 0)
                    {
                        strokePaint.Color = SKColors.Lime;
                        strokePaint.StrokeWidth = 6;
                        if (rpms.Count > 0)
                        {
                            lock (MainMutexLock)
                            {
                                // Setting IsStroke to false switches the paint to fill, so each
                                // sample becomes a solid salmon dot of radius 10.
                                strokePaint.Color = SKColors.Salmon;
                                strokePaint.StrokeWidth = 0;
                                strokePaint.IsStroke = false;
                                for (int ii = 0; ii < rpms.Count; ii++)
                                {
                                    // dials is indexed by rpms positions here, so both lists must
                                    // be at least as long as rpms.
                                    SKPoint pointCurr = new SKPoint((float)GetScaledRPMX(rpms[ii], plotLeft, info.Width - rightGap), (float)GetScaledDial(dials[ii], info.Height - bottomGap, plotTop));
                                    canvas.DrawCircle(pointCurr, 10, strokePaint);
                                }
                            }
                        }//mutex
                    }//count RPM >0

                    // Draw touch point
                    if (touchId != -1)
                    {
                        //Get a point within range to view regardless of time or rpms
                        SKPoint touchPixelPoint = ConvertToPixel(touchPoint);
                        // This layout shows a readout only when the touch lies inside the plot
                        // window. The time-based layouts instead rely on GetValues rejecting times
                        // outside minX..maxX.
                        if (touchPixelPoint.X >= plotLeft && touchPixelPoint.X <= (info.Width - rightGap) && touchPixelPoint.Y >= (plotTop) && touchPixelPoint.Y <= (info.Height - bottomGap))
                        {
                            // GetRPMX turns the touch X back into an RPM, using log10 in log mode.
                            // That RPM then picks the nearest stored sample.
                            double touchRPM = GetRPMX(touchPixelPoint.X, plotLeft, (info.Width - rightGap));
                            double touchOutRPM = -1;
                            double touchDial = -1;
                            double touchFittedDial = -1;
                            int indResults = GetValues(touchRPM, out touchOutRPM, out touchDial, out touchFittedDial);
                            // Visc uses the matched sample's own RPM and dial, not the RPM under
                            // the finger. Fit is the fitted dial nearest that sample's RPM.
                            double touchVisc = touchOutRPM > 0 ? touchDial * 300 / touchOutRPM : 0;
                            if (indResults > -1)
                            {
                                string[] valueText = new string[] { "RPM = " + touchOutRPM.ToString("N0"), "Dial = " + touchDial.ToString("N1"), "Visc = " + touchVisc.ToString("N1"), "Fit = " + touchFittedDial.ToString("N1") };
                                textPaint.TextSize = 25;
                                double startTextY = plotTop + textPaint.TextSize;
                                for (int ii = 0; ii < valueText.Length; ii++)
                                {
                                    SKPoint currPosition = new SKPoint((float)(plotLeft + 20), (float)startTextY);
                                    canvas.DrawText(valueText[ii], currPosition, textPaint);
                                    startTextY = startTextY + textPaint.TextSize + 2;
                                }
                                strokePaint.Color = SKColors.White;
                                strokePaint.StrokeWidth = 0;
                                canvas.DrawLine(touchPixelPoint.X, (float)plotTop, touchPixelPoint.X, (float)(info.Height - bottomGap), strokePaint);
                            }
                        }
                    }
                }
                // This runs for every layout after its own drawing, with the same canvas and
                // surface size.
                DrawLabels(canvas, info);

            }
            catch (Exception ex)
            {
                // Only the message and stack trace are written out. Nothing is retried, and the
                // partly drawn surface is still snapshotted.
                Console.WriteLine(ex.Message + "\n" + ex.StackTrace);
            }
            finally
            {
                // A snapshot of the last paint, also of one that failed midway, is kept as a
                // bitmap so the PDF exports embed the chart as shown. Before the first paint it is
                // null.
                using (SKImage image = e.Surface.Snapshot())
                {
                    // The snapshot goes through PNG encoding and decoding into a standalone
                    // SKBitmap. The previous bitmap is disposed just before the reference is
                    // replaced.
                    using (SKData data = image.Encode(SKEncodedImageFormat.Png, 100))
                    {
                        graphBitmap?.Dispose();
                        graphBitmap = SKBitmap.Decode(data);
                    }
                }
            }
        }

        //Little Scale Functions to help Draw
        //Need min and max to figure out scaling
        private double GetScaledTime(double Time, double MinX, double MaxX)
        {
            // This is a linear map from minX..maxX onto the pixel span MinX..MaxX. With 0..600
            // onto 100..980, m = 880/600 ≈ 1.467, so time 300 lands at x 540. minX and maxX must
            // differ.
            double m = (MaxX - MinX) / (maxX - minX);
            double b = MinX - m * minX;

            return m * Time + b;
        }

        /// <summary>
        /// This inverts GetScaledTime with the same slope and offset, so x 540 gives back 300. Grid
        /// labels come from it, so they follow minX..maxX even when the values are not round.
        /// </summary>
        private double GetTime(double X, double MinX, double MaxX)
        {
            double m = (MaxX - MinX) / (maxX - minX);
            double b = MinX - m * minX;

            return ((X - b) / m);
        }

        /// <summary>
        /// In log mode, positions follow log10. With 1..1000 across 100..980, m = 880/3 ≈ 293.3, so
        /// 100 RPM lands at x ≈ 686.7. Log mode needs positive RPM values. Linear mode is the same
        /// map as GetScaledTime.
        /// </summary>
        private double GetScaledRPMX(double RPM, double PlotLeft, double PlotRight)
        {
            if (isLogX)
            {
                double m = (PlotRight - PlotLeft) / (Math.Log10(maxX) - Math.Log10(minX));
                double b = PlotLeft - m * Math.Log10(minX);

                return m * Math.Log10(RPM) + b;
            }
            else
            {
                double m2 = (PlotRight - PlotLeft) / (maxX - minX);
                double b2 = PlotLeft - m2 * minX;

                return m2 * RPM + b2;
            }
        }

        private double GetRPMX(double X, double PlotLeft, double PlotRight)
        {
            // In log mode this undoes the log10 placing of GetScaledRPMX.
            if (isLogX)
            {
                return Math.Pow(10, Math.Log10(minX) + (X - PlotLeft) * (Math.Log10(maxX) - Math.Log10(minX)) / (PlotRight - PlotLeft));
            }
            // The linear inverse: with 0..600 across 100..980, x 540 gives back 300.
            double m = (PlotRight - PlotLeft) / (maxX - minX);
            double b = PlotLeft - m * minX;

            return ((X - b) / m);
        }

        /// <summary>
        /// MinY and MaxY are the pixel rows for minY2 and maxY2. Callers pass the bottom row first,
        /// so higher RPM draws higher. Example: a band from 196 up to 30 with range 0..100 gives m
        /// = -1.66, so 50 RPM lands at y 113.
        /// </summary>
        private double GetScaledRPMY(double RPM, double MinY, double MaxY)
        {
            double m = (MaxY - MinY) / (maxY2 - minY2);
            double b = MinY - m * minY2;

            return m * RPM + b;
        }

        private double GetRPMY(double Y, double MinY, double MaxY)
        {
            // Inverts GetScaledRPMY with the same bottom-first arguments, so y 113 reads back as
            // 50.
            double m = (MaxY - MinY) / (maxY2 - minY2);
            double b = MinY - m * minY2;

            return ((Y - b) / m);
        }

        /// <summary>
        /// Linear example: range 0..80 on a band from 520 up to 196 gives m = -4.05, so dial 40
        /// lands at y 358. The log branch needs Dial and minY1 above 0.
        /// </summary>
        private double GetScaledDial(double Dial, double MinY, double MaxY)
        {
            if (isLogY)
            {
                double m = (MaxY - MinY) / (Math.Log10(maxY1) - Math.Log10(minY1));
                double b = MinY - m * Math.Log10(minY1);

                return m * Math.Log10(Dial) + b;
            }
            else
            {
                double m2 = (MaxY - MinY) / (maxY1 - minY1);
                double b2 = MinY - m2 * minY1;

                return m2 * Dial + b2;
            }
        }

        private double GetDial(double Y, double MinY, double MaxY)
        {
            // In log mode this undoes the log10 placing of GetScaledDial.
            if (isLogY)
            {
                return Math.Pow(10, Math.Log10(minY1) + (Y - MinY) * (Math.Log10(maxY1) - Math.Log10(minY1)) / (MaxY - MinY));
            }
            // The linear inverse of GetScaledDial: with the same band and range, y 358 reads back
            // as 40.
            double m = (MaxY - MinY) / (maxY1 - minY1);
            double b = MinY - m * minY1;

            return ((Y - b) / m);
        }

        //Little Scale Functions to help Draw
        //Need min and max to figure out scaling
        private double GetScaledTemp(double Temp, double MinY, double MaxY)
        {
            // Temperature uses the Y3 range. Callers pass the bottom pixel first, so higher
            // temperatures draw higher.
            double m = (MaxY - MinY) / (maxY3 - minY3);
            // Example: range -1..100 drawn from 520 up to 30 gives m = -490/101 ≈ -4.85 and b ≈
            // 515.1, so 50 degrees lands at y ≈ 272.6.
            double b = MinY - m * minY3;

            return m * Temp + b;
        }

        private double GetTemp(double Y, double MinY, double MaxY)
        {
            // Inverts GetScaledTemp with the same bottom-first pixel rows.
            double m = (MaxY - MinY) / (maxY3 - minY3);
            double b = MinY - m * minY3;

            return ((Y - b) / m);
        }

        /// <summary>
        /// A binary search that assumes times is in ascending order. It narrows until the two
        /// bounds are neighbours, then returns whichever of mid and mid + 1 is closer. Example:
        /// times 0, 10, 20, 30 and Time 17. The search ends with mid 1, and since |17 - 10| &gt;
        /// |17 - 20|, index 2 is returned. An empty list gives -1, and one element gives 0.
        /// </summary>
        private int GetNearestTimeIndex(double Time)
        {
            lock (MainMutexLock)
            {
                if (times.Count <= 0)
                {
                    return -1;
                }

                int ileftTime = 0;
                int irightTime = times.Count - 1;
                int imidTime = (ileftTime + irightTime) / 2;
                while (irightTime - ileftTime > 1)
                {
                    if (Time == times[imidTime])
                    {
                        return (imidTime);
                    }
                    if (Time < times[imidTime])
                    {
                        irightTime = imidTime;
                    }
                    else
                    {
                        ileftTime = imidTime;
                    }
                    imidTime = (ileftTime + irightTime) / 2;
                }
                // Only mid and its right neighbour are compared. An exact match found inside the
                // loop has already returned.
                if (imidTime < times.Count - 1 && Math.Abs(Time - times[imidTime]) > Math.Abs(Time - times[imidTime + 1]))
                {
                    return (imidTime + 1);
                }
                return (imidTime);
            }
        }

        //Get values and modify by reference
        private int GetValues(double Time, out double RPM, out double Dial)
        {
            // Returns -1 with zeros when the time lies outside the axis or nothing is stored.
            // Otherwise it returns 0 with the RPM and dial of the nearest sample by time.
            RPM = 0;
            Dial = 0;
            if (Time < minX || Time > maxX)
            {
                return -1;
            }
            int imid = GetNearestTimeIndex(Time);
            if (imid < 0)
            {
                return -1;
            }
            lock (MainMutexLock)
            {
                RPM = rpms[imid];
                Dial = dials[imid];
            }
            return 0;
        }

        //Get just the temp for requested time
        private int GetTemp(double Time, out double temp)
        {
            // Same range and nearest-index rules as GetValues for temperature. It reads temps
            // without taking the lock itself; the shared-layout caller already holds it.
            temp = 0;
            if (Time < minX || Time > maxX)
            {
                return -1;
            }
            int imid = GetNearestTimeIndex(Time);
            if (imid < 0)
            {
                return -1;
            }
            temp = temps[imid];
            return 0;
        }

        /// <summary>
        /// Unlike the time overload, an empty series returns 0 with zeros rather than -1, so the
        /// readout shows zeros. The nearest sample is the one with the smallest absolute RPM
        /// difference. OrderBy is stable, so ties go to the earlier entry: with rpms 200 and 300
        /// and a touch at 250, 200 wins.
        /// </summary>
        private int GetValues(double RPM, out double OutRPM, out double Dial, out double FittedDial)
        {

            lock (MainMutexLock)
            {
                OutRPM = 0;
                Dial = 0;
                FittedDial = 0;
                if (rpms.Count <= 0)
                {
                    return 0;
                }
                double closestRPM = rpms.OrderBy(n => Math.Abs(n - RPM)).First();
                // IndexOf finds the first entry with that value, so repeated RPMs resolve to their
                // first occurrence.
                int ind = rpms.IndexOf(closestRPM);
                if (ind > -1)
                {
                    OutRPM = rpms[ind];
                    Dial = dials[ind];
                    if (fittedRPMS.Count > 0)
                    {
                        // The fitted point is chosen by closeness to the matched sample's RPM
                        // rather than to the touch. Its index is bounds-checked against
                        // fittedDials before use.
                        closestRPM = fittedRPMS.OrderBy(n => Math.Abs(n - rpms[ind])).First();
                        int indFit = fittedRPMS.IndexOf(closestRPM);
                        if (indFit > -1 && indFit < fittedDials.Count)
                        {
                            FittedDial = fittedDials[indFit];
                        }
                    }
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Pressed adopts any finger and replaces the one tracked before. Moved counts only for the
        /// tracked id. Release, cancel and exit clear the touch whatever the id. Each change
        /// repaints, so the readout follows the finger.
        /// </summary>
        void TouchEffect_TouchAction(object sender, TouchActionEventArgs args)
        {
            try
            {
                TouchTrackingPoint pt = args.Location;
                switch (args.Type)
                {
                    case TouchActionType.Pressed:
                        touchId = args.Id;
                        touchPoint = args.Location;
                        UpdatePlot();
                        break;

                    case TouchActionType.Moved:
                        if (touchId == args.Id)
                        {
                            touchId = args.Id;
                            touchPoint = args.Location;
                            UpdatePlot();
                        }
                        break;

                    case TouchActionType.Cancelled:
                    case TouchActionType.Exited:
                    case TouchActionType.Released:
                        touchId = -1;
                        UpdatePlot();
                        break;
                }

            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Touch points arrive in view units, while drawing uses canvas pixels. Each axis is scaled
        /// by the ratio of canvas size to view size: a 400-wide view over a 1200-pixel canvas turns
        /// x 100 into 300.
        /// </summary>
        SKPoint ConvertToPixel(TouchTrackingPoint pt)
        {
            return new SKPoint((float)(skCanvasView.CanvasSize.Width * pt.X / skCanvasView.Width),
                               (float)(skCanvasView.CanvasSize.Height * pt.Y / skCanvasView.Height));
        }
    }
}
