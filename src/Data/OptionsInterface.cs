namespace Phoneword.Data
{
    /// <summary>
    /// The stored Settings values, read again by settingsUpdate, and the one Interface900 that
    /// every page shares.
    /// </summary>
    public static class OptionsInterface
    {
        static Interface900 wifiInterface;
        static bool loaded;
        static string unit;
        static double stepTime, conditioningTime, averagingTime, tolerance;

        public static string tempUnit
        {
            get
            {
                Load();
                return unit;
            }
        }

        public static void settingsUpdate()
        {
            unit = ReadProperty.ReadString(ReadProperty.GetProperty("TempUnit", "")).Equals("Celsius") ? "Celsius" : "Fahrenheit";
            stepTime = ReadDouble("StepTime");
            conditioningTime = ReadDouble("ConditioningTime");
            averagingTime = ReadDouble("AveragingTime");
            tolerance = ReadDouble("TempTolerance");
            loaded = true;
        }

        public static double getStepTime()
        {
            Load();
            return stepTime;
        }

        public static double getConditioningTime()
        {
            Load();
            return conditioningTime;
        }

        public static double getAveragingTime()
        {
            Load();
            return averagingTime;
        }

        /// <summary>
        /// The tolerance is entered in the user's unit and compared with °C readings, so a
        /// Fahrenheit tolerance is given back as the same difference in °C.
        /// </summary>
        public static double getTolerance()
        {
            Load();
            return unit == "Celsius" ? tolerance : tolerance * 5.0 / 9.0;
        }

        /// <summary>
        /// Read from the store on every call: RheologySetup writes TempMode without calling
        /// settingsUpdate.
        /// </summary>
        public static string getTempMode()
        {
            return ReadProperty.ReadString(ReadProperty.GetProperty("TempMode", ""));
        }

        public static Interface900 GetWifiInterface()
        {
            if (wifiInterface == null)
            {
                wifiInterface = new Interface900();
            }
            return wifiInterface;
        }

        static void Load()
        {
            if (!loaded)
            {
                settingsUpdate();
            }
        }

        static double ReadDouble(string key)
        {
            double value;
            double.TryParse(ReadProperty.ReadString(ReadProperty.GetProperty(key, "")), out value);
            return value;
        }
    }
}
