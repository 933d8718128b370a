/*
 * Bindable form of one test builder step. It carries the same values as TestBuilderItem except its
 * ID, plus a list of state strings. Most setters raise PropertyChanged with the property's name.
 * State, StepDisplay, GelStep and TestStepStates only store their value, so a view bound to them
 * does not refresh when they change.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Phoneword.Models
{
    public class TestBuilderStep : INotifyPropertyChanged
    {
        private string name;
        private string state;
        private string stepDisplay;
        private string gelStep;
        private int testOrder;
        private double rpm;
        private double duration;
        private double temperature;
        private double rampTime;
        /// <summary>
        /// Starts true, matching TestBuilderItem's default; numeric fields start at 0 and strings
        /// at null.
        /// </summary>
        private bool capturing = true;
        private bool isAverage;
        private int tempCheckMode;

        /// <summary>
        /// Null until assigned. The setter keeps the caller's list itself, so later changes to that
        /// list show through TestStepStates and raise no event.
        /// </summary>
        private List<string> testStepStates;


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(e));
        }

        public string Name
        {
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
            get { return name; }
        }

        /// <summary>
        /// Backed by testOrder.
        /// </summary>
        public int StepNumber
        {
            set
            {
                testOrder = value;
                OnPropertyChanged("StepNumber");
            }
            get { return testOrder; }
        }

        /// <summary>
        /// State, StepDisplay and GelStep change without notification; a bound view keeps the old
        /// text until it rereads the property.
        /// </summary>
        public string State
        {
            set
            {
                state = value;
            }
            get { return state; }
        }

        public string StepDisplay
        {
            set
            {
                stepDisplay = value;
            }
            get { return stepDisplay; }
        }

        public string GelStep
        {
            set
            {
                gelStep = value;
            }
            get { return gelStep; }
        }

        /// <summary>
        /// RPM, Duration, Temperature and RampTime accept any double, including negatives or zero;
        /// no range is enforced here.
        /// </summary>
        public double RPM
        {
            set
            {
                rpm = value;
                OnPropertyChanged("RPM");
            }
            get { return rpm; }
        }

        public double Duration
        {
            set
            {
                duration = value;
                OnPropertyChanged("Duration");
            }
            get { return duration; }
        }

        public double Temperature
        {
            set
            {
                temperature = value;
                OnPropertyChanged("Temperature");
            }
            get { return temperature; }
        }

        public double RampTime
        {
            set
            {
                rampTime = value;
                OnPropertyChanged("RampTime");
            }
            get { return rampTime; }
        }

        public bool Capturing
        {
            set
            {
                capturing = value;
                OnPropertyChanged("Capturing");
            }
            get { return capturing; }
        }

        public bool IsAverage
        {
            set
            {
                isAverage = value;
                OnPropertyChanged("IsAverage");
            }
            get { return isAverage; }
        }

        public int TempCheckMode
        {
            set
            {
                tempCheckMode = value;
                OnPropertyChanged("TempCheckMode");
            }
            get { return tempCheckMode; }
        }

        /// <summary>
        /// Assigning a new list raises no PropertyChanged, and neither does Add or Remove on
        /// List&lt;string&gt;.
        /// </summary>
        public List<string> TestStepStates
        {
            set
            {
                testStepStates = value;
            }
            get
            {
                return testStepStates;
            }
        }
    }
}
