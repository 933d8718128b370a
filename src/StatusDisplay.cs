/*
 * Holds five run-state texts, and each setter writes its field and then raises PropertyChanged
 * under its own property name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Phoneword
{
    /// <summary>
    /// The run state RheologyResult shows in its status labels, as text.
    /// </summary>
    public class StatusDisplay : INotifyPropertyChanged
    {
        string capturing, connection, status, step, targetTemp;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Capturing { get { return capturing; } set { Set(ref capturing, value); } }
        public string Connection { get { return connection; } set { Set(ref connection, value); } }
        public string Status { get { return status; } set { Set(ref status, value); } }
        public string Step { get { return step; } set { Set(ref step, value); } }
        public string TargetTemp { get { return targetTemp; } set { Set(ref targetTemp, value); } }

        /// <summary>
        /// Notifies on every assignment, even of the same text; all five texts are null until first
        /// set.
        /// </summary>
        void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
