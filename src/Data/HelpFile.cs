/*
 * Maps fixed key strings to help text. Keys holds the strings callers pass in, contents pairs each
 * string with its text, and GetHelp scans contents for the first pair whose key equals the
 * argument. Matching is exact and case-sensitive, and a key with no pair yields null rather than
 * an exception. Adding help for a new entry takes both a constant in Keys and a pair in contents
 * with the identical string.
 */
using System;
using System.Collections.Generic;

namespace Phoneword.Data
{
    /// <summary>
    /// Has no instance state: contents is built once by the static initializer before its first
    /// use, and GetHelp only reads it.
    /// </summary>
    public static class HelpFile
    {
        /// <summary>
        /// Each constant works only if it equals a pair's key in contents character for character,
        /// because GetHelp compares with ==. A constant with no matching pair makes GetHelp return
        /// null.
        /// </summary>
        public static class Keys
        {
            /// <summary>
            /// This is the only key containing an underscore; the pair in contents uses the same
            /// spelling, so the lookup still matches.
            /// </summary>
            public const string HomeStart = "HOME_START";
            public const string Settings = "SETTINGS";
            public const string Rheology = "RHEOLOGY";
            public const string RheologySetup = "RHEOLOGYSETUP";
            public const string GraphOptions = "GRAPHOPTIONS";
            public const string MaxAngle = "MAXANGLE";
            public const string RheologyResult = "RHEOLOGYRESULT";
            public const string Hydraulics = "HYDRAULICS";
            /// <summary>
            /// WellDepth through Flowrate key the hydraulics input fields. Each of their texts ends
            /// with the field's unit in parentheses, and that text is the only place in this class
            /// where the unit appears.
            /// </summary>
            public const string WellDepth = "WELLDEPTH";
            public const string CasingDepth = "CASINGDEPTH";
            public const string CasingID = "CASINGID";
            public const string BitSize = "BITSIZE";
            public const string BitTFA = "BITTFA";
            public const string KOP = "KOP";
            public const string LandingDepth = "LANDINGDEPTH";
            public const string PipeOD = "PIPEOD";
            public const string PipeID = "PIPEID";
            public const string FluidDensity = "FLUIDDENSITY";
            public const string Flowrate = "FLOWRATE";
            public const string DatabaseView = "DATABASEVIEW";
            public const string TestBuilder = "TESTBUILDER";
            public const string DataArchival = "DATAARCHIVAL";
            public const string HydraulicsResult = "HYDRAULICSRESULT";
            public const string TemperatureCalibration = "TEMPERATURECALIBRATION";
            public const string ManualRheology = "MANUALRHEOLOGY";
            public const string Calibration = "CALIBRATION";
            public const string ManualArchive = "MANUALARCHIVE";
            public const string TestStandardRheology = "TESTSTANDARDRHEOLOGY";
            public const string TestQuickRheology = "TESTQUICKRHEOLOGY";
            public const string TestContinuousRheology = "TESTCONTINUOUSRHEOLOGY";
            /// <summary>
            /// This constant holds the same string as TestStandardRheology, so both constants look
            /// up the same pair.
            /// </summary>
            public const string TestBuilderRheology = "TESTSTANDARDRHEOLOGY";
            public const string RheologyInputTemp = "RHEOLOGYINPUTTEMP";
            public const string RheologyInputHeating = "RHEOLOGYINPUTHEATING";
            public const string RheologyInputGel = "RHEOLOGYINPUTGEL";
            public const string RheologyInputSample = "RHEOLOGYINPUTSAMPLE";
        }

