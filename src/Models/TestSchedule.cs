/*
 * Builds fresh, ordered lists of TestStep for rheology runs. These are a standard six-speed
 * sequence with an optional heat step, the same sequence with gel sequences appended, a descending
 * geometric speed scan, and a four-speed calibration run with a conditioning step. The standard
 * and calibration lists take their per-step time from OptionsInterface.getStepTime, while the scan
 * uses a fixed Duration of 10. StandardTestGels builds on the output of StandardTestNoGels. Any
 * Temperature of -1 or lower leaves out the heat step. No state is kept between calls.
 */
using System;
using System.Collections.Generic;

using Phoneword.Data;
namespace Phoneword.Models
{
    public class TestSchedule
    {
        /// <summary>
        /// Appends up to three gel sequences, always in the order 10 s, 10 min, 30 min. Each
        /// sequence is a 600 RPM Cond step, a static rest at 0 RPM, then a 3 RPM reading labelled
        /// by GelStep. With heat and all three gels, the base steps are numbered 1 to 7 and the gel
        /// steps 8 to 16.
        /// </summary>
        public List<TestStep> StandardTestGels(double Temperature, bool IsGel10Sec = false, bool IsGel10Min = false, bool IsGel30Min = false)
        {
            List<TestStep> testSchedule = new List<TestStep>();

            foreach (TestStep step in StandardTestNoGels(Temperature)) { testSchedule.Add(step); }

            // Gel step numbers continue from the last base step's number, with or without the heat
            // step.
            int offset = testSchedule[testSchedule.Count - 1].StepNumber;

            // Gel steps carry Temperature 0, not the test temperature, and their Duration is in
            // seconds, as the display texts show.
            if (IsGel10Sec)
            {
                offset += 1;
                testSchedule.Add(new TestStep() { StepNumber = offset, State = "Cond", RPM = 600, Temperature = 0, Duration = 10, GelStep = string.Empty, StepDisplay = "Cond at 600 RPM" });

                offset += 1;
                testSchedule.Add(new TestStep() { StepNumber = offset, State = "Gel", RPM = 0, Temperature = 0, Duration = 10, GelStep = string.Empty, StepDisplay = "Gel-static for 10 seconds" });

                offset += 1;
                testSchedule.Add(new TestStep() { StepNumber = offset, State = "Gel", RPM = 3, Temperature = 0, Duration = 10, GelStep = "10-Sec Gel", StepDisplay = "10-Sec Gel" });
            }
            if (IsGel10Min)
            {
                offset += 1;
                testSchedule.Add(new TestStep() { StepNumber = offset, State = "Cond", RPM = 600, Temperature = 0, Duration = 10, GelStep = string.Empty, StepDisplay = "Cond at 600 RPM" });

                offset += 1;
                // 600 seconds is 10 minutes; the 30-minute rest below uses 1800.
                testSchedule.Add(new TestStep() { StepNumber = offset, State = "Gel", RPM = 0, Temperature = 0, Duration = 600, GelStep = string.Empty, StepDisplay = "Gel-static for 10 minutes" });

                offset += 1;
                testSchedule.Add(new TestStep() { StepNumber = offset, State = "Gel", RPM = 3, Temperature = 0, Duration = 10, GelStep = "10-Min Gel", StepDisplay = "10-Min Gel" });
            }
            if (IsGel30Min)
            {
                offset += 1;
                testSchedule.Add(new TestStep() { StepNumber = offset, State = "Cond", RPM = 600, Temperature = 0, Duration = 10, GelStep = string.Empty, StepDisplay = "Cond at 600 RPM" });

                offset += 1;
                testSchedule.Add(new TestStep() { StepNumber = offset, State = "Gel", RPM = 0, Temperature = 0, Duration = 1800, GelStep = string.Empty, StepDisplay = "Gel-static for 30 minutes" });

                offset += 1;
                testSchedule.Add(new TestStep() { StepNumber = offset, State = "Gel", RPM = 3, Temperature = 0, Duration = 10, GelStep = "30-Min Gel", StepDisplay = "30-Min Gel" });
            }

            return testSchedule;

        }


