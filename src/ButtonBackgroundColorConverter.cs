using System;
using System.Globalization;
using Xamarin.Forms;

namespace Phoneword
{
    /// <summary>
    /// Maps a test-type code to the background colour of its button; the codes match those in
    /// ButtonTextConverter, so a new type needs an entry in both.
    /// </summary>
    public class ButtonBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A boxed value of any other type, including null, falls through to grey.
            if (value is int)
            {
                int type = (int)value;
                switch (type)
                {
                    case 0:
                        return Color.LightSalmon;
                    case 1:
                        return Color.LightSalmon;
                    case 2:
                        return Color.LightGoldenrodYellow;
                    case 9:
                        return Color.LightGoldenrodYellow;
                    case 8:
                        return Color.LightGoldenrodYellow;
                    case 3:
                        return Color.LightSalmon;
                    case 4:
                        return Color.Lime;
                    case 5:
                        return Color.DeepSkyBlue;
                }
            }

            // Codes 6 and 7, and any code not listed, get grey.
            return Color.Gray;
        }

        /// <summary>
        /// One-way converter: a colour cannot be turned back into a test type.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
