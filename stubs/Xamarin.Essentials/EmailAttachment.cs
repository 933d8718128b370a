// Stands in for Xamarin.Essentials.EmailAttachment: a file to attach, named by its full path.
namespace Xamarin.Essentials
{
    public class EmailAttachment
    {
        public EmailAttachment(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}