        /// <summary>
        /// StepNumber values are fixed at 1 to 7. When heat is skipped, the list starts at step 2,
        /// so StepNumber is not a list index.
        /// </summary>
        public List<TestStep> StandardTestNoGels(double Temperature)
        {
            double stepTime = OptionsInterface.getStepTime();
            List<TestStep> testSchedule = new List<TestStep>();
            
            // The test is strictly greater than -1, so -1 skips heat while 0 still heats to 0°F.
            // The display text uses the culture-formatted Temperature.
            if (Temperature > -1) { testSchedule.Add(new TestStep() { StepNumber = 1, State = "Heat", RPM = 300, Temperature = Temperature, Duration = -1, GelStep = string.Empty, StepDisplay = "Heating to " + Temperature.ToString() + "°F" }); }
            testSchedule.Add(new TestStep() { StepNumber = 2, State = "Rotate", RPM = 600, Temperature = Temperature, Duration = stepTime, GelStep = string.Empty, StepDisplay = "Rotate at 600 RPM" });
            testSchedule.Add(new TestStep() { StepNumber = 3, State = "Rotate", RPM = 300, Temperature = Temperature, Duration = stepTime, GelStep = string.Empty, StepDisplay = "Rotate at 300 RPM" });
            testSchedule.Add(new TestStep() { StepNumber = 4, State = "Rotate", RPM = 200, Temperature = Temperature, Duration = stepTime, GelStep = string.Empty, StepDisplay = "Rotate at 200 RPM" });
            testSchedule.Add(new TestStep() { StepNumber = 5, State = "Rotate", RPM = 100, Temperature = Temperature, Duration = stepTime, GelStep = string.Empty, StepDisplay = "Rotate at 100 RPM" });
            testSchedule.Add(new TestStep() { StepNumber = 6, State = "Rotate", RPM = 6, Temperature = Temperature, Duration = stepTime, GelStep = string.Empty, StepDisplay = "Rotate at 6 RPM" });
            testSchedule.Add(new TestStep() { StepNumber = 7, State = "Rotate", RPM = 3, Temperature = Temperature, Duration = stepTime, GelStep = string.Empty, StepDisplay = "Rotate at 3 RPM" });

            return testSchedule;
        }

        /// <summary>
        /// Scans speeds geometrically from MaxRPM downwards. scale =
        /// (MaxRPM/MinRPM)^(1/(Increments-1)); with the defaults, 200^(1/24) is about 1.247, so 600
        /// becomes about 481.2, then about 385.9, and so on, reaching 3 after 24 divisions. This
        /// needs MinRPM above 0 and Increments of at least 2. If MaxRPM is below MinRPM, the scale
        /// is under 1, the RPM rises, and the loop never meets its stop test.
        /// </summary>
        public List<TestStep> ContinuousTest(double Temperature = 0, int Increments = 25, double MinRPM = 3, double MaxRPM = 600)
        {
            List<TestStep> testSchedule = new List<TestStep>();

            double scale = Math.Pow(MaxRPM / MinRPM, 1.0 / (Increments - 1));
            double setRPM = MaxRPM;

            // The heat and Cond steps are added together or not at all. The Cond step runs at
            // MaxRPM. Every step in this schedule has StepNumber 1, so order comes only from list
            // position.
            if (Temperature > -1) { testSchedule.Add(new TestStep() { StepNumber = 1, State = "Heat", RPM = 300, Temperature = Temperature, Duration = -1, GelStep = string.Empty, StepDisplay = "Heating to " + Temperature.ToString() + "°F" }); }
            if (Temperature > -1) { testSchedule.Add(new TestStep() { StepNumber = 1, State = "Cond", Duration = 10, Temperature = Temperature, RPM = setRPM, GelStep = string.Empty, StepDisplay = "Cond at 600 RPM" }); }

            // scan up ...
            testSchedule.Add(new TestStep() { StepNumber = 1, State = "Rotate", Duration = 10, Temperature = Temperature, RPM = setRPM, GelStep = string.Empty, StepDisplay = "Rotate at " + setRPM.ToString() + " rpm" });

            bool outofrange = false;

            // The do-while always adds at least one step below MaxRPM. Rounding decides whether
            // the 24th division lands at or just above MinRPM, and landing above adds one more
            // step. The RPM values and their display text are unrounded doubles.
            do
            {
                setRPM = setRPM / scale;
                testSchedule.Add(new TestStep() { StepNumber = 1, State = "Rotate", Duration = 10, Temperature = Temperature, RPM = setRPM, GelStep = string.Empty, StepDisplay = "Rotate at " + setRPM.ToString() + " rpm" });
                if (setRPM <= MinRPM) { outofrange = true; }
            }
            while (!outofrange);

            return testSchedule;
        }

        /// <summary>
        /// Runs a conditioning step at 300 RPM, then the four speeds from 600 to 100. There is no
        /// heat step and no 6 or 3 RPM step; the steps are numbered 1 to 5 and all use the given
        /// Temperature.
        /// </summary>
        public List<TestStep> CalibrationSteps(double Temperature)
        {
            double stepTime = OptionsInterface.getStepTime();
            return new List<TestStep>
            {
                new TestStep() { StepNumber=1, State="Cond", RPM = 300,  Temperature = Temperature, Duration = stepTime, GelStep = string.Empty, StepDisplay="Conditioning @300 RPM" },
                new TestStep() { StepNumber=2, State="Rotate", RPM = 600,  Temperature = Temperature, Duration = stepTime, GelStep = string.Empty, StepDisplay="Rotate at 600 RPM" },
                new TestStep() { StepNumber=3, State="Rotate",RPM = 300,  Temperature = Temperature, Duration = stepTime, GelStep = string.Empty, StepDisplay="Rotate at 300 RPM" },
                new TestStep() { StepNumber=4, State="Rotate",RPM = 200,  Temperature = Temperature, Duration = stepTime,  GelStep = string.Empty, StepDisplay="Rotate at 200 RPM" },
                new TestStep() { StepNumber=5, State="Rotate",RPM = 100,  Temperature = Temperature, Duration = stepTime, GelStep = string.Empty, StepDisplay="Rotate at 100 RPM" },
            };
        }
    }
}
