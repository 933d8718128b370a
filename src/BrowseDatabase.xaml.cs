/*
 * Shows the archived test records kept by DBInterface as a searchable list and opens a chosen
 * record in the page that matches its test type. Two collections are shared: allData holds every
 * loaded record and filteredData is the bound list that search narrows in place. getAllData runs
 * each time the page appears and must run before search or delete-all, which use both collections.
 * Opening a record copies it into the current-data slot under the current record's DBID, and the
 * pushed result page is then shown.
 */
using System;
using System.Data;
using System.Linq;
using Phoneword.Data;
using Phoneword.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Phoneword
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowseDatabase : ContentPage
    {
        /// <summary>
        /// Unfiltered copy of the archive list; search always filters from here, so clearing
        /// filteredData never loses records.
        /// </summary>
        ObservableCollection<TestData> allData;
        /// <summary>
        /// The list's ItemsSource, changed in place so the bound ListView updates without
        /// reassigning its source.
        /// </summary>
        ObservableCollection<TestData> filteredData;

        #region load
        public BrowseDatabase()
        {
            InitializeComponent();
        }
        void ContentPage_Appearing(object sender, EventArgs e)
        {
            getAllData();
        }

        /// <summary>
        /// Looks up the archived record again by its DBID and stores it as current data before
        /// pushing a page chosen by its TestType.
        /// </summary>
        async void lst_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            TestData tapped = e.Item as TestData;
            var dbconnector = new DBInterface();
            var tappedItem = dbconnector.GetItemById(tapped.DBID);
            var lastVisited = dbconnector.GetCurrentData();
            // Gives the copied record the current-data record's DBID, so SaveCurrentData receives
            // it under that id and not under the archive id.
            tappedItem.DBID = lastVisited.DBID;
            dbconnector.SaveCurrentData(tappedItem);
            switch (tappedItem.TestType)
            {
                case Constants.ModuleID.Calibration:
                    await Navigation.PushAsync(new Calibration(), false);            
                    break;
                case Constants.ModuleID.Hydraulics:
                    await Navigation.PushAsync(new HydraulicsResult(tappedItem.TestType, "Last Saved Rheology", false), false);
                    break;
                case Constants.ModuleID.ContinuousRheology:
                    await Navigation.PushAsync(new RheologyResult(tappedItem.TestType, "Continuous Rheology Test", true), false);
                    break;
                case Constants.ModuleID.ManualRheology:
                    await Navigation.PushAsync(new RheologyManual(Constants.ModuleID.ManualRheology, "Manual Rheology"), false);
                    break;
                case Constants.ModuleID.TestBuilder:
                    await Navigation.PushAsync(new RheologyResult(Constants.ModuleID.TestBuilder, tappedItem.TestName, true), false);
                    break;
                default:
                    // StandardRheology, QuickRheology, LastRheology and any other type reach this
                    // case and open as the last saved rheology.
                    await Navigation.PushAsync(new RheologyResult(Constants.ModuleID.LastRheology, "Last Saved Rheology", true), false);
                    break;
            }
        }
        /// <summary>
        /// Copies the row's record into current data in the same way as a tap, but always opens
        /// RheologyResult as LastRheology, whatever the test type.
        /// </summary>
        async void Button_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;
            var tappedItem = (TestData)btn.CommandParameter;
            var dbconnector = new DBInterface();
            var item = dbconnector.GetItemById(tappedItem.DBID);
            var lastVisited = dbconnector.GetCurrentData();
            item.DBID = lastVisited.DBID;
            dbconnector.SaveCurrentData(item);
            await Navigation.PushAsync(new RheologyResult(Constants.ModuleID.LastRheology, "Last Saved Rheology", true), false);
        }
        /// <summary>
        /// Rebuilds both collections from the archive and rebinds the list, so any active search
        /// filter is dropped.
        /// </summary>
        void getAllData()
        {
            DBInterface dbconnector = new DBInterface();
            List<TestData> databaseList = dbconnector.GetAllArchivedData();
            allData = new ObservableCollection<TestData>();
            filteredData = new ObservableCollection<TestData>();
            foreach (var item in databaseList)
            {
                allData.Add(item);
                filteredData.Add(item);
            }
            BindingContext = this;
            lst.ItemsSource = filteredData;
        }
        async void btnDeleteAll_Clicked(object sender, EventArgs e)
        {
            var opt = await DisplayAlert("Delete Database", "Are you sure you want to delete all data from database?", "Yes", "No");
            if (opt)
            {
                DBInterface dbconnector = new DBInterface();
                dbconnector.ClearAllData();
                // Both collections are cleared in place, so the list empties without reloading
                // from the database.
                filteredData.Clear();
                allData.Clear();
            }
        }
        async void imgPrevious_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HomePage(), false);
        }
        void imgHelp_Clicked(object sender, EventArgs e)
        {
            string helpText = HelpFile.GetHelp("DATABASEVIEW");
            if (!string.IsNullOrEmpty(helpText))
                DisplayAlert("About", helpText, "Close");
        }

        /// <summary>
        /// Gives the label a record's type is matched against in search; it is not shown in the
        /// list.
        /// </summary>
        string getTestType(TestData testData)
        {
            switch (testData.TestType)
            {
                case Constants.ModuleID.StandardRheology:
                    return "Standard Rheology";
                case Constants.ModuleID.QuickRheology:
                    return "Quick Rheology";
                case Constants.ModuleID.LastRheology:
                    return "Last Rheology";
                case Constants.ModuleID.ContinuousRheology:
                    return "Continuous Rheology";
                case Constants.ModuleID.Hydraulics:
                    return "Hydraulics Analysis";
                case Constants.ModuleID.Calibration:
                    return "Calibration Check";
                case Constants.ModuleID.ManualRheology:
                    return "Manual Testing";
                case Constants.ModuleID.TestBuilder:
                    return "Test Builder";
                default:
                    return "Rheology";
            }
        }
        #endregion

        #region search
        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var searchText = (sender as Entry).Text;

            IEnumerable<TestData> searchResults;
            // Text made only of spaces counts as empty and shows every record.
            if (string.IsNullOrEmpty(searchText) || searchText.Trim().Equals(""))
            {
                searchResults = allData.Where(
                    x => true);
            }
            else
            {
                /* exclude empty content from search results if user types anything in 
                 * search area as only non-empty content needs to be considered. If search box is 
                 * empty, return the full list*/
                searchText = searchText.ToUpper();
                // The match ignores case because both sides are uppercased; for example "rheo"
                // becomes "RHEO" and matches every type label that contains "Rheology". The date
                // uses "hh", a 12-hour clock with no AM/PM, so a record saved at 14:05:09 matches
                // "02:05" but not "14:05".
                searchResults = allData.Where(
                            x => (!string.IsNullOrEmpty(x.HydaulicComments) && x.HydaulicComments.ToUpper().Contains(searchText)) ||
                            (!string.IsNullOrEmpty(x.RheologyComments) && x.RheologyComments.ToUpper().Contains(searchText)) ||
                            (!string.IsNullOrEmpty(x.CalibrationData.CalibrationComments) && x.CalibrationData.CalibrationComments.ToUpper().Contains(searchText)) ||
                            (!string.IsNullOrEmpty(x.Keywords) && x.Keywords.ToUpper().Contains(searchText)) ||
                            getTestType(x).ToUpper().Contains(searchText) ||
                            x.CurrentDate.ToString("MMM dd, yyyy hh:mm:ss").ToUpper().Contains(searchText));
            }
            // Clearing before refilling keeps the same collection instance bound to the list.
            filteredData.Clear();

            if (searchResults == null) return;
            if(searchResults.ToList().Count > 0)
            {
                // The results are materialized so the query runs once over allData before
                // filteredData is filled.
                foreach (var x in searchResults.ToList())
                {
                    filteredData.Add(x);
                }
            }
        }

        /// <summary>
        /// Passes empty event args, but the handler reads the Entry's own Text, so this reapplies
        /// the current search.
        /// </summary>
        void Entry_TextComplete(object sender, EventArgs e)
        {
            Entry_TextChanged(sender, new TextChangedEventArgs("",""));
        }
        #endregion

        /// <summary>
        /// The row's TestData arrives through the button's CommandParameter. The list is reloaded
        /// after the delete, which also clears the active filter.
        /// </summary>
        async void SwipeItem_Invoked(object sender, EventArgs e)
        {
            var deleteButton = sender as Button;
            if (deleteButton == null) return;
            var opt = await DisplayAlert("Delete", "Are you sure you want to delete this test?", "Yes", "Cancel");
            if (!opt) return;
            TestData data = (TestData)deleteButton.CommandParameter;
            var dbconnector = new DBInterface();
            dbconnector.ClearDataById(data.DBID);
            getAllData();
        }

        async void imgLogo_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new HomePage());
        }
    }
}
