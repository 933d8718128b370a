/*
 * Mutable holder for one step of a test schedule. It stores the state label, display text, gel
 * label, speed, temperature and duration, plus a capture flag, a temperature-check mode and a ramp
 * time. Each property is a plain get/set over a private field, with no validation.
 */
namespace Phoneword.Models
{
    public class TestStep
    {
        private int stepNumber;
        public int StepNumber
        {
            get { return stepNumber; }
            set { stepNumber = value; }
        }
        private string state;
        public string State
        {
            get { return state; }
            set { state = value; }
        }
        private string stepDisplay;
        public string StepDisplay
        {
            get { return stepDisplay; }
            set { stepDisplay = value; }
        }
        private string gelStep;
        public string GelStep
        {
            get { return gelStep; }
            set { gelStep = value; }
        }
        private double rpm;
        public double RPM
        {
            get { return rpm; }
            set { rpm = value; }
        }
        private double temperature;
        public double Temperature
        {
            get { return temperature; }
            set { temperature = value; }
        }
        private double duration;
        public double Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        /// <summary>
        /// Capturing defaults to true, so steps built by TestSchedule, which never set it, are
        /// captured. TempCheckMode and RampTime stay at 0 there.
        /// </summary>
        private bool capturing = true;
        public bool Capturing
        {
            get { return capturing; }
            set { capturing = value; }
        }

        private int tempCheckMode;
        public int TempCheckMode
        {
            get { return tempCheckMode; }
            set { tempCheckMode = value; }
        }

        private double rampTime;
        public double RampTime
        {
            get { return rampTime; }
            set { rampTime = value; }
        }
    }
}