        /// <summary>
        /// Because this is a list of pairs, lookup is a linear scan and duplicate keys are allowed.
        /// With duplicates, Find returns the earliest pair, so a later pair with the same key is
        /// never reached. Apart from that, list order has no effect on results. Line breaks inside
        /// the texts are written as \n escapes.
        /// </summary>
        static List<KeyValuePair<string, string>> contents = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("HOME_START","To get started, first click on Settings to configure the WiFi connection.\nUse the LANRERA logo to return to the Home Page at any time to run desired tests.\n\nVersion: 1.0.0"),
            new KeyValuePair<string, string>("SETTINGS", "Set the IP Address and Port Number for WiFi Adapter. Please make sure to activate the WiFi connection in your phone (Settings -> Connections -> WiFi) to connect to the WiFi for the adapter. If the WiFi corresponding to the adapter is not found, make sure it is plugged in.\n\nOnce device is found, click on Connect button to make sure connection can be established. Then click on Disconnect after connection has been established.\n\nYou can also manually run the device for testing - click on Connect button and then set desired speed. Disconnect when done.\n\nDefault Addresses:\nM900: IP Address 192.168.0.3, Port Number 5000\n800E: IP Address 192.168.4.1, Port Number 8001"),
            new KeyValuePair<string, string>("RHEOLOGY", "Select type of Rheology test to run.\n\n• For Standard Test, select which gel measurements to make.\n• The Quick Rheology test is similar to the standard test, but it does not run any gels.\n• The Continuous RPM test starts at a specified RPM and decreases speed in steps.\n• The Last Saved Rheology test uses the last data set in memory for analysis purposes only.\n\n• The Manual Rheology test allows manual control of the viscometer and automatically captures raw sensor data.\n• The Test Builder allows the creation of custom testing procedures."),
            new KeyValuePair<string, string>("RHEOLOGYSETUP", "Input the desired testing conditions for specific test, then click the forward arrow. Select ? along each testing condition for additional help."),
            new KeyValuePair<string, string>("GRAPHOPTIONS", "Click on X-axis label to toggle between RPM and Shear Rate.\nClick on Y-axis label to toggle between Dial Reading and Shear Stress.\nClick on the X-axis or Y-axis itself to toggle between Linear and Log scales.\nClick on the Select option to change models"),
            new KeyValuePair<string, string>("MAXANGLE", "Maximum Well Angle, or Well Inclination at Well TD. Enter 0 for vertical well. For inclined well, this is maximum well angle reached at Depth = Landing Depth"),
            new KeyValuePair<string, string>("RHEOLOGYRESULT", "Shows result of rheology test. Initial step is always heating.\n\nTesting starts when the sample temperature is within 1°F of set temperature, or the temperature is stable within a 30 second sample, whichever setting is chosen. Data is updated as each RPM step is completed. Graph is updated and calculated parameters are updated after all RPM steps are completed.\n\nTap the forward arrow on the toolbar after a test to go to the data archival page."),
            new KeyValuePair<string, string>("HYDRAULICS", "Perform Hydraulics Analysis along with a rheology test. First, input well data for hydraulics. You can simulate a vertical or an inclined well. Only one string of casing, one openhole section, and one BHA are allowed. You can also input bit data. Other inputs are the fluid density and the drilling flow rate. Fluid rheology data is collected using the following screen. Click on the next arrow to continue."),
            new KeyValuePair<string, string>("DATABASEVIEW", "View data from previous tests that were saved in the data archival page. Database only supports tests captured using DR vs RPM. Click on an entry to view it. Click the X to remove an entry."),
            new KeyValuePair<string, string>("DATAARCHIVAL", "Send the data from the previous page through email as a PDF, or save the data locally to be accessed in the database browser."),
            new KeyValuePair<string, string>("HYDRAULICSRESULT", "Shows result of hydraulics test.\n\nTap the forward arrow on the toolbar to go to the data archival page."),
            new KeyValuePair<string, string>("TEMPERATURECALIBRATION", "Calibrate the temperature sensor of the device. Record the desired externally measured temperature into the 'Calibration Temp' column, then press the 'Measure' button next to it for the machine to gather its internal reading. When ready, press CALCULATE at the bottom of the panel."),
            new KeyValuePair<string, string>("TESTBUILDER", "Build a custom testing procedure. Default testing templates are Standard Rheology and Quick Rheology.\n\nTests and their entries can be added, modified, and removed. This will not affect the tests provided in the main rheology menu.\n\nTasks are executed from top to bottom. If Temp Ramp is 0, the values are executed as RPM > Temp > Run Time. Otherwise, the values are executed as RPM > Temp Ramp > Run Time.\n\nTo execute test, save the test first, then click on the forward arrow to go to the testing page."),
            new KeyValuePair<string, string>("MANUALRHEOLOGY", "Connect to the device and manually perform tests and collect data through the app."),
            new KeyValuePair<string, string>("CALIBRATION", "Calibrate the dial reading and temperature sensor of the device."),
            new KeyValuePair<string, string>("MANUALARCHIVE", "Archive the manual data by emailing a CSV. The device cannot store the data internally."),
            new KeyValuePair<string, string>("WELLDEPTH", "Total Depth of Well(ft)"),
            new KeyValuePair<string, string>("CASINGDEPTH", "Depth of last casing shoe (ft)"),
            new KeyValuePair<string, string>("CASINGID", "ID of last casing (in)"),
            new KeyValuePair<string, string>("BITSIZE", "Diameter of the bit or openhole size (in)"),
            new KeyValuePair<string, string>("BITTFA", "Total Flow Area of the bit nozzles (in²)"),
            new KeyValuePair<string, string>("KOP", "Kickoff Point for inclined well (ft)"),
            new KeyValuePair<string, string>("LANDINGDEPTH", "Landing depth or the depth at which the maximum angle is reached and angle is held constant (ft)"),
            new KeyValuePair<string, string>("PIPEOD", "Outside diameter of Pipe (in)"),
            new KeyValuePair<string, string>("PIPEID", "Inside diameter of Pipe (in)"),
            new KeyValuePair<string, string>("FLUIDDENSITY", "Fluid Density (lbm/gal)"),
            new KeyValuePair<string, string>("FLOWRATE", "Flow rate (gal/min)"),
            new KeyValuePair<string, string>("RHEOLOGYINPUTTEMP", "Target testing temperature for Standard/Quick Rheology testing. Input -1 to skip heating phase."),
            new KeyValuePair<string, string>("RHEOLOGYINPUTHEATING", "Temperature validation mode.\n\nWait until within tolerance\nHeat up fluid until sensor temperature falls within a tolerance set within the settings. Also will continue the test if the sensor temperature is significantly higher than the target temperature.\n\nWait until stable\nContinue the test only if the temperature change is under 0.3°C when the min temp is subtracted from the max temp in the last 60 seconds."),
            new KeyValuePair<string, string>("RHEOLOGYINPUTGEL", "Enable gel testing phases. This setting is only applicable to the Standard Rheology Test. Quick Rheology Test will skip gel testing."),
            new KeyValuePair<string, string>("RHEOLOGYINPUTSAMPLE", "Waiting interval between each data capture. Must be 500 ms or greater and less than half of the Average Buffer Time."),
        };

        /// <summary>
        /// Returns the text for KeyValue, or null when nothing matches. List.Find yields
        /// default(KeyValuePair&lt;string, string&gt;) when there is no match, and that default's
        /// Value is null, so the .Value access does not throw. Example: GetHelp(Keys.KOP) passes
        /// "KOP", finds that pair and returns its text; GetHelp("kop") matches nothing because ==
        /// is case-sensitive, so it returns null. A null KeyValue also matches nothing, since no
        /// pair has a null key.
        /// </summary>
        public static string GetHelp(string KeyValue)
        {
            // The lambda captures KeyValue and is tested against each pair in list order, stopping
            // at the first match.
            return contents.Find(x => x.Key == KeyValue).Value;
        }
    }
}
