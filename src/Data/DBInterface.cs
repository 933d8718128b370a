using System.Collections.Generic;
using Phoneword.Models;

namespace Phoneword.Data
{
    /// <summary>
    /// Holds no fields; every method gets its own SyncDB, so instances share nothing except what
    /// SyncDB itself holds.
    /// </summary>
    public class DBInterface
    {
        /// <summary>
        /// Writes CurrentData as a working row (Done = false) and returns whatever SyncDB.SaveItem
        /// returns. The row's ID is taken from CurrentData.DBID, which the read methods fill from
        /// the stored row's ID, so data loaded by GetCurrentData goes back out carrying the ID it
        /// was read with.
        /// </summary>
        public int SaveCurrentData(TestData CurrentData)
        {
            SyncDB syncDB = SyncDB.Instance(); // new database synchronisation class instance

            TodoItem item = new TodoItem(); // new TodoItem object to hold data for saving

            #region Conversion From TestData To TodoItem
            item.Bitsize = CurrentData.Bitsize;
            item.BitTFA = CurrentData.BitTFA;
            item.BrowseByMonth = CurrentData.BrowseData.BrowseByMonth;
            item.BrowseByType = CurrentData.BrowseData.BrowseByType;
            item.BrowseByYear = CurrentData.BrowseData.BrowseByYear;
            item.BrowseKeywords = CurrentData.BrowseData.BrowseKeywords;
            item.CalibrationComments = CurrentData.CalibrationData.CalibrationComments;
            item.CalibrationTemperature = CurrentData.CalibrationData.CalibrationTemperature;
            item.CalibrationViscosity = CurrentData.CalibrationData.CalibrationViscosity;
            item.CalibrationBob = CurrentData.CalibrationData.CalibrationBob;
            item.CalibrationSpring = CurrentData.CalibrationData.CalibrationSpring;
            item.CalibrationModel = CurrentData.CalibrationData.CalibrationModel;
            item.CalibrationModelSerialNumber = CurrentData.CalibrationData.CalibrationModelSerialNumber;
            item.CalibrationStandardR600 = CurrentData.CalibrationData.StandardR600;
            item.CalibrationStandardR300 = CurrentData.CalibrationData.StandardR300;
            item.CalibrationStandardR200 = CurrentData.CalibrationData.StandardR200;
            item.CalibrationStandardR100 = CurrentData.CalibrationData.StandardR100;
            // The measured readings are nullable on the TestData side. GetValueOrDefault stores a
            // missing reading as the default of its type, so a reading left null comes back after
            // a save and reload as that default (0 for a numeric type) rather than as null.
            item.CalibrationMeasuredR600 = CurrentData.CalibrationData.MeasuredR600.GetValueOrDefault();
            item.CalibrationMeasuredR300 = CurrentData.CalibrationData.MeasuredR300.GetValueOrDefault();
            item.CalibrationMeasuredR200 = CurrentData.CalibrationData.MeasuredR200.GetValueOrDefault();
            item.CalibrationMeasuredR100 = CurrentData.CalibrationData.MeasuredR100.GetValueOrDefault();
            item.CasingDepth = CurrentData.CasingDepth;
            item.CasingID = CurrentData.CasingID;
            item.CurrentDate = CurrentData.CurrentDate;
            item.Density = CurrentData.Density;
            item.DeviceId = CurrentData.DeviceID;
            item.DeviceName = CurrentData.DeviceName;
            // This is the only assignment that differs from the matching block in
            // ArchiveCurrentData, which writes true here.
            item.Done = false;
            item.ID = CurrentData.DBID;
            item.Flowrate = CurrentData.Flowrate;
            item.TotalLoss = CurrentData.TotalLoss;
            item.AnnLoss = CurrentData.AnnLoss;
            item.PipeLoss = CurrentData.PipeLoss;
            item.BitLoss = CurrentData.BitLoss;
            item.ECDCsg = CurrentData.ECDCsg;
            item.ECDTD = CurrentData.ECDTD;
            item.Gel10Min = CurrentData.Rheology.Gel10Min;
            item.Gel10Sec = CurrentData.Rheology.Gel10Sec;
            item.Gel30Min = CurrentData.Rheology.Gel30Min;
            item.HydraulicComments = CurrentData.HydaulicComments;
            item.IsGel10Min = CurrentData.IsGel10Min;
            item.IsGel10Sec = CurrentData.IsGel10Sec;
            item.IsGel30Min = CurrentData.IsGel30Min;
            item.Keywords = CurrentData.Keywords;
            item.KOP = CurrentData.KOP;
            item.LandingDepth = CurrentData.LandingDepth;
            item.MaxAngle = CurrentData.MaxAngle;
            item.PipeID = CurrentData.PipeID;
            item.PipeOD = CurrentData.PipeOD;
            item.R100 = CurrentData.Rheology.R100;
            item.R200 = CurrentData.Rheology.R200;
            item.R3 = CurrentData.Rheology.R3;
            item.R300 = CurrentData.Rheology.R300;
            item.R6 = CurrentData.Rheology.R6;
            item.R600 = CurrentData.Rheology.R600;
            item.PV = CurrentData.Rheology.PV;
            item.YP = CurrentData.Rheology.YP;
            item.LSYP = CurrentData.Rheology.LSYP;
            item.MPLN = CurrentData.Rheology.MPLN;
            item.MPLK = CurrentData.Rheology.MPLK;
            item.MPLTY = CurrentData.Rheology.MPLTy;
            item.RheologyComments = CurrentData.RheologyComments;
            // Rheology.Temperature is stored flat as RheologyTemperature, while RheologyComments
            // is read from TestData itself, not from Rheology.
            item.RheologyTemperature = CurrentData.Rheology.Temperature;
            item.PlotDataFile = CurrentData.PlotDataFile;
            item.TestName = CurrentData.TestName;
            item.TestType = CurrentData.TestType;
            item.WellDepth = CurrentData.WellDepth;
            #endregion

            // The int from SaveItem is passed through unchanged; this method gives it no further
            // meaning.
            return syncDB.SaveItem(item); // perform synchronisation

        }

