/*
 * Holds one reading's values as bindable properties. Each setter stores the value through Set,
 * which then raises PropertyChanged under the property's own name, taken from CallerMemberName. A
 * binding to that property then re-reads it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Phoneword
{
    /// <summary>
    /// One reading as Interface900 publishes it, in numbers. Pages bind RPM, DR and DisplayTemp to
    /// labels, so every property raises a change notification.
    /// </summary>
    public class ProcessedData : INotifyPropertyChanged
    {
        DateTime currentDate;
        string errorCode, mode, displayTemp;
        int rampFlag;
        /// <summary>
        /// The numeric values are 0 and RampFlag is 0 until first set, while ErrorCode, Mode and
        /// DisplayTemp start as null. DisplayTemp is the only temperature kept as text, ready for a
        /// label.
        /// </summary>
        double rpm, rawEncoder, shearStress, shearRate, viscosity, sampleTemp, dr, pidP, pidI, pidD, setTemp;

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime CurrentDate { get { return currentDate; } set { Set(ref currentDate, value); } }
        public string ErrorCode { get { return errorCode; } set { Set(ref errorCode, value); } }
        public int RampFlag { get { return rampFlag; } set { Set(ref rampFlag, value); } }
        public string Mode { get { return mode; } set { Set(ref mode, value); } }
        public double RPM { get { return rpm; } set { Set(ref rpm, value); } }
        public double RawEncoder { get { return rawEncoder; } set { Set(ref rawEncoder, value); } }
        public double ShearStress { get { return shearStress; } set { Set(ref shearStress, value); } }
        public double ShearRate { get { return shearRate; } set { Set(ref shearRate, value); } }
        public double Viscosity { get { return viscosity; } set { Set(ref viscosity, value); } }
        public double SampleTemp { get { return sampleTemp; } set { Set(ref sampleTemp, value); } }
        public string DisplayTemp { get { return displayTemp; } set { Set(ref displayTemp, value); } }
        public double DR { get { return dr; } set { Set(ref dr, value); } }
        public double PID_P { get { return pidP; } set { Set(ref pidP, value); } }
        public double PID_I { get { return pidI; } set { Set(ref pidI, value); } }
        public double PID_D { get { return pidD; } set { Set(ref pidD, value); } }
        public double SetTemp { get { return setTemp; } set { Set(ref setTemp, value); } }

        /// <summary>
        /// Raises the event on every assignment, even when the new value equals the old one. It
        /// raises it after the field is written, so a handler that reads the property already sees
        /// the new value; with no subscriber, the null-conditional call does nothing.
        /// </summary>
        void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
