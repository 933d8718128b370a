// Stand-in for the Toasts plug-in (Plugin.Toasts): the members the app calls. The platform (here the
// Host) registers an IToastNotificator that shows the toast.
using System.Threading.Tasks;

namespace Plugin.Toasts
{
    public class NotificationOptions
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public bool IsClickable { get; set; }
    }

    public interface IToastNotificator
    {
        Task Notify(NotificationOptions options);
    }
}
