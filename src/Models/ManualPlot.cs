/*
 * Holds one data point (time stamp, RPM, dial reading and sample temperature) and raises
 * PropertyChanged on each set. It turns itself into text in two forms: a comma-separated line for
 * display and a space-separated line for saving.
 */
using System.ComponentModel;
using Phoneword.Data;

namespace Phoneword.Models
{
    public class ManualPlot : INotifyPropertyChanged
    {

        private double timestamp;
        private double sampleTemp;
        double dialReading;
        double rpm;


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(e));
        }

        public ManualPlot()
        {

        }

        /// <summary>
        /// Parameters come in the order timestamp, rpm, dialReading, sampleTemp, which differs from
        /// both text forms below. The fields are set directly, so construction raises no events.
        /// </summary>
        public ManualPlot(double timestamp, double rpm, double dialReading, double sampleTemp)
        {
            this.timestamp = timestamp;
            this.sampleTemp = sampleTemp;
            this.dialReading = dialReading;
            this.rpm = rpm;
        }


        public double TimeStamp
        {
            set
            {
                timestamp = value;
                OnPropertyChanged("TimeStamp");
            }
            get
            {
                return timestamp;
            }
        }

        public double SampleTemp
        {
            set
            {
                sampleTemp = value;
                OnPropertyChanged("SampleTemp");
            }
            get
            {
                return sampleTemp;
            }
        }

        public double DialReading
        {
            set
            {
                dialReading = value;
                OnPropertyChanged("DialReading");
            }
            get
            {
                return dialReading;
            }
        }

        public double RPM
        {
            set
            {
                rpm = value;
                OnPropertyChanged("RPM");
            }
            get
            {
                return rpm;
            }
        }

        /// <summary>
        /// Shows the temperature as returned by TemperatureInterface.getTempUnitPreference rather
        /// than the stored value, followed by rpm and dial reading. Numbers use the current
        /// culture's format.
        /// </summary>
        override public string ToString()
        {
            return (timestamp.ToString() + ", " + string.Format("{0}, {1}, {2}", TemperatureInterface.getTempUnitPreference(sampleTemp), rpm, dialReading));
        }

        /// <summary>
        /// Writes the raw stored temperature in the order time, temperature, rpm, dial: new
        /// ManualPlot(12.5, 600, 45, 25) gives "12.5 25 600 45".
        /// </summary>
        public string ToStringSaving()
        {
            return (timestamp.ToString() + " " + string.Format("{0} {1} {2}", sampleTemp, rpm, dialReading));
        }

    }

}
