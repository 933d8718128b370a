using System;
using System.Globalization;
using Xamarin.Forms;

namespace Phoneword
{
    /// <summary>
    /// Colours the calibration fit coefficient (CalibrationData.FitCoefficient, R² from 0 to 1). The
    /// code names no limit, so one plain rule: R² of 0.99 or more is a good fit (green), anything
    /// lower red.
    /// </summary>
    public class FitBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double fit && fit >= 0.99 ? Color.LimeGreen : Color.Red;
        }

        /// <summary>
        /// One-way converter: a colour cannot be turned back into a fit coefficient.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
