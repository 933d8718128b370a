/*
 * Gathers what is recorded for one test: a database ID and date, device name and ID, comments,
 * keywords, SendReportsTo text, a set of numeric figures, gel flags, a plot data file name and a
 * test type code. It also holds the nested Rheology, BrowseData and CalibrationData objects and a
 * list of manual plot points. The constructor creates the three nested objects and stamps the
 * current local time, while Plot stays null. Every setter but DBID raises PropertyChanged with the
 * property's name. Changes inside a nested object raise events on that object, not on TestData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Phoneword.Models
{
    public class TestData : INotifyPropertyChanged
    {
        
        /// <summary>
        /// Carries no notification; it is 0 until assigned, and the class does not assign it
        /// itself.
        /// </summary>
        private int dbID;
        private DateTime currentDate;

        /// <summary>
        /// The numeric figures are stored independently, and none is computed from another in this
        /// class. For example, TotalLoss is not the sum of AnnLoss, PipeLoss and BitLoss unless the
        /// caller sets it so.
        /// </summary>
        private double      wellDepth;
        private double      kop;
        private double      landingDepth;    
        private double      maxAngle;    
        private double      casingDepth;    
        private double      casingID;    
        private double      pipeOD;    
        private double      pipeID;    
        private double      bitsize;		    
        private double      bitTFA;    
        private double      flowrate;    
        private double      density;    
        /// <summary>
        /// These are plain stored results; nothing here recalculates them when inputs such as
        /// Flowrate or Density change.
        /// </summary>
        private double      totalLoss;    
        private double      annLoss;    
        private double      pipeLoss;    
        private double      bitLoss;    
        private double      ecdCsg;    
        private double      ecdTD;    
        private double      bitHHP;    
        private double      bitHSI;    
        /// <summary>
        /// Strings start null; no setter trims, checks or limits them.
        /// </summary>
        private string      deviceName;
        private string      deviceId;
        private string      hydraulicComments;
        private string      rheologyComments;
        private string      keywords; 
        private string      sendReportsTo;
        private bool        isGel10Sec;
        private bool        isGel10Min;
        private bool        isGel30Min;
        private string      plotDataFile;
        private string      testName;
        private int         testType;

        private Rheology     rheology;
        private BrowseData   browseData;
        private CalibrationData calibrationData;

        /// <summary>
        /// Null after construction, because the constructor does not create a list; callers must
        /// assign one before adding points.
        /// </summary>
        private List<ManualPlot> plot;

        /// <summary>
        /// The TestType codes, as ButtonTextConverter and BrowseDatabase name them.
        /// </summary>
        public enum TestTypes
        {
            /// <summary>
            /// Values 6 and 7 have no name here. Because TestType is an int, comparisons need a
            /// cast such as (int)TestTypes.calibration, and casting 6 to TestTypes yields an
            /// unnamed value rather than an error.
            /// </summary>
            standardRheology = 0, quickRheology = 1, continuousRheology = 2, lastRheology = 3,
            hydraulics = 4, calibration = 5, testBuilder = 8, manualTesting = 9
        }


        /// <summary>
        /// DateTime.Now gives local time. The fields are set directly, so construction raises no
        /// events.
        /// </summary>
        public TestData()
        {
            rheology = new Rheology();
            browseData = new BrowseData();
            calibrationData = new CalibrationData();
            currentDate = DateTime.Now;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the local delegate is null and nothing is raised. The literal names
        /// passed in must match property names exactly for bindings to update.
        /// </summary>
        protected void OnPropertyChanged(string e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(e));
        }


        /// <summary>
        /// Plain get and set with no event, so changing DBID on a displayed object does not refresh
        /// a bound view.
        /// </summary>
        public int DBID
        {
            set { dbID = value; }
            get { return dbID; }
        }

        /// <summary>
        /// Replacing the date raises CurrentDate; the constructor's initial stamp stays until then.
        /// </summary>
        public DateTime CurrentDate
        {
            get { return currentDate; }
            set
            {
                currentDate = value;                    
                OnPropertyChanged("CurrentDate");
            }
        }

        /// <summary>
        /// Accepts any int, not only the TestTypes values.
        /// </summary>
        public int TestType
        {
            set
            {
                testType = value;
                OnPropertyChanged("TestType");
            }
            get { return testType; }
        }

        public string DeviceName
        {
            set
            {
                deviceName = value;
                OnPropertyChanged("DeviceName");
            }
            get { return deviceName; }
        }

        public string DeviceID
        {
            // The event is raised as "DeviceID", matching the property rather than the field
            // deviceId.
            set { 
                deviceId = value;
                OnPropertyChanged("DeviceID");
            }
            get { return deviceId; }
        }

        /// <summary>
        /// The property and its event both use the spelling HydaulicComments, so bindings must use
        /// that name, while the field is hydraulicComments.
        /// </summary>
        public string HydaulicComments
        {
            set
            {
                hydraulicComments = value;
                OnPropertyChanged("HydaulicComments");
            }
            get { return hydraulicComments; }
        }

        public string RheologyComments
        {
            set
            {
                rheologyComments = value;
                OnPropertyChanged("RheologyComments");
            }
            get { return rheologyComments; }
        }

        public string Keywords
        {
            set
            {
                keywords = value;
                OnPropertyChanged("Keywords");
            }
            get { return keywords; }
        }

        public string SendReportsTo
        {
            set
            {
                sendReportsTo = value;
                OnPropertyChanged("SendReportsTo");
            }
            get { return sendReportsTo; }
        }

        /// <summary>
        /// Only the file name string is kept; no file is read or written here.
        /// </summary>
        public string PlotDataFile
        {
            set
            {
                plotDataFile = value;
                OnPropertyChanged("PlotDataFile");
            }
            get { return plotDataFile; }
        }

        public string TestName
        {
            set
            {
                testName = value;
                OnPropertyChanged("TestName");
            }
            get { return testName; }
        }

        /// <summary>
        /// Each numeric setter stores any double, including negatives and NaN, and raises its event
        /// even when the value is unchanged.
        /// </summary>
        public double WellDepth
        {
            set
            {
                wellDepth = value;
                OnPropertyChanged("WellDepth");
            }
            get { return wellDepth; }
        }

        public double KOP
        {
            set
            {
                kop = value;
                OnPropertyChanged("KOP");
            }
            get { return kop; }
        }

        public double LandingDepth
        {
            set
            {
                landingDepth = value;
                OnPropertyChanged("LandingDepth");
            }
            get { return landingDepth; }
        }

        public double MaxAngle
        {
            set
            {
                maxAngle = value;
                OnPropertyChanged("MaxAngle");
            }
            get { return maxAngle; }
        }

        public double CasingDepth
        {
            set
            {
                casingDepth = value;
                OnPropertyChanged("CasingDepth");
            }
            get { return casingDepth; }
        }
        public double CasingID
        {
            set
            {
                casingID = value;
                OnPropertyChanged("CasingID");
            }
            get { return casingID; }
        }
        public double PipeOD
        {
            set
            {
                pipeOD = value;
                OnPropertyChanged("PipeOD");
            }
            get { return pipeOD; }
        }

        public double PipeID
        {
            set
            {
                pipeID = value;
                OnPropertyChanged("PipeID");
            }
            get { return pipeID; }
        }

        public double Bitsize
        {
            set
            {
                bitsize = value;
                OnPropertyChanged("Bitsize");
            }
            get { return bitsize; }
        }

        public double BitTFA
        {
            set
            {
                bitTFA = value;
                OnPropertyChanged("BitTFA");
            }
            get { return bitTFA; }
        }

        public double Flowrate
        {
            set
            {
                flowrate = value;
                OnPropertyChanged("Flowrate");
            }
            get { return flowrate; }
        }

        public double Density
        {
            set
            {
                density = value;
                OnPropertyChanged("Density");
            }
            get { return density; }
        }

        public double TotalLoss
        {
            set
            {
                totalLoss = value;
                OnPropertyChanged("TotalLoss");
            }
            get { return totalLoss; }
        }

        public double AnnLoss
        {
            set
            {
                annLoss = value;
                OnPropertyChanged("AnnLoss");
            }
            get { return annLoss; }
        }

        public double PipeLoss
        {
            set
            {
                pipeLoss = value;
                OnPropertyChanged("PipeLoss");
            }
            get { return pipeLoss; }
        }

        public double BitLoss
        {
            set
            {
                bitLoss = value;
                OnPropertyChanged("BitLoss");
            }
            get { return bitLoss; }
        }

        public double ECDCsg
        {
            set
            {
                ecdCsg = value;
                OnPropertyChanged("ECDCsg");
            }
            get { return ecdCsg; }
        }

        public double ECDTD
        {
            set
            {
                ecdTD = value;
                OnPropertyChanged("ECDTD");
            }
            get { return ecdTD; }
        }

        public double BitHHP
        {
            set
            {
                bitHHP = value;
                OnPropertyChanged("BitHHP");
            }
            get { return bitHHP; }
        }

        public double BitHSI
        {
            set
            {
                bitHSI = value;
                OnPropertyChanged("BitHSI");
            }
            get { return bitHSI; }
        }

        /// <summary>
        /// The three gel flags are independent of the Gel values in Rheology; setting a flag does
        /// not touch those values.
        /// </summary>
        public bool IsGel10Sec
        {
            set
            {
                isGel10Sec = value;
                OnPropertyChanged("IsGel10Sec");
            }
            get { return isGel10Sec; }
        }

        public bool IsGel10Min
        {
            set
            {
                isGel10Min = value;
                OnPropertyChanged("IsGel10Min");
            }
            get { return isGel10Min; }
        }

        public bool IsGel30Min
        {
            set
            {
                isGel30Min = value;
                OnPropertyChanged("IsGel30Min");
            }
            get { return isGel30Min; }
        }


        /// <summary>
        /// Accepts any instance, null included, and raises only this name. Listeners subscribed to
        /// the old Rheology object stay attached to it rather than to the new one.
        /// </summary>
        public Rheology Rheology
        {
            set
            {
                rheology = value;
                OnPropertyChanged("Rheology");
            }
            get { return rheology; }
        }

        public BrowseData BrowseData
        {
            set
            {
                browseData = value;
                OnPropertyChanged("BrowseData");
            }
            get { return browseData; }
        }

        /// <summary>
        /// As with Rheology, replacing CalibrationData raises only CalibrationData. Edits to its
        /// viscosity or measured readings notify on the CalibrationData object itself.
        /// </summary>
        public CalibrationData CalibrationData
        {
            set
            {
                calibrationData = value;
                OnPropertyChanged("CalibrationData");
            }
            get { return calibrationData; }
        }

        /// <summary>
        /// The event fires only when a whole list is assigned. Add and Remove on
        /// List&lt;ManualPlot&gt; raise nothing, so a view refreshes for new points only if the
        /// list is reassigned.
        /// </summary>
        public List<ManualPlot> Plot
        {
            set
            {
                plot = value;
                OnPropertyChanged("Plot");
            }
            get { return plot; }
        }

    }

}