        /// <summary>
        /// Writes CurrentData as an archived row (Done = true), discards the result of SaveItem,
        /// and then changes the caller's object by resetting its DBID. Callers therefore see a side
        /// effect on the argument after the call.
        /// </summary>
        public void ArchiveCurrentData(TestData CurrentData)
        {

            TodoItem item = new TodoItem(); // new TodoItem object
            #region Conversion From TestData To TodoItem
            item.Bitsize = CurrentData.Bitsize;
            item.BitTFA = CurrentData.BitTFA;
            item.BrowseByMonth = CurrentData.BrowseData.BrowseByMonth;
            item.BrowseByType = CurrentData.BrowseData.BrowseByType;
            item.BrowseByYear = CurrentData.BrowseData.BrowseByYear;
            item.BrowseKeywords = CurrentData.BrowseData.BrowseKeywords;
            item.CalibrationComments = CurrentData.CalibrationData.CalibrationComments;
            item.CalibrationBob = CurrentData.CalibrationData.CalibrationBob;
            item.CalibrationSpring = CurrentData.CalibrationData.CalibrationSpring;
            item.CalibrationModel = CurrentData.CalibrationData.CalibrationModel;
            item.CalibrationModelSerialNumber = CurrentData.CalibrationData.CalibrationModelSerialNumber;
            item.CalibrationTemperature = CurrentData.CalibrationData.CalibrationTemperature;
            item.CalibrationViscosity = CurrentData.CalibrationData.CalibrationViscosity;
            item.CalibrationStandardR600 = CurrentData.CalibrationData.StandardR600;
            item.CalibrationStandardR300 = CurrentData.CalibrationData.StandardR300;
            item.CalibrationStandardR200 = CurrentData.CalibrationData.StandardR200;
            item.CalibrationStandardR100 = CurrentData.CalibrationData.StandardR100;
            item.CalibrationMeasuredR600 = CurrentData.CalibrationData.MeasuredR600.GetValueOrDefault();
            item.CalibrationMeasuredR300 = CurrentData.CalibrationData.MeasuredR300.GetValueOrDefault();
            item.CalibrationMeasuredR200 = CurrentData.CalibrationData.MeasuredR200.GetValueOrDefault();
            item.CalibrationMeasuredR100 = CurrentData.CalibrationData.MeasuredR100.GetValueOrDefault();
            item.CasingDepth = CurrentData.CasingDepth;
            item.CasingID = CurrentData.CasingID;
            item.CurrentDate = CurrentData.CurrentDate;
            item.Density = CurrentData.Density;
            item.DeviceId = CurrentData.DeviceID;
            item.DeviceName = CurrentData.DeviceName;
            // Done = true is what separates this row from the ones SaveCurrentData writes; every
            // other field is mapped exactly as in that method.
            item.Done = true;
            // ID still carries the caller's DBID at this point, so data previously loaded by
            // GetCurrentData is written with that same ID before DBID is cleared below.
            item.ID = CurrentData.DBID;
            item.Flowrate = CurrentData.Flowrate;
            item.TotalLoss = CurrentData.TotalLoss;
            item.AnnLoss = CurrentData.AnnLoss;
            item.PipeLoss = CurrentData.PipeLoss;
            item.BitLoss = CurrentData.BitLoss;
            item.ECDCsg = CurrentData.ECDCsg;
            item.ECDTD = CurrentData.ECDTD;
            item.Gel10Min = CurrentData.Rheology.Gel10Min;
            item.Gel10Sec = CurrentData.Rheology.Gel10Sec;
            item.Gel30Min = CurrentData.Rheology.Gel30Min;
            item.HydraulicComments = CurrentData.HydaulicComments;
            item.IsGel10Min = CurrentData.IsGel10Min;
            item.IsGel10Sec = CurrentData.IsGel10Sec;
            item.IsGel30Min = CurrentData.IsGel30Min;
            item.Keywords = CurrentData.Keywords;
            item.KOP = CurrentData.KOP;
            item.LandingDepth = CurrentData.LandingDepth;
            item.MaxAngle = CurrentData.MaxAngle;
            item.PipeID = CurrentData.PipeID;
            item.PipeOD = CurrentData.PipeOD;
            item.R100 = CurrentData.Rheology.R100;
            item.R200 = CurrentData.Rheology.R200;
            item.R3 = CurrentData.Rheology.R3;
            item.R300 = CurrentData.Rheology.R300;
            item.R6 = CurrentData.Rheology.R6;
            item.R600 = CurrentData.Rheology.R600;
            item.PV = CurrentData.Rheology.PV;
            item.YP = CurrentData.Rheology.YP;
            item.LSYP = CurrentData.Rheology.LSYP;
            item.MPLN = CurrentData.Rheology.MPLN;
            item.MPLK = CurrentData.Rheology.MPLK;
            item.MPLTY = CurrentData.Rheology.MPLTy;
            item.RheologyComments = CurrentData.RheologyComments;
            item.RheologyTemperature = CurrentData.Rheology.Temperature;
            item.PlotDataFile = CurrentData.PlotDataFile;
            item.TestName = CurrentData.TestName;
            item.TestType = CurrentData.TestType;
            item.WellDepth = CurrentData.WellDepth;
            #endregion
            SyncDB syncDB = new SyncDB(); // new synchronisation class
            // SaveItem must run before the reset below. item.ID was copied from DBID earlier, and
            // the reset changes only CurrentData, not item.
            syncDB.SaveItem(item); // perform synchronisation
            // The caller's data lets go of the archived row, so its later SaveCurrentData starts a
            // new working row instead of taking the archived one back out of the archive.
            CurrentData.DBID = 0;
        }

