/*
 * Turns an integer module identifier into the caption shown on its button, using the same eight
 * module cases as the background color converter so each module gets a matching label and color.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Phoneword.Data;

namespace Phoneword
{
    public class ButtonTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-int values, null included, and ints outside the eight module IDs fall through to
            // the placeholder text "N/A".
            if (value is int)
            {
                int type = (int)value;
                switch (type)
                {
                    // Case labels must be distinct compile-time constants, so two module IDs
                    // sharing a value would stop this switch from compiling.
                    case Constants.ModuleID.StandardRheology:
                        return "Standard Rheology";
                    case Constants.ModuleID.QuickRheology:
                        return "Quick Rheology";
                    case Constants.ModuleID.ContinuousRheology:
                        return "Continuous Rheology";
                    case Constants.ModuleID.ManualRheology:
                        return "Manual Testing";
                    case Constants.ModuleID.TestBuilder:
                        return "Test Builder";
                    case Constants.ModuleID.LastRheology:
                        return "Last Rheology";
                    case Constants.ModuleID.Hydraulics:
                        return "Hydraulics Analysis";
                    case Constants.ModuleID.Calibration:
                        return "Calibration Check";
                }
            }

            return "N/A";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting a caption back into a module ID is not supported and always throws.
            throw new NotSupportedException();
        }
    }

}
