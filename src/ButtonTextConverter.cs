using System;
using System.Globalization;
using Xamarin.Forms;

namespace Phoneword
{
    /// <summary>
    /// Maps a test-type code to its button label, using the same codes as
    /// ButtonBackgroundColorConverter.
    /// </summary>
    public class ButtonTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or a non-int value falls through to "N/A".
            if (value is int)
            {
                int type = (int)value;
                switch (type)
                {
                    case 0:
                        return "Standard Rheology";
                    case 1:
                        return "Quick Rheology";
                    case 2:
                        return "Continuous Rheology";
                    case 9:
                        return "Manual Testing";
                    case 8:
                        return "Test Builder";
                    case 3:
                        return "Last Rheology";
                    case 4:
                        return "Hydraulics Analysis";
                    case 5:
                        return "Calibration Check";
                }
            }

            // Codes 6 and 7, and any code not listed, show "N/A".
            return "N/A";
        }

        /// <summary>
        /// One-way converter: labels are never parsed back into codes.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