        /// <summary>
        /// Returns the working record and creates one when no not-done row exists. If the first
        /// query is empty, it calls InsertNewItem and queries again. If the second query is still
        /// empty, the caller gets a TestData holding only its constructor's values, never null.
        /// </summary>
        public TestData GetCurrentData()
        {
            TestData IncomingData = new TestData(); // new TestData object to store incoming data from table

            SyncDB syncDB = SyncDB.Instance(); // new synchronisation class instance

            List<TodoItem> itemlist = syncDB.GetItemsNotDone(); // get all data that is not fully done

            // The insert happens only here, so a table with no not-done rows, such as a new one or
            // one cleared by ClearAllData, gets its first working row on the next GetCurrentData
            // call.
            if (itemlist.Count == 0)
            {
                syncDB.InsertNewItem();
                itemlist = syncDB.GetItemsNotDone();
            }

            // The list is checked again after the insert so an empty list is never indexed; when
            // it is still empty, IncomingData is returned without any copying.
            if (itemlist.Count > 0)
            {
                // Any further not-done rows in the list are ignored by this method.
                TodoItem item = itemlist[0]; // first item of item list is most updated, making it primary item

                #region Conversion From TodoItem to TestData
                IncomingData.Bitsize = item.Bitsize;
                IncomingData.BitTFA = item.BitTFA;
                IncomingData.BrowseData.BrowseByMonth = item.BrowseByMonth;
                IncomingData.BrowseData.BrowseByType = item.BrowseByType;
                IncomingData.BrowseData.BrowseByYear = item.BrowseByYear;
                IncomingData.BrowseData.BrowseKeywords = item.BrowseKeywords;
                IncomingData.CalibrationData.CalibrationComments = item.CalibrationComments;
                IncomingData.CalibrationData.CalibrationTemperature = item.CalibrationTemperature;
                IncomingData.CalibrationData.CalibrationViscosity = item.CalibrationViscosity;
                IncomingData.CalibrationData.CalibrationBob = item.CalibrationBob;
                IncomingData.CalibrationData.CalibrationSpring = item.CalibrationSpring;
                IncomingData.CalibrationData.CalibrationModel = item.CalibrationModel;
                IncomingData.CalibrationData.CalibrationModelSerialNumber = item.CalibrationModelSerialNumber;
                IncomingData.CalibrationData.StandardR600 = item.CalibrationStandardR600;
                IncomingData.CalibrationData.StandardR300 = item.CalibrationStandardR300;
                IncomingData.CalibrationData.StandardR200 = item.CalibrationStandardR200;
                IncomingData.CalibrationData.StandardR100 = item.CalibrationStandardR100;
                // Nothing converts back to null here, so a reading of 0 cannot be told apart from
                // one that was never taken.
                IncomingData.CalibrationData.MeasuredR600 = item.CalibrationMeasuredR600;
                IncomingData.CalibrationData.MeasuredR300 = item.CalibrationMeasuredR300;
                IncomingData.CalibrationData.MeasuredR200 = item.CalibrationMeasuredR200;
                IncomingData.CalibrationData.MeasuredR100 = item.CalibrationMeasuredR100;
                IncomingData.CasingDepth = item.CasingDepth;
                IncomingData.CasingID = item.CasingID;
                IncomingData.CurrentDate = item.CurrentDate;
                // DBID is copied back from ID so that a later SaveCurrentData or
                // ArchiveCurrentData writes with this row's ID.
                IncomingData.DBID = item.ID;
                IncomingData.Density = item.Density;
                IncomingData.DeviceID = item.DeviceId;
                IncomingData.DeviceName = item.DeviceName;
                IncomingData.Flowrate = item.Flowrate;
                IncomingData.TotalLoss = item.TotalLoss;
                IncomingData.AnnLoss = item.AnnLoss;
                IncomingData.PipeLoss = item.PipeLoss;
                IncomingData.BitLoss = item.BitLoss;
                IncomingData.ECDCsg = item.ECDCsg;
                IncomingData.ECDTD = item.ECDTD;
                IncomingData.Rheology.Gel10Min = item.Gel10Min;
                IncomingData.Rheology.Gel10Sec = item.Gel10Sec;
                IncomingData.Rheology.Gel30Min = item.Gel30Min;
                IncomingData.HydaulicComments = item.HydraulicComments;
                IncomingData.IsGel10Min = item.IsGel10Min;
                IncomingData.IsGel10Sec = item.IsGel10Sec;
                IncomingData.IsGel30Min = item.IsGel30Min;
                IncomingData.Keywords = item.Keywords;
                IncomingData.KOP = item.KOP;
                IncomingData.LandingDepth = item.LandingDepth;
                IncomingData.MaxAngle = item.MaxAngle;
                IncomingData.PipeID = item.PipeID;
                IncomingData.PipeOD = item.PipeOD;
                IncomingData.Rheology.R100 = item.R100;
                IncomingData.Rheology.R200 = item.R200;
                IncomingData.Rheology.R3 = item.R3;
                IncomingData.Rheology.R300 = item.R300;
                IncomingData.Rheology.R6 = item.R6;
                IncomingData.Rheology.R600 = item.R600;
                IncomingData.Rheology.PV = item.PV;
                IncomingData.Rheology.YP = item.YP;
                IncomingData.Rheology.LSYP = item.LSYP;
                IncomingData.Rheology.MPLN = item.MPLN;
                IncomingData.Rheology.MPLK = item.MPLK;
                IncomingData.Rheology.MPLTy = item.MPLTY;
                IncomingData.RheologyComments = item.RheologyComments;
                IncomingData.Rheology.Temperature = item.RheologyTemperature;
                IncomingData.PlotDataFile = item.PlotDataFile;
                IncomingData.TestName = item.TestName;
                IncomingData.TestType = item.TestType;
                IncomingData.WellDepth = item.WellDepth;
                #endregion
            }

            return IncomingData;
        }

