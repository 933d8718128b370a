/*
 * Holds four browse filter values (type, month, keywords and year) and raises PropertyChanged with
 * the property's own name after every assignment, so bound controls refresh. No value is checked
 * or compared first: setting the same value again still notifies. The strings start null and the
 * year starts at 0.
 */
using System.ComponentModel;

namespace Phoneword.Models
{
    public class BrowseData : INotifyPropertyChanged
    {

        private string browseByType;
        private string browseByMonth;
        private string browseKeywords;
        private int browseByYear;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the event to a local before invoking, so the null check and the call see the same
        /// delegate; with no subscribers nothing happens.
        /// </summary>
        protected void OnPropertyChanged(string e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(e));
        }

        public string BrowseByType
        {
            set
            {
                browseByType = value;
                OnPropertyChanged("BrowseByType");
            }
            get { return browseByType; }
        }

        public string BrowseByMonth
        {
            set
            {
                browseByMonth = value;
                OnPropertyChanged("BrowseByMonth");
            }
            get { return browseByMonth; }
        }

        public string BrowseKeywords
        {
            set
            {
                browseKeywords = value;
                OnPropertyChanged("BrowseKeywords");
            }
            get { return browseKeywords; }
        }

        public int BrowseByYear
        {
            set
            {
                browseByYear = value;
                OnPropertyChanged("BrowseByYear");
            }
            get { return browseByYear; }
        }


    }
}
