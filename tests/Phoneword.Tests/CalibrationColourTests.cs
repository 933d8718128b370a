/*
 * Checks the two colour converters the calibration page uses for its readings and its fit
 * coefficient. A reading within 1.5 of its standard is green, further off is red, and an
 * unmeasured reading is white. A fit coefficient of 0.99 or more is green, and a lower one is red.
 */
using Phoneword.Models;
using Xamarin.Forms;
using Xunit;

namespace Phoneword.Tests
{
    public class CalibrationColourTests
    {
        [Fact]
        public void Reading_IsGreenWithinOneAndAHalfOfTheStandard_RedBeyond_WhiteUnmeasured()
        {
            TextBackgroundColorConverter converter = new TextBackgroundColorConverter();
            // At 30 cP the standard R300 is 30, so 31.5 is exactly 1.5 over and 31.6 is past the
            // limit.
            CalibrationData data = new CalibrationData { CalibrationViscosity = 30 };

            Assert.Equal(Color.White, converter.Convert(data.DisplayR300, typeof(Color), null, null));
            data.MeasuredR300 = 31.5;
            Assert.Equal(Color.LimeGreen, converter.Convert(data.DisplayR300, typeof(Color), null, null));
            data.MeasuredR300 = 31.6;
            Assert.Equal(Color.Red, converter.Convert(data.DisplayR300, typeof(Color), null, null));
        }

        [Fact]
        public void FitCoefficient_IsGreenFrom099_RedBelow()
        {
            FitBackgroundColorConverter converter = new FitBackgroundColorConverter();
            // Every reading equals its standard for 30 cP: R600 = 30/0.505 = 59.4, and the others
            // 30·rpm/300. The fit is then near one; dropping R600 to 40 breaks the line.
            CalibrationData data = new CalibrationData { CalibrationViscosity = 30, MeasuredR600 = 59.4, MeasuredR300 = 30, MeasuredR200 = 20, MeasuredR100 = 10 };

            Assert.Equal(Color.LimeGreen, converter.Convert(data.FitCoefficient, typeof(Color), null, null));
            data.MeasuredR600 = 40;
            Assert.Equal(Color.Red, converter.Convert(data.FitCoefficient, typeof(Color), null, null));
        }
    }
}