        /// <summary>
        /// Returns every row that SyncDB.GetArchivedItems yields, converted by convertData. With no
        /// rows the result is an empty list, not null, so callers can iterate it directly.
        /// </summary>
        public List<TestData> GetAllArchivedData()
        {
            List<TestData> allData = new List<TestData>(); // new list to hold all data read in from table
            SyncDB syncDB = SyncDB.Instance(); // new synchronisation class instance

            List<TodoItem> items = syncDB.GetArchivedItems(); // get all data that is fully done

            // convertData would also return an empty list for empty input; this check only skips
            // the call.
            if(items.Count > 0)
            {
                allData = convertData(items);
            }

            return allData;
        }

        /// <summary>
        /// Follows the same pattern as GetAllArchivedData, but the rows come from
        /// SyncDB.GetKeywordSearchItems. Search is passed through unchanged, so how it matches is
        /// decided there. A search with no matches yields an empty list.
        /// </summary>
        public List<TestData> GetKeywordSearchItems(string Search)
        {
            List<TestData> allData = new List<TestData>(); // new list to hold all data read in from table
            SyncDB syncDB = SyncDB.Instance(); // new synchronisation class instance

            List<TodoItem> items = syncDB.GetKeywordSearchItems(Search); // get all data matching the search

            if (items.Count > 0)
            {
                allData = convertData(items);
            }

            return allData;
        }

