using System;
using System.Globalization;
using Xamarin.Forms;

namespace Phoneword
{
    /// <summary>
    /// Colours a calibration reading shown as "standard / measured" (CalibrationData.DisplayR600 and
    /// the others) by the pass rule of the calibration report: the measured dial reading may differ
    /// from the standard by at most 1.5. White while there is no measurement (the standard alone).
    /// </summary>
    public class TextBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string[] parts = (value as string ?? "").Split('/');
            // DisplayR* formats with the current culture, so it is read back with it.
            if (parts.Length == 2
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.CurrentCulture, out double standard)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.CurrentCulture, out double measured))
            {
                return Math.Abs(standard - measured) > 1.5 ? Color.Red : Color.LimeGreen;
            }
            return Color.White;
        }

        /// <summary>
        /// One-way converter: a colour cannot be turned back into a reading.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
