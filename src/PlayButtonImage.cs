using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Phoneword
{
    /// <summary>
    /// Binding source of a toolbar image button (play, stop, connect): the page binds Source to
    /// ButtonImage, IsEnabled to ButtonEnabled and IsVisible to ButtonVisible.
    /// </summary>
    public class PlayButtonImage : INotifyPropertyChanged
    {
        string enabledImage, disabledImage;
        bool buttonEnabled, buttonVisible = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public string EnabledImage { get { return enabledImage; } set { Set(ref enabledImage, value); } }
        public string DisabledImage { get { return disabledImage; } set { Set(ref disabledImage, value); } }
        public bool ButtonEnabled { get { return buttonEnabled; } set { Set(ref buttonEnabled, value); } }
        public bool ButtonVisible { get { return buttonVisible; } set { Set(ref buttonVisible, value); } }

        /// <summary>
        /// The image for the current state; it follows ButtonEnabled and the two image names.
        /// </summary>
        public string ButtonImage { get { return buttonEnabled ? enabledImage : disabledImage; } }

        void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            if (name != nameof(ButtonVisible))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ButtonImage)));
            }
        }
    }
}