        /// <summary>
        /// Looks up one row by ID. When GetItem returns null, the method still returns a new
        /// TestData rather than null, so callers cannot detect a missing row with a null check and
        /// must inspect the returned contents instead.
        /// </summary>
        public TestData GetItemById(int ItemId)
        {
            SyncDB syncDB = SyncDB.Instance(); // new synchronisation class instance

            TestData Data = new TestData(); // new TestData object to hold requested data

            TodoItem item = syncDB.GetItem(ItemId); // get item from table by id

            if (item != null) // make sure item is not null
            {
                #region Conversion From TodoItem to TestData
                Data.Bitsize = item.Bitsize;
                Data.BitTFA = item.BitTFA;
                Data.BrowseData.BrowseByMonth = item.BrowseByMonth;
                Data.BrowseData.BrowseByType = item.BrowseByType;
                Data.BrowseData.BrowseByYear = item.BrowseByYear;
                Data.BrowseData.BrowseKeywords = item.BrowseKeywords;
                Data.CalibrationData.CalibrationComments = item.CalibrationComments;
                Data.CalibrationData.CalibrationTemperature = item.CalibrationTemperature;
                Data.CalibrationData.CalibrationViscosity = item.CalibrationViscosity;
                Data.CalibrationData.CalibrationBob = item.CalibrationBob;
                Data.CalibrationData.CalibrationSpring = item.CalibrationSpring;
                Data.CalibrationData.CalibrationModel = item.CalibrationModel;
                Data.CalibrationData.CalibrationModelSerialNumber = item.CalibrationModelSerialNumber;
                Data.CalibrationData.StandardR600 = item.CalibrationStandardR600;
                Data.CalibrationData.StandardR300 = item.CalibrationStandardR300;
                Data.CalibrationData.StandardR200 = item.CalibrationStandardR200;
                Data.CalibrationData.StandardR100 = item.CalibrationStandardR100;
                Data.CalibrationData.MeasuredR600 = item.CalibrationMeasuredR600;
                Data.CalibrationData.MeasuredR300 = item.CalibrationMeasuredR300;
                Data.CalibrationData.MeasuredR200 = item.CalibrationMeasuredR200;
                Data.CalibrationData.MeasuredR100 = item.CalibrationMeasuredR100;
                Data.CasingDepth = item.CasingDepth;
                Data.CasingID = item.CasingID;
                Data.CurrentDate = item.CurrentDate;
                Data.DBID = item.ID;
                Data.Density = item.Density;
                Data.DeviceID = item.DeviceId;
                Data.DeviceName = item.DeviceName;
                Data.Flowrate = item.Flowrate;
                Data.TotalLoss = item.TotalLoss;
                Data.AnnLoss = item.AnnLoss;
                Data.PipeLoss = item.PipeLoss;
                Data.BitLoss = item.BitLoss;
                Data.ECDCsg = item.ECDCsg;
                Data.ECDTD = item.ECDTD;
                Data.Rheology.Gel10Min = item.Gel10Min;
                Data.Rheology.Gel10Sec = item.Gel10Sec;
                Data.Rheology.Gel30Min = item.Gel30Min;
                Data.HydaulicComments = item.HydraulicComments;
                Data.IsGel10Min = item.IsGel10Min;
                Data.IsGel10Sec = item.IsGel10Sec;
                Data.IsGel30Min = item.IsGel30Min;
                Data.Keywords = item.Keywords;
                Data.KOP = item.KOP;
                Data.LandingDepth = item.LandingDepth;
                Data.MaxAngle = item.MaxAngle;
                Data.PipeID = item.PipeID;
                Data.PipeOD = item.PipeOD;
                Data.Rheology.R100 = item.R100;
                Data.Rheology.R200 = item.R200;
                Data.Rheology.R3 = item.R3;
                Data.Rheology.R300 = item.R300;
                Data.Rheology.R6 = item.R6;
                Data.Rheology.R600 = item.R600;
                Data.Rheology.PV = item.PV;
                Data.Rheology.YP = item.YP;
                Data.Rheology.LSYP = item.LSYP;
                Data.Rheology.MPLN = item.MPLN;
                Data.Rheology.MPLK = item.MPLK;
                Data.Rheology.MPLTy = item.MPLTY;
                Data.RheologyComments = item.RheologyComments;
                Data.Rheology.Temperature = item.RheologyTemperature;
                Data.TestType = item.TestType;
                Data.PlotDataFile = item.PlotDataFile;
                Data.TestName = item.TestName;
                Data.WellDepth = item.WellDepth;
                #endregion
            }

            return Data; // return requested data
        }

