/*
 * Keeps the inputs of a calibration check and compares a set of expected readings with measured
 * ones. Setting CalibrationViscosity runs calculate, which derives the four Standard readings from
 * it and raises change events for the four Display strings. Setting a Measured reading raises only
 * its Display string. DisplayR600 through DisplayR100 format the expected reading, and add the
 * measured one once it is present. FitCoefficient works out, on every read, how well the measured
 * readings line up with the expected ones.
 */
using System;
using System.ComponentModel;

namespace Phoneword.Models
{
    public class CalibrationData : INotifyPropertyChanged
    {
        private string calibrationComments;
        private string calibrationBob;
        private string calibrationSpring;
        private string calibrationModel;
        private string calibrationModelSerialNumber;
        private double calibrationTemperature;
        private double calibrationViscosity;

        /// <summary>
        /// Expected readings. calculate overwrites all four whenever CalibrationViscosity is set,
        /// so a value put in through a Standard setter lasts only until the next viscosity change,
        /// and those setters raise no events.
        /// </summary>
        private double standardR600;
        private double standardR300;
        private double standardR200;
        private double standardR100;

        /// <summary>
        /// Null means not yet measured: the Display string then shows only the expected value, and
        /// calculateFit counts a null reading as 0.
        /// </summary>
        private double? measuredR600;
        private double? measuredR300;
        private double? measuredR200;
        private double? measuredR100;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(e));
        }

        public string CalibrationComments
        {
            set
            {
                calibrationComments = value;
                OnPropertyChanged("CalibrationComments");
            }
            get { return calibrationComments; }
        }

        /// <summary>
        /// Like CalibrationSpring, CalibrationModel and CalibrationModelSerialNumber, this setter
        /// raises no PropertyChanged, so a bound view does not refresh when the value changes.
        /// </summary>
        public string CalibrationBob
        {
            set
            {
                calibrationBob = value;
            }
            get { return calibrationBob; }
        }

        public string CalibrationSpring
        {
            set
            {
                calibrationSpring = value;
            }
            get { return calibrationSpring; }
        }

        public string CalibrationModel
        {
            set
            {
                calibrationModel = value;
            }
            get 
            {					
                return calibrationModel; 
            }
        }

        public string CalibrationModelSerialNumber
        {
            set
            {
                calibrationModelSerialNumber = value;
            }
            get { return calibrationModelSerialNumber; }
        }        

        public double CalibrationTemperature
        {
            set
            {
                calibrationTemperature = value;
                OnPropertyChanged("CalibrationTemperature");
            }
            get { return calibrationTemperature; }
        }

        public double CalibrationViscosity
        {
            // calculate runs before the viscosity notification, so by the time listeners hear of
            // the change the Standard values and their Display notifications are already updated.
            set
            {
                calibrationViscosity = value;
                calculate();
                OnPropertyChanged("CalibrationViscosity");
            }
            get { return calibrationViscosity; }
        }

        /// <summary>
        /// Has no backing field and raises no change event of its own; each read recomputes it from
        /// the viscosity and the measured readings.
        /// </summary>
        public double FitCoefficient
        {
            get { return calculateFit(); }
        }

        public double StandardR600
        {
            set
            {
                standardR600 = value;
            }
            get { return standardR600; }
        }

        public double StandardR300
        {
            set
            {
                standardR300 = value;
            }
            get { return standardR300; }
        }

        public double StandardR200
        {
            set
            {
                standardR200 = value;
            }
            get { return standardR200; }
        }

        public double StandardR100
        {
            set
            {
                standardR100 = value;
            }
            get { return standardR100; }
        }

        public double? MeasuredR600
        {
            // Raises DisplayR600, not MeasuredR600, so the formatted string is what refreshes.
            set {
                measuredR600 = value;
                OnPropertyChanged("DisplayR600");
            }
            get { return measuredR600; }
        }

        public double? MeasuredR300
        {
            set {
                measuredR300 = value;
                OnPropertyChanged("DisplayR300");
            }
            get { return measuredR300; }
        }

        public double? MeasuredR200
        {
            set {
                measuredR200 = value;
                OnPropertyChanged("DisplayR200");
            }
            get { return measuredR200; }
        }

        public double? MeasuredR100
        {
            set {
                measuredR100 = value;
                OnPropertyChanged("DisplayR100");
            }
            get { return measuredR100; }
        }

        /// <summary>
        /// Uses the "0.0" format in the current culture. With R600 expected at 99.0 this gives
        /// "99.0" before a measurement and "99.0 / 98.5" after MeasuredR600 is set to 98.5.
        /// </summary>
        public string DisplayR600
        {
            get {
                if (measuredR600 == null)
                    return standardR600.ToString("0.0");
                else
                    return standardR600.ToString("0.0") + " / " + measuredR600.GetValueOrDefault().ToString("0.0");
            }
        }

        public string DisplayR300
        {
            get {
                if (measuredR300 == null)
                    return standardR300.ToString("0.0");
                else
                    return standardR300.ToString("0.0") + " / " + measuredR300.GetValueOrDefault().ToString("0.0");
            }
        }

        public string DisplayR200
        {
            get {
                if (measuredR200 == null)
                    return standardR200.ToString("0.0");
                else
                    return standardR200.ToString("0.0") + " / " + measuredR200.GetValueOrDefault().ToString("0.0");
            }
        }

        public string DisplayR100
        {
            get {
                if (measuredR100 == null)
                    return standardR100.ToString("0.0");
                else
                    return standardR100.ToString("0.0") + " / " + measuredR100.GetValueOrDefault().ToString("0.0");
            }
        }


        /// <summary>
        /// For a viscosity of 50: R600 = 50 / .505 ≈ 99.0, R300 = 50, R200 ≈ 33.3 and R100 ≈ 16.7.
        /// A viscosity of 0 makes all four 0.
        /// </summary>
        void calculate()
        {
            standardR600 = calibrationViscosity / .505;
            standardR300 = calibrationViscosity;
            standardR200 = (calibrationViscosity * 2.0 / 3.0);
            standardR100 = (calibrationViscosity * 1.0 / 3.0);

            OnPropertyChanged("DisplayR600");
            OnPropertyChanged("DisplayR300");
            OnPropertyChanged("DisplayR200");
            OnPropertyChanged("DisplayR100");
        }

        /// <summary>
        /// Returns the squared correlation sxy² / (sxx · syy) between the expected readings x1..x4,
        /// recomputed here the same way calculate does, and the measured readings. Measured
        /// readings that lie on any straight line against the expected ones give 1. For example,
        /// 99.0, 50, 33.3 and 16.7 give 1 for a viscosity of 50, and so does a shifted or scaled
        /// copy of them.
        /// </summary>
        double calculateFit()
        {
            double x1 = calibrationViscosity / .505;
            double x2 = calibrationViscosity;
            double x3 = (calibrationViscosity * 2) / 3;
            double x4 = calibrationViscosity * 1 / 3;

            double xBar = 0;
            double yBar = 0;

            double sxx = 0;
            double sxy = 0;

            xBar = (x1 + x2 + x3 + x4) / 4;
            yBar = (measuredR600.GetValueOrDefault() + measuredR300.GetValueOrDefault() + measuredR200.GetValueOrDefault() + measuredR100.GetValueOrDefault()) / 4;

            sxx = Math.Pow((x1 - xBar), 2) + Math.Pow(x2 - xBar, 2) + Math.Pow(x3 - xBar, 2) + Math.Pow(x4 - xBar, 2);
            double syy = Math.Pow((measuredR600.GetValueOrDefault() - yBar), 2) + Math.Pow(measuredR300.GetValueOrDefault() - yBar, 2) + Math.Pow(measuredR200.GetValueOrDefault() - yBar, 2) + Math.Pow(measuredR100.GetValueOrDefault() - yBar, 2);
            sxy = (x1 - xBar) * (measuredR600.GetValueOrDefault() - yBar) +
                           (x2 - xBar) * (measuredR300.GetValueOrDefault() - yBar) +
                           (x3 - xBar) * (measuredR200.GetValueOrDefault() - yBar) +
                           (x4 - xBar) * (measuredR100.GetValueOrDefault() - yBar);

            // When either spread is zero the code returns 0 instead of dividing by zero. A
            // viscosity of 0 gives sxx 0, and four equal measured readings, four nulls included,
            // give syy 0.
            if (sxx * syy != 0)
                return (sxy * sxy) / (sxx * syy);

            return 0;
        }
   }
}
