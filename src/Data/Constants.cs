/*
 * Compile-time constants shared across the app: print font sizes, device model labels and payload
 * sizes, integer module IDs with their display names, test step state labels, test builder state
 * numbers and the key names for temperature calibration. ModuleIDToString is the only logic; it
 * joins each ModuleID value to the matching ModuleName text through a switch. All other members
 * are plain values read by other code.
 */
using System;

namespace Phoneword.Data
{
    public static class Constants
    {
        public static class PrintFontSize
        {
            public const int Small = 10;
            public const int Medium = 12;
            /// <summary>
            /// SectionHeader has the same value as Medium (12), and ColumnHeader has the same value
            /// as Body (11). They are kept as separate constants so each can be changed on its own.
            /// </summary>
            public const int SectionHeader = 12;
            public const int ColumnHeader = 11;
            public const int Body = 11;

            public const int Header = 14;
        }

        /// <summary>
        /// The constant names do not match the text word for word (E800 holds "Model 800E"), so
        /// search by the string value, not by the name.
        /// </summary>
        public static class DeviceModel
        {
            public const string M900 = "Model M900";
            public const string E800 = "Model 800E";
        }
        /// <summary>
        /// U5 has a payload size here but no entry in DeviceModel.
        /// </summary>
        public static class DeviceCommUPayloadSize
        {
            public const int M900 = 82;
            public const int E800 = 60;
            public const int U5 = 30;
        }
        /// <summary>
        /// The IDs run densely from 0 to 9, and each has a case in ModuleIDToString. Adding a
        /// module means adding an ID, a ModuleName entry and a switch case.
        /// </summary>
        public static class ModuleID
        {
            public const int StandardRheology = 0;
            public const int QuickRheology = 1;
            public const int ContinuousRheology = 2;
            public const int LastRheology = 3;
            public const int Hydraulics = 4;
            public const int Calibration = 5;
            public const int Settings = 6;
            public const int Database = 7;
            public const int TestBuilder = 8;
            public const int ManualRheology = 9;
        }

        /// <summary>
        /// Returns the display name for a module ID. A value outside 0 to 9, such as -1 or 10,
        /// matches no case and yields "UNKNOWN" instead of throwing.
        /// </summary>
        public static string ModuleIDToString(int ID)
        {
            switch (ID)
            {
                case ModuleID.StandardRheology:
                    return ModuleName.StandardRheology;
                case ModuleID.QuickRheology:
                    return ModuleName.QuickRheology;
                case ModuleID.ContinuousRheology:
                    return ModuleName.ContinuousRheology;
                case ModuleID.LastRheology:
                    return ModuleName.LastRheology;
                case ModuleID.Hydraulics:
                    return ModuleName.Hydraulics;
                case ModuleID.Calibration:
                    return ModuleName.Calibration;
                case ModuleID.Settings:
                    return ModuleName.Settings;
                case ModuleID.Database:
                    return ModuleName.Database;
                case ModuleID.TestBuilder:
                    return ModuleName.TestBuilder;
                case ModuleID.ManualRheology:
                    return ModuleName.ManualRheology;
            }
            return "UNKNOWN";
        }

        public static class ModuleName
        {
            public const string StandardRheology = "Standard Rheology Test";
            public const string QuickRheology = "Quick Rheology Test";
            public const string ContinuousRheology = "Continuous Rheology Test";
            public const string LastRheology = "Last Saved Rheology";
            public const string Hydraulics = "Hydraulics Analysis";
            public const string Calibration = "Calibrations";
            public const string Settings = "Settings";
            public const string Database = "Browse Database";
            public const string TestBuilder = "Test Builder";
            public const string ManualRheology = "Manual Rheology";
        }
        /// <summary>
        /// Because this is a const, callers in other assemblies copy the value when they are
        /// compiled.
        /// </summary>
        public static class SoftwareVersion
        {
            public const string Version = "1.0.0";
        }
        /// <summary>
        /// These texts match the literals that TestSchedule writes into TestStep.State and GelStep,
        /// so changing one means changing the other.
        /// </summary>
        public static class TestStepState
        {
            public const string Heat = "Heat";
            public const string Rotate = "Rotate";
            public const string Cond = "Cond";
            public const string Gel = "Gel";
            public const string Gel10Sec = "10-Sec Gel";
            public const string Gel10Min = "10-Min Gel";
            public const string Gel30Min = "30-Min Gel";
        }
        /// <summary>
        /// The states are numbered 0 through 5, from Initial to Complete.
        /// </summary>
        public static class TestBuilderStates
        {
            public const int Initial = 0;
            public const int TempCondition = 1;
            public const int RPMCondition = 2;
            public const int RampCondition = 3;
            public const int TimeCondition = 4;
            public const int Complete = 5;
        }

        /// <summary>
        /// These are lookup key names, not the slope and offset values themselves.
        /// </summary>
        public static class TemperatureCalibrationKeys
        {
            public const string Slope = "TemperatureCalibrationSlope";
            public const string Offset = "TemperatureCalibrationOffset";
        }
    }
}