        /// <summary>
        /// Removes rows through SyncDB.DeleteAllItems without any conversion. If no not-done row
        /// remains afterwards, the next GetCurrentData call inserts a new one.
        /// </summary>
        public void ClearAllData()
        {
            SyncDB syncDB = SyncDB.Instance(); // new synchronisation class instance
            syncDB.DeleteAllItems(); // delete all items from database table
        }

        /// <summary>
        /// Deletes one row by ID. A TestData whose DBID equals DataId keeps that value afterwards,
        /// so saving it again passes the deleted ID back to SaveItem.
        /// </summary>
        public void ClearDataById(int DataId)
        {
            SyncDB syncDB = SyncDB.Instance(); // new synchronisation class instance
            syncDB.DeleteItemById(DataId); // delete item from database table by id
        }

        private List<TestData> convertData(List<TodoItem> items)
        {
            List<TestData> result = new List<TestData>(); // result list after conversion

            foreach (TodoItem item in items) // for every TodoItem in input item list
            {
                TestData d = new TestData(); // create new TestData object and transfer data over
                #region Conversion From TodoItem to TestData
                d.Bitsize = item.Bitsize;
                d.BitTFA = item.BitTFA;
                d.BrowseData.BrowseByMonth = item.BrowseByMonth;
                d.BrowseData.BrowseByType = item.BrowseByType;
                d.BrowseData.BrowseByYear = item.BrowseByYear;
                d.BrowseData.BrowseKeywords = item.BrowseKeywords;
                d.CalibrationData.CalibrationComments = item.CalibrationComments;
                d.CalibrationData.CalibrationTemperature = item.CalibrationTemperature;
                d.CalibrationData.CalibrationViscosity = item.CalibrationViscosity;
                d.CalibrationData.CalibrationBob = item.CalibrationBob;
                d.CalibrationData.CalibrationSpring = item.CalibrationSpring;
                d.CalibrationData.CalibrationModel = item.CalibrationModel;
                d.CalibrationData.CalibrationModelSerialNumber = item.CalibrationModelSerialNumber;
                d.CalibrationData.StandardR600 = item.CalibrationStandardR600;
                d.CalibrationData.StandardR300 = item.CalibrationStandardR300;
                d.CalibrationData.StandardR200 = item.CalibrationStandardR200;
                d.CalibrationData.StandardR100 = item.CalibrationStandardR100;
                // Each stored reading is converted to double explicitly here, whereas
                // GetCurrentData and GetItemById assign the same values without a cast.
                d.CalibrationData.MeasuredR600 = (double)item.CalibrationMeasuredR600;
                d.CalibrationData.MeasuredR300 = (double)item.CalibrationMeasuredR300;
                d.CalibrationData.MeasuredR200 = (double)item.CalibrationMeasuredR200;
                d.CalibrationData.MeasuredR100 = (double)item.CalibrationMeasuredR100;
                d.CasingDepth = item.CasingDepth;
                d.CasingID = item.CasingID;
                d.CurrentDate = item.CurrentDate;
                d.DBID = item.ID;
                d.Density = item.Density;
                d.DeviceID = item.DeviceId;
                d.DeviceName = item.DeviceName;
                d.Flowrate = item.Flowrate;
                d.TotalLoss = item.TotalLoss;
                d.AnnLoss = item.AnnLoss;
                d.PipeLoss = item.PipeLoss;
                d.BitLoss = item.BitLoss;
                d.ECDCsg = item.ECDCsg;
                d.ECDTD = item.ECDTD;
                d.Rheology.Gel10Min = item.Gel10Min;
                d.Rheology.Gel10Sec = item.Gel10Sec;
                d.Rheology.Gel30Min = item.Gel30Min;
                d.HydaulicComments = item.HydraulicComments;
                d.IsGel10Min = item.IsGel10Min;
                d.IsGel10Sec = item.IsGel10Sec;
                d.IsGel30Min = item.IsGel30Min;
                d.Keywords = item.Keywords;
                d.KOP = item.KOP;
                d.LandingDepth = item.LandingDepth;
                d.MaxAngle = item.MaxAngle;
                d.PipeID = item.PipeID;
                d.PipeOD = item.PipeOD;
                d.Rheology.R100 = item.R100;
                d.Rheology.R200 = item.R200;
                d.Rheology.R3 = item.R3;
                d.Rheology.R300 = item.R300;
                d.Rheology.R6 = item.R6;
                d.Rheology.R600 = item.R600;
                d.Rheology.PV = item.PV;
                d.Rheology.YP = item.YP;
                d.Rheology.LSYP = item.LSYP;
                d.Rheology.MPLN = item.MPLN;
                d.Rheology.MPLK = item.MPLK;
                d.Rheology.MPLTy = item.MPLTY;
                d.RheologyComments = item.RheologyComments;
                d.Rheology.Temperature = item.RheologyTemperature;
                // SendReportsTo is copied only in this conversion. GetCurrentData, GetItemById and
                // both write methods leave it out, so it reaches TestData only through the
                // archived and keyword-search lists.
                d.SendReportsTo = item.SendReportsTo;
                d.PlotDataFile = item.PlotDataFile;
                d.TestName = item.TestName;
                d.TestType = item.TestType;
                d.WellDepth = item.WellDepth;
                #endregion

                // Each entry is a separate new object, so editing one in the returned list changes
                // neither the others nor the stored row until it is written back.
                result.Add(d);
            }

            return result;
        }
    }
}
