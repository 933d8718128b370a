/*
 * Pairs a measured temperature with a raw reading and drives a button's image, text and enabled
 * flag from a single integer state. The three image paths come in through write-only setters.
 * Changing ButtonState then picks the image and text and raises ButtonEnabled, ButtonImage and
 * ButtonText together.
 */
using System.ComponentModel;

namespace Phoneword.Models
{
    public class TemperatureCalibrationData : INotifyPropertyChanged
    {
        private double measTemp;
        private double rawData;

        /// <summary>
        /// Until ButtonState is first set, ButtonText reads "default" and ButtonImage is null, even
        /// though buttonState already starts at 0 and ButtonEnabled reports true.
        /// </summary>
        private string buttonText = "default";
        private string enabledImage;
        private string disabledImage;
        private string buttonImage;
        private string initialImage;

        private int buttonState = 0;



        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(e));
        }

        public double MeasuredTemperature
        {
            set
            {
                measTemp = value;
                OnPropertyChanged("MeasuredTemperature");
            }
            get { return measTemp; }
        }

        public double RawReading
        {
            set
            {
                rawData = value;
                OnPropertyChanged("RawReading");
            }
            get { return rawData; }
        }

        /// <summary>
        /// The image setters are write-only and do not notify. They must be set before ButtonState,
        /// because ButtonState copies the current image into buttonImage.
        /// </summary>
        public string InitialImage
        {
            set
            {
                initialImage = value;
            }
        }

        public string EnabledImage
        {
            set
            {
                enabledImage = value;
            }
        }

        public string DisabledImage
        {
            set
            {
                disabledImage = value;
            }
        }

        public string ButtonImage
        {
            get { return buttonImage; }
        }

        public bool ButtonEnabled
        {
            // True for states 0 and 1 and for any negative value; 2 and above give false.
            get { return buttonState <= 1 ? true : false; }
        }

        public string ButtonText
        {
            get { return buttonText; }
        }

        public int ButtonState
        {
            // States map as follows: 0 gives the initial image and "Measure", 1 gives the enabled
            // image and "Wait", and anything else gives the disabled image and "Waiting". The
            // three events fire on every set, even when the value is unchanged, and no event is
            // raised for ButtonState itself.
            set
            {
                buttonState = value;

                if (value == 0)
                {
                    buttonImage = initialImage;
                    buttonText = "Measure";
                }
                else if (value == 1)
                {
                    buttonImage = enabledImage;
                    buttonText = "Wait";
                }
                else
                {
                    buttonImage = disabledImage;
                    buttonText = "Waiting";
                }
                OnPropertyChanged("ButtonEnabled");
                OnPropertyChanged("ButtonImage");
                OnPropertyChanged("ButtonText");
            }
            get { return buttonState; }
        }


    }
}
