/*
 * A sqlite-net table row holding one saved record. It includes the test type and device, rheology
 * inputs and readings, hydraulics inputs and results, browse fields, calibration standard and
 * measured readings, and report details. Each public property maps to a column, and ID is assigned
 * by the database on insert.
 */
using System;

using SQLite;

namespace Phoneword.Models
{
    public class TodoItem
    {
        /// <summary>
        /// ID is 0 until the row is inserted; sqlite-net then fills it with the generated key.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public DateTime CurrentDate { get; set; }
        /// <summary>
        /// These numbers agree with ModuleID: StandardRheology is 0, QuickRheology is 1 and
        /// ContinuousRheology is 2.
        /// </summary>
        public int TestType { get; set; } //0 = std, 1 = quick, 2 = continuous
        public string DeviceName { get; set; }
        public string DeviceId { get; set; }

        /*
        * Common
        */
        public string RheologyComments { get; set; }
        public double RheologyTemperature { get; set; }
        /// <summary>
        /// These flags mirror the IsGel parameters of TestSchedule.StandardTestGels. The Gel10Sec
        /// to Gel30Min doubles further down hold readings, not choices.
        /// </summary>
        public bool IsGel10Sec { get; set; }
        public bool IsGel10Min { get; set; }
        public bool IsGel30Min { get; set; }
        

        /*
        * Hydraulics
        */
        public string HydraulicComments { get; set; }
        public double WellDepth { get; set; }
        public double MaxAngle { get; set; }
        public double CasingDepth { get; set; }
        public double CasingID { get; set; }
        public double Bitsize { get; set; }
        public double BitTFA { get; set; }
        public double LandingDepth { get; set; }
        public double KOP { get; set; }
        public double PipeOD { get; set; }
        public double PipeID { get; set; }

        public double Density { get; set; }
        public double Flowrate { get; set; }
        public double TotalLoss { get; set; }
        public double AnnLoss { get; set; }
        public double PipeLoss { get; set; }
        public double BitLoss { get; set; }
        public double ECDCsg { get; set; }
        public double ECDTD { get; set; }

        //Rheologies
        public double R600 { get; set; }
        /// <summary>
        /// R600 through R3 line up with the six rotate speeds, 600 down to 3 RPM, in
        /// TestSchedule.StandardTestNoGels.
        /// </summary>
        public double R300 { get; set; }
        public double R200 { get; set; }
        public double R100 { get; set; }
        public double R6 { get; set; }
        public double R3 { get; set; }

        //Gels
        public double Gel10Sec { get; set; }
        public double Gel10Min { get; set; }
        public double Gel30Min { get; set; }

        //Common
        public double PV { get; set; }
        public double YP { get; set; }
        public double LSYP { get; set; }

        // Mud Parameters 
        public double MPLN { get; set; }
        public double MPLK { get; set; }
        public double MPLTY { get; set; }

        //indexers
        public string BrowseByType { get; set; } 
        /// <summary>
        /// The year is stored as an int, while the month is stored as a string.
        /// </summary>
        public int BrowseByYear { get; set; }
        public string BrowseByMonth { get; set; }
        public string BrowseKeywords { get; set; }

        /*
        * Calibrations
        */
        public string CalibrationComments { get; set; }

        public double CalibrationTemperature { get; set; }
        public double CalibrationViscosity { get; set; }
        public string CalibrationBob { get; set; }
        public string CalibrationSpring { get; set; }

        public string CalibrationModel { get; set; }
        public string CalibrationModelSerialNumber { get; set; }

        /// <summary>
        /// Standard and Measured pairs cover 600, 300, 200 and 100 RPM, the same four speeds that
        /// TestSchedule.CalibrationSteps rotates at.
        /// </summary>
        public double CalibrationStandardR600 { get; set; }
        public double CalibrationStandardR300 { get; set; }
        public double CalibrationStandardR200 { get; set; }
        public double CalibrationStandardR100 { get; set; }

        public double CalibrationMeasuredR600 { get; set; }
        public double CalibrationMeasuredR300 { get; set; }
        public double CalibrationMeasuredR200 { get; set; }
        public double CalibrationMeasuredR100 { get; set; }


        public string SendReportsTo { get; set; }
        public string TestName { get; set; }
        public string PlotDataFile { get; set; }
        public string Keywords { get; set; }

        public bool Done { get; set; }
    }
}
