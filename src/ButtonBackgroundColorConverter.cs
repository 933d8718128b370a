/*
 * Turns an integer module identifier into the background color of its button for Xamarin.Forms
 * bindings: standard, quick and last rheology share LightSalmon, continuous rheology, manual
 * testing and test builder share LightGoldenrodYellow, hydraulics gets Lime and calibration
 * DeepSkyBlue.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Phoneword.Data;

namespace Phoneword
{
    public class ButtonBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a boxed int, null included, skips the switch, and so does an int
            // matching no case; both end in Gray.
            if (value is int)
            {
                int type = (int)value;
                switch (type)
                {
                    case Constants.ModuleID.StandardRheology:
                        return Color.LightSalmon;
                    case Constants.ModuleID.QuickRheology:
                        return Color.LightSalmon;
                    case Constants.ModuleID.ContinuousRheology:
                        return Color.LightGoldenrodYellow;
                    case Constants.ModuleID.ManualRheology:
                        return Color.LightGoldenrodYellow;
                    case Constants.ModuleID.TestBuilder:
                        return Color.LightGoldenrodYellow;
                    case Constants.ModuleID.LastRheology:
                        return Color.LightSalmon;
                    case Constants.ModuleID.Hydraulics:
                        return Color.Lime;
                    case Constants.ModuleID.Calibration:
                        return Color.DeepSkyBlue;
                }
            }

            return Color.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only source-to-target conversion exists, so any call converting a color back to a
            // module ID throws.
            throw new NotSupportedException();
        }
    }
}
