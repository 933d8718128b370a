using System.Collections.Generic;
using System.Linq;

namespace Phoneword.Data
{
    /// <summary>
    /// The instrument reports °C; the user sees the unit chosen on the Settings page. Also keeps
    /// the short buffer of recent sample temperatures whose mean Interface900 publishes.
    /// </summary>
    public static class TemperatureInterface
    {
        const int TempBufferSize = 5;
        static readonly List<double> tempBuffer = new List<double>();

        public static double getTempUnitPreference(double celsius)
        {
            return OptionsInterface.tempUnit == "Celsius" ? celsius : celsius * 9.0 / 5.0 + 32.0;
        }

        /// <summary>
        /// Text that is not a number is given back unchanged.
        /// </summary>
        public static string getTempUnitPreference(string celsius)
        {
            double value;
            return double.TryParse(celsius, out value) ? getTempUnitPreference(value).ToString("F1") : celsius;
        }

        public static double convertToCelsius(double value)
        {
            return OptionsInterface.tempUnit == "Celsius" ? value : (value - 32.0) * 5.0 / 9.0;
        }

        public static void TempBufferAdd(double celsius)
        {
            lock (tempBuffer)
            {
                tempBuffer.Add(celsius);
                if (tempBuffer.Count > TempBufferSize)
                {
                    tempBuffer.RemoveAt(0);
                }
            }
        }

        public static double TempBufferGet()
        {
            lock (tempBuffer)
            {
                return tempBuffer.Count == 0 ? 0 : tempBuffer.Average();
            }
        }

        public static void TempBufferReset()
        {
            lock (tempBuffer)
            {
                tempBuffer.Clear();
            }
        }
    }
}
