using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Phoneword
{
    /// <summary>
    /// The 800E's PID values as text; MainPage binds its three entries to them two-way.
    /// </summary>
    public class PID_Display : INotifyPropertyChanged
    {
        string p, i, d;

        public event PropertyChangedEventHandler PropertyChanged;

        public string P { get { return p; } set { Set(ref p, value); } }
        public string I { get { return i; } set { Set(ref i, value); } }
        public string D { get { return d; } set { Set(ref d, value); } }

        void Set(ref string field, string value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
