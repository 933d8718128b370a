/*
 * Holds rheology values as plain stored numbers: a temperature, readings R600 to R3, three gel
 * values, and PV, YP, LSYP, MPLN, MPLK and MPLTy. Each setter stores its value and raises
 * PropertyChanged with the property's name. Nothing is computed or checked here, so PV or YP are
 * not derived from R600 and R300 in this class and must be set by whoever fills the object in.
 */
using System.ComponentModel;

namespace Phoneword.Models
{
    public class Rheology : INotifyPropertyChanged
    {
        /// <summary>
        /// In this declaration only temperature gets an initializer, -1; every other field starts
        /// at the double default of 0. A fresh object therefore reports Temperature -1 and zeros
        /// elsewhere.
        /// </summary>
        private double temperature = -1,
            r600,
            r300,
            r200,
            r100,
            r6,
            r3,
            gel10Sec,
            gel10Min,
            gel30Min,
            pv,
            yp,
            lsyp,
            mpln,
            mplk,
            mplty;


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads the event into a local so the check and the call use one delegate; when nothing is
        /// subscribed the notification is dropped.
        /// </summary>
        protected void OnPropertyChanged(string e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(e));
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

        /// <summary>
        /// The notification string must match the property name exactly. Renaming R600 without
        /// updating the literal would leave bindings on the new name without updates.
        /// </summary>
        public double R600
        {
            set
            {
                r600 = value;
                OnPropertyChanged("R600");
            }
            get { return r600; }
        }
        public double R300
        {
            set
            {
                r300 = value;
                OnPropertyChanged("R300");
            }
            get { return r300; }
        }
        public double R200
        {
            set
            {
                r200 = value;
                OnPropertyChanged("R200");
            }
            get { return r200; }
        }
        public double R100
        {
            set
            {
                r100 = value;
                OnPropertyChanged("R100");
            }
            get { return r100; }
        }

        public double R6
        {
            set
            {
                r6 = value;
                OnPropertyChanged("R6");
            }
            get { return r6; }
        }
        public double R3
        {
            set
            {
                r3 = value;
                OnPropertyChanged("R3");
            }
            get { return r3; }
        }

        public double Gel10Sec
        {
            set
            {
                gel10Sec = value;
                OnPropertyChanged("Gel10Sec");
            }
            get { return gel10Sec; }
        }
        public double Gel10Min
        {
            set
            {
                gel10Min = value;
                OnPropertyChanged("Gel10Min");
            }
            get { return gel10Min; }
        }
        public double Gel30Min
        {
            set
            {
                gel30Min = value;
                OnPropertyChanged("Gel30Min");
            }
            get { return gel30Min; }
        }

        /// <summary>
        /// PV, YP and LSYP are independent of the readings above. Changing R600 or R300 raises only
        /// their own names, so a view showing these values refreshes only when they themselves are
        /// set.
        /// </summary>
        public double PV
        {
            set
            {
                pv = value;
                OnPropertyChanged("PV");
            }
            get
            {
                return pv;
            }
        }

        public double YP
        {
            set
            {
                yp = value;
                OnPropertyChanged("YP");
            }
            get { return yp; }
        }

        public double LSYP
        {
            set
            {
                lsyp = value;
                OnPropertyChanged("LSYP");
            }
            get { return lsyp; }
        }

        public double MPLN
        {
            set
            {
                mpln = value;
                OnPropertyChanged("MPLN");
            }
            get { return mpln; }
        }

        public double MPLK
        {
            set
            {
                mplk = value;
                OnPropertyChanged("MPLK");
            }
            get { return mplk; }
        }

        /// <summary>
        /// The event name is "MPLTy", matching this property's casing rather than the field mplty.
        /// </summary>
        public double MPLTy
        {
            set
            {
                mplty = value;
                OnPropertyChanged("MPLTy");
            }
            get { return mplty; }
        }

    }
}
