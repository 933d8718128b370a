/*
 * Tests the settings layer: values stored through ReadProperty, the OptionsInterface getters,
 * temperature conversion and the temperature buffer. The getters and tempUnit change only after
 * settingsUpdate, so each test stores its values first and then calls it. Tests that touch stored
 * settings start a fresh application first. The buffer is reset before use because it is static
 * and shared.
 */
using System.Collections.Generic;
using Phoneword.Data;
using Phoneword.Models;
using Xunit;

namespace Phoneword.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void StoredSettings_ReadBackThroughOptionsInterface()
        {
            TestPlatform.NewApplication();
            Host.Platform.Run(() =>
            {
                ReadProperty.SetProperty("StepTime", "15");
                ReadProperty.SetProperty("AveragingTime", "5");
                ReadProperty.SetProperty("ConditioningTime", "2");
                ReadProperty.SetProperty("TempTolerance", "9");
                ReadProperty.SetProperty("TempUnit", "Fahrenheit");
                // A list is stored as text: GetProperty returns a string that begins with "[".
                ReadProperty.SetProperty("Steps", new List<TestStep> { new TestStep() });
                OptionsInterface.settingsUpdate();

                Assert.Equal(15, OptionsInterface.getStepTime());
                Assert.Equal(5, OptionsInterface.getAveragingTime());
                Assert.Equal(2, OptionsInterface.getConditioningTime());
                // 9 °F of tolerance is 5 °C
                Assert.Equal(5, OptionsInterface.getTolerance(), 6);
                Assert.Equal("Fahrenheit", OptionsInterface.tempUnit);
                Assert.StartsWith("[", (string)ReadProperty.GetProperty("Steps", null));

                // Storing null removes the key, and ReadString turns the missing value into "".
                ReadProperty.SetProperty("Steps", null);
                Assert.False(ReadProperty.PropertyExist("Steps"));
                Assert.Equal("", ReadProperty.ReadString(ReadProperty.GetProperty("Steps", null)));
            });
        }

        [Fact]
        public void Temperatures_FollowTheChosenUnit()
        {
            TestPlatform.NewApplication();
            Host.Platform.Run(() =>
            {
                ReadProperty.SetProperty("TempUnit", "Fahrenheit");
                OptionsInterface.settingsUpdate();
                Assert.Equal(212, TemperatureInterface.getTempUnitPreference(100.0), 6);
                // 25 × 9/5 + 32 = 77, returned with one decimal as "77.0".
                Assert.Equal("77.0", TemperatureInterface.getTempUnitPreference("25"));
                Assert.Equal(100, TemperatureInterface.convertToCelsius(212), 6);

                // Any stored text other than "Celsius" means Fahrenheit.
                ReadProperty.SetProperty("TempUnit", "Kelvin");
                OptionsInterface.settingsUpdate();
                Assert.Equal("Fahrenheit", OptionsInterface.tempUnit);

                ReadProperty.SetProperty("TempUnit", "Celsius");
                OptionsInterface.settingsUpdate();
                Assert.Equal(100, TemperatureInterface.getTempUnitPreference(100.0));
                Assert.Equal(40, TemperatureInterface.convertToCelsius(40));
                // In Celsius, text that is not a number comes back unchanged.
                Assert.Equal("n/a", TemperatureInterface.getTempUnitPreference("n/a"));
            });
        }

        [Fact]
        public void TemperatureBuffer_GivesTheMeanOfTheLastReadings()
        {
            // The buffer is static, so it is reset first to drop readings left by other code.
            TemperatureInterface.TempBufferReset();
            foreach (double t in new[] { 10.0, 20, 30, 40, 50, 60 })
                TemperatureInterface.TempBufferAdd(t);
            // The oldest reading (10) has left the five-reading buffer.
            Assert.Equal(40, TemperatureInterface.TempBufferGet(), 6);
            TemperatureInterface.TempBufferReset();
            // An empty buffer gives 0.
            Assert.Equal(0, TemperatureInterface.TempBufferGet());
        }
    }
}
