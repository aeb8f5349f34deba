/*
 * Drives a screen that lists a quick link's datapoints either as datapoints or as reporting
 * periods, where each period shows how many datapoints still lack an entry. InitializeData loads
 * the matrix from the demo cache, the quick link or MobileService. PopulateDateViewData then
 * builds the period rows, and PopulateModel copies the datapoints into display models.
 * PopulateCurrentAndPastValue fills each model's current and past values and labels for the window
 * that SetStartEndDatesBasedOnCycle derives from _selectedDateForEntry and the cycle of the first
 * item in DataPointInfoList. Toggle, row and column commands change which list is shown and rerun
 * that calculation, and the MessagingCenter subscriptions made in OnAppearing are removed in
 * OnDisappearing.
 */
using CyreRo.Helpers;
using CyreRo.Languages;
using CyreRo.Models;
using CyreRo.ServiceModels;
using CyreRo.Services;
using Microcharts;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyreRo.ViewModels
{
    /// <summary>
    /// Two flags select the view. IsDateViewVisible shows the period rows and
    /// IsDatapointToggleSelected shows every datapoint. With both false, the list shows only
    /// datapoints with no current value for the chosen period.
    /// </summary>
    public class DataPointsViewModel : ViewModelBase
    {
        /// <summary>
        /// Raw matrix as loaded, kept so navigation can hand the entry screen the unconverted
        /// datapoint found by ID.
        /// </summary>
        private MatrixInfo _matrixInfo;
        /// <summary>
        /// _startDate and _endDate bound the period treated as current. PopulateDateViewData first
        /// sets them to today's period, and SetStartEndDatesBasedOnCycle overwrites them before
        /// every value calculation.
        /// </summary>
        private DateTime _startDate = DateTime.Today;
        private DateTime _endDate = DateTime.Today;
        /// <summary>
        /// TimeStamp of the period row the user picked; null means the window around the current
        /// time is used.
        /// </summary>
        private DateTime? _selectedDateForEntry;

        private QuickLinkModel _selectedQuickLink;
        /// <summary>
        /// Quick link received as navigation data. Its MatrixInfo caches fetched data and its
        /// MatrixDetails receives the computed display model.
        /// </summary>
        public QuickLinkModel SelectedQuickLink
        {
            get
            {
                return _selectedQuickLink;
            }
            set
            {
                _selectedQuickLink = value;
                OnPropertyChanged(nameof(SelectedQuickLink));
            }
        }

        private string _datapointIcon;
        private string _dateIcon;
        private object _dateViewButtonBg;
        private object _datapointViewButtonBg;
        private bool _isDatapointToggleSelected;
        private double _rotateDatapointColumnArrow;
        private double _rotateDateColumnArrow;
        private double _rotateStatusColumnArrow;

        public ICommand DatapointViewCommand { get; set; }
        public ICommand DateViewCommand { get; set; }
        public ICommand DateColumnCommand { get; set; }
        public ICommand StatusColumnCommand { get; set; }
        public ICommand DatapointColumnCommand { get; set; }
        public ICommand DateItemCommand { get; set; }
        public ICommand DatapointItemCommand { get; set; }
        public ICommand DatapointSearchCommand { get; set; }
        public ICommand SearchBarVisibilityCommand { get; set; }

        private bool _isSearchBarVisible;
        /// <summary>
        /// Reads false while the date view is shown, whatever was last set, so the search bar only
        /// appears over the datapoint list.
        /// </summary>
        public bool IsSearchBarVisible
        {
            get
            {
                return (!_isDateViewVisible && _isSearchBarVisible);
            }
            set
            {
                _isSearchBarVisible = value;
                RaisePropertyChanged(() => IsSearchBarVisible);
            }
        }

        private bool _isDateViewVisible;
        public bool IsDateViewVisible
        {
            get
            {
                return _isDateViewVisible;
            }
            set
            {
                _isDateViewVisible = value;
                RaisePropertyChanged(() => IsDateViewVisible);
            }
        }

        private string _dateRange;
        public string DateRange
        {
            get
            {
                return _dateRange;
            }
            set
            {
                _dateRange = value;
                RaisePropertyChanged(() => DateRange);
            }
        }

        /// <summary>
        /// _dataPointInfoList is what the view binds. _dataPointInfoListSource holds the complete
        /// computed list that search filters from, so clearing the search restores every datapoint,
        /// not just the pending ones.
        /// </summary>
        private List<DatapointInfoModel> _dataPointInfoList;
        private List<DateModel> _dateViewData;
        private List<DatapointInfoModel> _dataPointInfoListSource;
        /// <summary>
        /// Display model built once per load. PopulateCurrentAndPastValue edits it in place and
        /// returns the same instance, so SelectedQuickLink.MatrixDetails and this field share their
        /// datapoint objects.
        /// </summary>
        private MatrixInfoModel _matrixData;
        /// <summary>
        /// Captured at construction; every date string on this screen is formatted with it.
        /// </summary>
        private CultureInfo _currentCulture;

        private string _errorMessage;
        private bool _showError;

        public List<DateModel> DateViewData
        {
            get
            {
                return _dateViewData;
            }
            set
            {
                _dateViewData = value;
                RaisePropertyChanged(() => DateViewData);
            }
        }

        public List<DatapointInfoModel> DataPointInfoList
        {
            get
            {
                return _dataPointInfoList;
            }
            set
            {
                _dataPointInfoList = value;
                RaisePropertyChanged(() => DataPointInfoList);
            }
        }

        /// <summary>
        /// Values of 0 and 180 double as sort state for the column commands; 180 on the date column
        /// means newest first.
        /// </summary>
        public double RotateDateColumnArrow
        {
            get
            {
                return _rotateDateColumnArrow;
            }
            set
            {
                _rotateDateColumnArrow = value;
                RaisePropertyChanged(() => RotateDateColumnArrow);
            }
        }

        public double RotateStatusColumnArrow
        {
            get
            {
                return _rotateStatusColumnArrow;
            }
            set
            {
                _rotateStatusColumnArrow = value;
                RaisePropertyChanged(() => RotateStatusColumnArrow);
            }
        }

        public double RotateDatapointColumnArrow
        {
            get
            {
                return _rotateDatapointColumnArrow;
            }
            set
            {
                _rotateDatapointColumnArrow = value;
                RaisePropertyChanged(() => RotateDatapointColumnArrow);
            }
        }



        public bool IsDatapointToggleSelected
        {
            get
            {
                return _isDatapointToggleSelected;
            }
            set
            {
                _isDatapointToggleSelected = value;
                RaisePropertyChanged(() => IsDatapointToggleSelected);
            }
        }

        public string DatapointIcon
        {
            get
            {
                return _datapointIcon;
            }
            set
            {
                _datapointIcon = value;
                RaisePropertyChanged(() => DatapointIcon);
            }
        }

        public string DateIcon
        {
            get
            {
                return _dateIcon;
            }
            set
            {
                _dateIcon = value;
                RaisePropertyChanged(() => DateIcon);
            }
        }

        public object DatapointViewButtonBg
        {
            get
            {
                return _datapointViewButtonBg;
            }
            set
            {
                _datapointViewButtonBg = value;
                RaisePropertyChanged(() => DatapointViewButtonBg);
            }
        }

        public object DateViewButtonBg
        {
            get
            {
                return _dateViewButtonBg;
            }
            set
            {
                _dateViewButtonBg = value;
                RaisePropertyChanged(() => DateViewButtonBg);
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        public bool ShowError
        {
            get
            {
                return _showError;
            }
            set
            {
                _showError = value;
                RaisePropertyChanged(() => ShowError);
            }
        }

        /// <summary>
        /// In the all-datapoints view, back leaves the page. In the pending list reached from a
        /// date row, it returns to the date rows instead. From the date rows, it leaves the page.
        /// </summary>
        public override void OnBackButtonClicked()
        {
            base.OnBackButtonClicked();
            if (IsDatapointToggleSelected)
            {
                NavigationService.GoBackAsync();
            }
            else if (!IsDateViewVisible)
            {
                IsDateViewVisible = true;
            }
            else
            {
                NavigationService.GoBackAsync();
            }
        }

        /// <summary>
        /// Data is reloaded on each appearance before subscribing. The three handlers are removed
        /// in OnDisappearing, so messages sent while the page is hidden reach none of them.
        /// </summary>
        public override async void OnAppearing()
        {
            base.OnAppearing();
            await InitializeData();
            MessagingCenter.Subscribe<LocalizationResourceManager>(this, "toggle_lang", (sender) =>
            {
                OnLanguageChange();
            }, null);
            MessagingCenter.Subscribe<MobileService>(this, "update_sync_status", (sender) =>
            {
                OnUpdateSyncStatus();
            }, null);
            MessagingCenter.Subscribe<MobileService>(this, "show_session_expired", (sender) =>
            {
                ShowSessionExpired();
            }, null);
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<LocalizationResourceManager>(this, "toggle_lang");
            MessagingCenter.Unsubscribe<MobileService>(this, "update_sync_status");
            MessagingCenter.Unsubscribe<MobileService>(this, "show_session_expired");
        }

        /// <summary>
        /// Takes the quick link from the navigation data. InitializeData is started here without
        /// awaiting and runs again from OnAppearing.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            SelectedQuickLink = navigationData as QuickLinkModel;
            InitializeData();
            return base.InitializeAsync(navigationData);
        }

        public DataPointsViewModel()
        {
            // Both view flags start false, so the first load shows only datapoints without a
            // current value. The date arrow starts at 180 to match the newest-first order that
            // PopulateDateViewData produces.
            IsBackButtonVisible = true;
            IsDateViewVisible = false;
            RotateDateColumnArrow = 180;
            DatapointViewCommand = new Command(() => OnDataPointViewClicked());
            DateViewCommand = new Command(() => OnDateViewClicked());
            DateColumnCommand = new Command(() => OnDateColumnClicked());
            DatapointColumnCommand = new Command(() => OnDatapointColumnClicked());
            StatusColumnCommand = new Command(() => OnStatusColumnClicked());
            DatapointItemCommand = new Xamarin.Forms.Command<DatapointInfoModel>((x) => OnDatapointItemClicked(x));
            DateItemCommand = new Xamarin.Forms.Command<DateModel>((x) => OnDateItemClicked(x));
            BackButtonCommand = new Command(() => OnBackButtonClicked());
            DatapointSearchCommand = new Command<string>((x) => FilterDatapoints(x));
            SearchBarVisibilityCommand = new Command<string>((x) => OnViewSwiped(x));
            // With no argument the toggler takes the None branch, which highlights the datapoint
            // button but leaves IsDatapointToggleSelected false.
            SetViewTogglerActions();
            _currentCulture = CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// Only "up", in any letter case, hides the search bar; every other direction shows it.
        /// </summary>
        private void OnViewSwiped(string direction)
        {
            if (direction.ToLower() == "up")
            {
                IsSearchBarVisible = false;
            }
            else
            {
                IsSearchBarVisible = true;
            }
        }

        /// <summary>
        /// Case-insensitive substring match on Name against the full source list. Null or empty
        /// text restores that list, and a null source gives a null list.
        /// </summary>
        private void FilterDatapoints(string searchText)
        {
            if (string.IsNullOrEmpty(searchText))
            {
                DataPointInfoList = _dataPointInfoListSource;
            }
            else
            {
                DataPointInfoList = _dataPointInfoListSource?.Where(p => p.Name.ToLower().Contains(searchText.ToLower())).ToList();
            }
        }

        /// <summary>
        /// Does nothing without a quick link. Sources are tried in order: in demo mode the
        /// App.DemoData entry for this quick link's Id, then SelectedQuickLink.MatrixInfo, then a
        /// fetch when that is null or App.GetFreshData is set.
        /// </summary>
        private async Task InitializeData()
        {
            if (SelectedQuickLink != null)
            {
                IsBusy = true;
                Title = SelectedQuickLink.Name;
                MatrixInfo data = null;
                var isDemomode = Preferences.Get(PreferenceKeyConstant.DemomodeKeyName, "0");
                if (isDemomode == "1")
                {
                    // A newly created dictionary has no entries, so the lookup is only tried when
                    // one already exists.
                    if (App.DemoData == null)
                    {
                        App.DemoData = new Dictionary<long, object>();
                    }
                    else
                    {
                        if (App.DemoData.ContainsKey(SelectedQuickLink.Id.Value))
                        {
                            data = (MatrixInfo)App.DemoData[SelectedQuickLink.Id.Value];
                        }
                    }
                }
                if (data == null)
                {
                    data = SelectedQuickLink.MatrixInfo;
                    if (data == null || App.GetFreshData)
                    {
                        // The fetched matrix is cached on the quick link and the fresh-data flag
                        // cleared, so later visits reuse it until the flag is set again.
                        data = await MobileService.GetMatrixInfoAsync(SelectedQuickLink.Id.Value);
                        SelectedQuickLink.MatrixInfo = data;
                        App.GetFreshData = false;
                    }
                    // In demo mode a loaded matrix is stored under its QuickLinkId, so later
                    // visits read it from App.DemoData.
                    if (isDemomode == "1" && data != null)
                    {
                        App.DemoData.Add(data.QuickLinkId, data);
                    }
                }
                // Date rows are built here because PopulateDateViewData reads the first
                // datapoint's cycle, and this check guarantees there is one.
                if (data != null && data.Data.Any())
                {
                    ShowError = false;
                    _matrixInfo = data;
                    PopulateDateViewData(data);
                    _matrixData = PopulateModel(data);
                    // The unfiltered list is assigned first because SetStartEndDatesBasedOnCycle,
                    // called inside PopulateCurrentAndPastValue, reads the cycle from the first
                    // item of DataPointInfoList, which must not be a filtered or empty list.
                    DataPointInfoList = _matrixData.Data;
                    SelectedQuickLink.MatrixDetails = PopulateCurrentAndPastValue(_matrixData);
                    SelectedQuickLink.IsSynced = SelectedQuickLink.MatrixDetails.IsSynced;
                    // In the all-datapoints view every item is shown; otherwise only those with no
                    // value in the current period, which are still pending.
                    DataPointInfoList = IsDatapointToggleSelected ? SelectedQuickLink.MatrixDetails.Data : SelectedQuickLink.MatrixDetails.Data.Where(x => x.CurrentValue == null).ToList();
                    _dataPointInfoListSource = SelectedQuickLink.MatrixDetails.Data;
                    IsBusy = false;
                }
                else
                {
                    // Missing or empty data shows the localized error. Later commands check
                    // ShowError because _matrixData is not built on this path.
                    IsDataSyncPending = false;
                    IsBusy = false;
                    ShowError = true;
                    ErrorMessage = AppResources.NoDatapointsErrorMsg;
                }
            }
        }

        /// <summary>
        /// Picking a period row recomputes values for that period and shows only the datapoints
        /// still missing a value in it.
        /// </summary>
        private void OnDateItemClicked(DateModel dateModel)
        {
            _selectedDateForEntry = dateModel.TimeStamp;
            // The window's cycle comes from the first item of DataPointInfoList, so the full list
            // must be in place before recomputing.
            DataPointInfoList = _matrixData.Data;
            SelectedQuickLink.MatrixDetails = PopulateCurrentAndPastValue(_matrixData);
            SelectedQuickLink.IsSynced = SelectedQuickLink.MatrixDetails.IsSynced;
            DataPointInfoList = SelectedQuickLink.MatrixDetails.Data.Where(x => x.CurrentValue == null).ToList();
            IsDateViewVisible = false;
        }

        /// <summary>
        /// Passes the entry screen the raw datapoint matching the tapped item's ID, the chosen
        /// period, the period rows and the quick link id. The chosen period is null after switching
        /// to the all-datapoints view.
        /// </summary>
        private async void OnDatapointItemClicked(DatapointInfoModel datapointInfoModel)
        {
            var navData = new DataPointNavigationDataModel()
            {
                DataPointInfo = _matrixInfo.Data.Where(p => p.ID == datapointInfoModel.ID).FirstOrDefault(),
                SelectedDateForEntry = _selectedDateForEntry,
                DateViewData = DateViewData,
                QuickLinkId = _matrixInfo.QuickLinkId,
            };
            await NavigationService.NavigateToAsync<DataPointEntryViewModel>(navData);
        }

        /// <summary>
        /// Builds one row per period for the cycle of the first datapoint. A cycle counts as closed
        /// once its cutoff has passed. In that case an extra row for the upcoming period is added
        /// and the loop stops after eleven regular rows, so the list still holds twelve. Unknown
        /// cycle ids fall back to daily.
        /// </summary>
        private void PopulateDateViewData(MatrixInfo matrixInfo)
        {
            List<DateModel> dateDataList = new List<DateModel>();
            int count = matrixInfo.Data.Count;
            var cycle = Cycle.Cycle_1_day;
            bool isClosed = false;
            var dataPoint = matrixInfo.Data.FirstOrDefault();
            if (dataPoint.CycleId == (int)Cycle.Cycle_1_day)
            {
                cycle = Cycle.Cycle_1_day;
                // Daily cutoff: from noon on.
                if (DateTime.Now.Hour >= 12)
                {
                    isClosed = true;
                }
            }
            else if (dataPoint.CycleId == (int)Cycle.Cycle_1_week)
            {
                cycle = Cycle.Cycle_1_week;
                // DayOfWeek runs from Sunday = 0 to Saturday = 6, so this covers Thursday from
                // noon, Friday, Saturday and Sunday.
                if (DateTime.Today.DayOfWeek == DayOfWeek.Sunday ||
                    (DateTime.Today.DayOfWeek > DayOfWeek.Thursday)
                    || (DateTime.Today.DayOfWeek == DayOfWeek.Thursday && DateTime.Now.Hour >= 12))
                {
                    isClosed = true;
                }
            }
            else if (dataPoint.CycleId == (int)Cycle.Cycle_1_month)
            {
                cycle = Cycle.Cycle_1_month;
                // Monthly cutoff: from the 16th on.
                if (DateTime.Today.Day > 15)
                {
                    isClosed = true;
                }
            }

            // startDate ends as the end of the newest period and endDate as the start of the
            // oldest. They are passed to PopulateMatrixDateRange in swapped order, so the range
            // reads oldest to newest.
            DateTime endDate = DateTime.Today;
            DateTime startDate = DateTime.Today;
            for (int i = 0; i < 12; ++i)
            {
                DateTime date = PopulateDateForDateView(cycle, i, out DateTime lastDate);
                if (i == 0)
                {
                    startDate = lastDate;
                    // Today's period bounds; SetStartEndDatesBasedOnCycle replaces them before
                    // values are computed.
                    _startDate = date;
                    _endDate = lastDate;
                    if (isClosed)
                    {
                        // Extra row for the upcoming period. windowStart and windowEnd bound the
                        // window whose missing entries are counted, rowDate becomes the row Date,
                        // and rowTimeStamp becomes its TimeStamp.
                        DateTime windowStart = date, windowEnd = lastDate, rowDate = date, rowTimeStamp = date;
                        switch (cycle)
                        {
                            case Cycle.Cycle_1_day:
                                {
                                    // Day cycle: the extra row is tomorrow. It counts entries from
                                    // today noon to tomorrow noon and uses tomorrow's midnight as
                                    // TimeStamp.
                                    rowDate = windowEnd = date.AddDays(1);
                                    windowStart = new DateTime(windowStart.Year, windowStart.Month, windowStart.Day, 12, 0, 0);
                                    windowEnd = new DateTime(windowEnd.Year, windowEnd.Month, windowEnd.Day, 12, 0, 0);
                                    rowTimeStamp = windowEnd.Date;
                                }
                                break;
                            case Cycle.Cycle_1_week:
                                {
                                    // Week cycle: the row is next week's start. The counted week
                                    // begins at noon on the Thursday-based week start of that date
                                    // and runs seven days, and that noon is the TimeStamp.
                                    rowDate = date.AddDays(7);
                                    windowStart = rowDate;
                                    windowStart = DateTimeConvertor.StartOfWeek(windowStart, DayOfWeek.Thursday);
                                    windowStart = new DateTime(windowStart.Year, windowStart.Month, windowStart.Day, 12, 0, 0);
                                    windowEnd = windowStart.AddDays(7);
                                    rowTimeStamp = windowStart;
                                }
                                break;
                            case Cycle.Cycle_1_month:
                                {
                                    // Month cycle: the row is the first of next month. Entries
                                    // count from the 16th of this month up to, but not including,
                                    // the 16th of next month, which is reached by adding a day to
                                    // the 15th. The TimeStamp is that 15th.
                                    rowDate = date.AddMonths(1);
                                    windowStart = new DateTime(windowStart.Year, windowStart.Month, 16);
                                    windowEnd = new DateTime(windowEnd.Year, windowEnd.Month, 15);
                                    rowTimeStamp = windowEnd.Date;
                                    windowEnd = windowEnd.AddDays(1);
                                }
                                break;
                        }
                        dateDataList.Add(new DateModel()
                        {
                            Date = rowDate.Date,
                            TimeStamp = rowTimeStamp,
                            DataPointCount = count,
                            DataPointValueCount = GetDataCountPending(matrixInfo, windowStart, windowEnd)
                        });
                    }
                }
                else if (i == 11)
                {
                    endDate = date;
                }

                // Each regular row counts entries in the window that closes at its period. Day D
                // counts from noon of D-1 to noon of D. A week counts seven days from noon of its
                // Thursday-based start. Month M counts from the 16th of M-1 up to, but not
                // including, the 16th of M.
                DateTime timeStampStart = date;
                DateTime timeStampEnd = lastDate;
                switch (cycle)
                {
                    case Cycle.Cycle_1_day:
                        {
                            DateTime d = timeStampStart.AddDays(-1);
                            timeStampEnd = timeStampStart;
                            timeStampStart = new DateTime(d.Year, d.Month, d.Day, 12, 0, 0);
                            timeStampEnd = new DateTime(timeStampEnd.Year, timeStampEnd.Month, timeStampEnd.Day, 12, 0, 0);
                        }
                        break;
                    case Cycle.Cycle_1_week:
                        {
                            DateTime d = DateTimeConvertor.StartOfWeek(timeStampStart, DayOfWeek.Thursday);
                            timeStampStart = new DateTime(d.Year, d.Month, d.Day, 12, 0, 0);
                            timeStampEnd = timeStampStart.AddDays(7);
                        }
                        break;
                    case Cycle.Cycle_1_month:
                        {
                            DateTime d = timeStampStart.AddMonths(-1);
                            DateTime temp = timeStampStart;
                            timeStampStart = new DateTime(d.Year, d.Month, 16);
                            timeStampEnd = new DateTime(temp.Year, temp.Month, 16);
                        }
                        break;
                }
                // TimeStamp is the period start at midnight and drives ordering.
                // DataPointValueCount receives the number of datapoints with no entry in the
                // window.
                dateDataList.Add(new DateModel()
                {
                    Date = date.Date,
                    TimeStamp = date,
                    DataPointCount = count,
                    DataPointValueCount = GetDataCountPending(matrixInfo, timeStampStart, timeStampEnd)
                });

                // When closed, the extra row already took one of the twelve slots, so the eleventh
                // period is the oldest.
                if (i == 10 && isClosed)
                {
                    endDate = date;
                    break;
                }
            }
            PopulateMatrixDateRange(endDate, startDate);
            // Rows sharing a Date keep the first one added, and the result is ordered newest
            // TimeStamp first.
            DateViewData = dateDataList.GroupBy(p => p.Date).Select(p => p.First()).OrderByDescending(p => p.TimeStamp).ToList();
        }

        /// <summary>
        /// Returns the start of the period that lies interval steps before today, and its exclusive
        /// end in lastDate: a day and the next day, a Monday-based week and seven days later, or a
        /// month's first day and the next month's first day. For example, interval 2 on the monthly
        /// cycle gives the first of the month two months back. Other cycles return today for both.
        /// </summary>
        private DateTime PopulateDateForDateView(Cycle cycle, int interval, out DateTime lastDate)
        {
            DateTime date = DateTime.Today.Date;
            lastDate = date;
            if (cycle == Cycle.Cycle_1_day)
            {
                var result = date.AddDays(-interval);
                lastDate = result.AddDays(1);
                return result;
            }
            else if (cycle == Cycle.Cycle_1_week)
            {
                var result = DateTimeConvertor.StartOfWeek(date.AddDays(-interval * 7), DayOfWeek.Monday);
                lastDate = result.AddDays(7);
                return result;
            }
            else if (cycle == Cycle.Cycle_1_month)
            {
                var d = date.AddMonths(-interval);
                var result = new DateTime(d.Year, d.Month, 1);
                lastDate = result.AddMonths(1);
                return result;
            }
            return date;
        }

        /// <summary>
        /// Counts datapoints with at least one entry whose Timestamp lies in [date,
        /// cyclewiseLastDate), converting both bounds with DateTimeConvertor.FromDateTime to the
        /// stored Timestamp units. It returns how many have none: with 5 datapoints of which 3 have
        /// an entry, the result is 2.
        /// </summary>
        private int GetDataCountPending(MatrixInfo matrixInfo, DateTime date, DateTime cyclewiseLastDate)
        {
            int available = 0;
            int count = matrixInfo.Data.Count;
            foreach (var item in matrixInfo.Data)
            {
                if (item.EntryCountValues.Any())
                {
                    if (item.EntryCountValues
                    .Where(x => x.Timestamp >= DateTimeConvertor.FromDateTime(date, true) &&
                                x.Timestamp < DateTimeConvertor.FromDateTime(cyclewiseLastDate, true)).ToList().Any())
                    {
                        available++;
                    }
                }
            }
            return count - available;
        }

        private void PopulateMatrixDateRange(DateTime startDate, DateTime endDate)
        {
            // Both bounds use the culture's short date pattern ("d").
            DateRange = $"{startDate.ToString("d", _currentCulture)} - {endDate.ToString("d", _currentCulture)}";
        }

        /// <summary>
        /// Copies the raw matrix into display models, including a new list of timestamp and value
        /// pairs per datapoint, so later label and value changes touch only the copies.
        /// </summary>
        private MatrixInfoModel PopulateModel(MatrixInfo matrixInfo)
        {
            var matrixData = new MatrixInfoModel()
            {
                Start = matrixInfo.Start,
                End = matrixInfo.End,
                IsSynced = matrixInfo.IsSynced,
            };
            matrixData.Data = new List<DatapointInfoModel>();
            foreach (var dataPoint in matrixInfo.Data)
            {
                var datapointInfoModel = new DatapointInfoModel()
                {
                    ID = dataPoint.ID,
                    Name = dataPoint.Name,
                    Unit = dataPoint.Unit,
                    Cycle = dataPoint.Cycle,
                    CycleId = dataPoint.CycleId,
                    CycleName = dataPoint.CycleName,
                    Values = new List<DatapointValueModel>(),
                    IsSynced = dataPoint.IsSynced,
                };

                foreach (var value in dataPoint.EntryCountValues)
                {
                    datapointInfoModel.Values.Add(new DatapointValueModel()
                    {
                        Timestamp = value.Timestamp,
                        Value = value.Value
                    });
                }
                matrixData.Data.Add(datapointInfoModel);
            }
            return matrixData;
        }

        /// <summary>
        /// Edits the given model in place and returns the same instance. Each datapoint's current
        /// value is the latest entry inside the window from SetStartEndDatesBasedOnCycle. It stays
        /// null when there is none, which marks the datapoint as pending in the filtered lists.
        /// </summary>
        private MatrixInfoModel PopulateCurrentAndPastValue(MatrixInfoModel matrixInfo)
        {
            SetStartEndDatesBasedOnCycle();
            if (matrixInfo != null)
            {
                foreach (var dataPoint in matrixInfo.Data)
                {
                    // Reset first so that a recalculation for another period keeps no value from
                    // the previous one.
                    dataPoint.CurrentValueLabel = dataPoint.PastValueLabel = string.Empty;
                    dataPoint.PastValue = dataPoint.CurrentValue = null;
                    GetStartAndEndTimeForPastValue(dataPoint.Cycle, _startDate, out DateTime startTimePast, out DateTime endTimePast);
                    var today = DateTime.Now;
                    // Live mode holds only in the all-datapoints view while the current time falls
                    // inside the window. It switches to the localized Current and Past labels and
                    // a wider past search.
                    var isToday = !IsDateViewVisible && IsDatapointToggleSelected && today >= _startDate && today < _endDate;
                    if (dataPoint.Values != null && dataPoint.Values.Count > 0)
                    {
                        var currentData = dataPoint.Values
                        .Where(x => x.Timestamp >= DateTimeConvertor.FromDateTime(_startDate, true) && x.Timestamp < DateTimeConvertor.FromDateTime(_endDate, true)).ToList();
                        if (currentData.Any())
                        {
                            // Sorted newest first so the latest entry in the window wins.
                            currentData = currentData.OrderByDescending(x => x.Timestamp).ToList();
                            dataPoint.CurrentValue = DataEntryHelper.FormatNumber(currentData.FirstOrDefault().Value);
                        }
                        if (isToday)
                        {
                            dataPoint.CurrentValueLabel = LocalizationResourceManager.Instance["CurrentLabel"];

                        }
                        else
                        {
                            dataPoint.CurrentValueLabel = GetCurrentPastLabel(_startDate, dataPoint.CycleId);
                        }
                        if (isToday)
                        {
                            dataPoint.PastValueLabel = LocalizationResourceManager.Instance["PastLabel"];
                            // In live mode the past value is the latest entry anywhere before the
                            // window start, not only in the previous period.
                            currentData = dataPoint.Values.Where(x => x.Timestamp < DateTimeConvertor.FromDateTime(_startDate, true)).ToList();
                        }
                        else
                        {
                            // Otherwise the past value is the latest entry in the previous period
                            // computed by GetStartAndEndTimeForPastValue.
                            currentData = dataPoint.Values
                         .Where(x => x.Timestamp >= DateTimeConvertor.FromDateTime(startTimePast, true) && x.Timestamp < DateTimeConvertor.FromDateTime(endTimePast, true)).ToList();
                            dataPoint.PastValueLabel = GetCurrentPastLabel(startTimePast, dataPoint.CycleId);
                        }
                        if (currentData.Any())
                        {
                            currentData = currentData.OrderByDescending(x => x.Timestamp).ToList();
                            dataPoint.PastValue = DataEntryHelper.FormatNumber(currentData.FirstOrDefault().Value);
                        }

                    }
                    else if (isToday)
                    {
                        dataPoint.CurrentValueLabel = LocalizationResourceManager.Instance["CurrentLabel"];
                        dataPoint.PastValueLabel = LocalizationResourceManager.Instance["PastLabel"];
                    }
                    else
                    {
                        dataPoint.CurrentValueLabel = GetCurrentPastLabel(_startDate, dataPoint.CycleId);
                        dataPoint.PastValueLabel = GetCurrentPastLabel(startTimePast, dataPoint.CycleId);
                    }
                }
            }
            return matrixInfo;
        }

        /// <summary>
        /// Labels a period with a date derived from it. Daily gives the following day, and weekly
        /// gives the Monday-based week start plus seven days. Monthly gives the first of the month
        /// up to the 15th and the first of the next month after that, so the 20th gives next
        /// month's first. Any other cycle gives the date itself.
        /// </summary>
        private string GetCurrentPastLabel(DateTime selectedDate, long cycleId)
        {
            string lblDate;
            if (cycleId == (int)Cycle.Cycle_1_day)
            {
                var date = selectedDate.Date;
                lblDate = date.AddDays(1).ToString("d", _currentCulture);
            }
            else if (cycleId == (int)Cycle.Cycle_1_week)
            {
                var date = DateTimeConvertor.StartOfWeek(selectedDate, DayOfWeek.Monday);
                lblDate = date.AddDays(7).ToString("d", _currentCulture);
            }
            else if (cycleId == (int)Cycle.Cycle_1_month)
            {
                DateTime date = new DateTime(selectedDate.Year, selectedDate.Month, 1);
                if (selectedDate.Day > 15)
                {
                    date = date.AddMonths(1);
                    lblDate = date.ToString("d", _currentCulture);
                }
                else
                {
                    lblDate = date.ToString("d", _currentCulture);
                }
            }
            else
            {
                lblDate = selectedDate.ToString("d", _currentCulture);
            }
            return lblDate;
        }

        /// <summary>
        /// Compares the cycle name with the helper's names for week and month. Those give the seven
        /// days or one month before currentDate, and anything else gives the day before. The end is
        /// always currentDate, so the past window meets the current one.
        /// </summary>
        private void GetStartAndEndTimeForPastValue(string cycle, DateTime currentDate, out DateTime startTimePast, out DateTime endTimePast)
        {
            startTimePast = currentDate.AddDays(-1);
            endTimePast = currentDate;
            if (cycle == DataEntryHelper.GetCycleName(Cycle.Cycle_1_week.ToString()))
            {
                var date = currentDate.AddDays(-7);
                startTimePast = date;
                endTimePast = currentDate;
            }
            else if (cycle == DataEntryHelper.GetCycleName(Cycle.Cycle_1_month.ToString()))
            {
                var date = currentDate.AddMonths(-1);
                startTimePast = date;
                endTimePast = currentDate;
            }
        }

        /// <summary>
        /// Shows every datapoint with values for the period around now, because the selected date
        /// is cleared. It is skipped on error because _matrixData is not built then.
        /// </summary>
        private void OnDataPointViewClicked()
        {
            IsDatapointToggleSelected = true;
            IsDateViewVisible = false;
            _selectedDateForEntry = null;
            if (!ShowError)
            {
                // Full list first so the window's cycle is read from a real datapoint.
                DataPointInfoList = _matrixData.Data;
                SelectedQuickLink.MatrixDetails = PopulateCurrentAndPastValue(_matrixData);
                SelectedQuickLink.IsSynced = SelectedQuickLink.MatrixDetails.IsSynced;
                DataPointInfoList = SelectedQuickLink.MatrixDetails.Data;
                SetViewTogglerActions(TogglerViewAction.Datapoint);
            }
        }

        /// <summary>
        /// Starts from the selected period's timestamp, or now, with a default one-day window. When
        /// DataPointInfoList has items, DataEntryHelper.GetDatesBasedOnCycleForTrend replaces the
        /// window using the first item's cycle. Both bounds are converted back to local time.
        /// </summary>
        private void SetStartEndDatesBasedOnCycle()
        {
            DateTime dateTime = DateTime.Now;
            if (_selectedDateForEntry != null)
            {
                dateTime = _selectedDateForEntry.Value;
            }

            long timeStampStart = DateTimeConvertor.FromDateTime(dateTime, true);
            long timeStampEnd = DateTimeConvertor.FromDateTime(dateTime.AddDays(1), true);
            if (DataPointInfoList != null && DataPointInfoList.Any())
            {
                DataEntryHelper.GetDatesBasedOnCycleForTrend(dateTime, DataPointInfoList.FirstOrDefault().CycleId, out timeStampStart, out timeStampEnd);
            }
            _startDate = DateTimeConvertor.ToDateTime(timeStampStart, DateTimeKind.Local);
            _endDate = DateTimeConvertor.ToDateTime(timeStampEnd, DateTimeKind.Local);
        }

        /// <summary>
        /// Clearing the datapoint toggle makes back, pressed from a pending list opened from these
        /// rows, return here.
        /// </summary>
        private void OnDateViewClicked()
        {
            IsSearchBarVisible = false;
            IsDatapointToggleSelected = false;
            IsDateViewVisible = true;
            SetViewTogglerActions(TogglerViewAction.Date);
        }

        private void OnDateColumnClicked()
        {
            // Arrow 0 means oldest first; each click flips the TimeStamp order and the arrow
            // together.
            if (RotateDateColumnArrow == 0)
            {
                RotateDateColumnArrow = 180;
                DateViewData = DateViewData?.OrderByDescending(p => p.TimeStamp).ToList();
            }
            else
            {
                RotateDateColumnArrow = 0;
                DateViewData = DateViewData?.OrderBy(p => p.TimeStamp).ToList();
            }
        }

        private void OnDatapointColumnClicked()
        {
            // Guarded because DataPointInfoList stays unset when the load failed. The first click,
            // with the arrow at 0, sorts by Name descending.
            if (!ShowError)
            {
                if (RotateDatapointColumnArrow == 0)
                {
                    RotateDatapointColumnArrow = 180;
                    DataPointInfoList = DataPointInfoList.OrderByDescending(p => p.Name).ToList();
                }
                else
                {
                    RotateDatapointColumnArrow = 0;
                    DataPointInfoList = DataPointInfoList.OrderBy(p => p.Name).ToList();
                }
            }
        }

        private void OnStatusColumnClicked()
        {
            if (!ShowError)
            {
                // From arrow 0, the next click sorts unsynced items (false) first; the other state
                // puts synced items first.
                if (RotateStatusColumnArrow == 0)
                {
                    RotateStatusColumnArrow = 180;
                    DataPointInfoList = DataPointInfoList.OrderBy(p => p.IsSynced).ToList();
                }
                else
                {
                    RotateStatusColumnArrow = 0;
                    DataPointInfoList = DataPointInfoList.OrderByDescending(p => p.IsSynced).ToList();
                }
            }
        }

        /// <summary>
        /// None and Datapoint give the same colours and icons, highlighting the datapoint button,
        /// but only Datapoint (the default branch) sets IsDatapointToggleSelected. Date swaps
        /// colours and icons. A resource key that is not found leaves that background null.
        /// </summary>
        private void SetViewTogglerActions(TogglerViewAction togglerViewAction = TogglerViewAction.None)
        {
            switch (togglerViewAction)
            {
                case TogglerViewAction.None:
                    {
                        Application.Current.Resources.TryGetValue("QuaternaryColor", out object quaternaryColor);
                        Application.Current.Resources.TryGetValue("PrimaryColor", out object primaryColor);
                        DateViewButtonBg = quaternaryColor;
                        DatapointViewButtonBg = primaryColor;
                        DateIcon = "clock_green";
                        DatapointIcon = "share_white";
                    }
                    break;
                case TogglerViewAction.Date:
                    {
                        Application.Current.Resources.TryGetValue("PrimaryColor", out object primaryColor);
                        Application.Current.Resources.TryGetValue("QuaternaryColor", out object quaternaryColor);
                        DateViewButtonBg = primaryColor;
                        DatapointViewButtonBg = quaternaryColor;
                        DateIcon = "clock_white";
                        DatapointIcon = "share_green";
                    }
                    break;
                default:
                    {
                        Application.Current.Resources.TryGetValue("QuaternaryColor", out object quaternaryColor);
                        Application.Current.Resources.TryGetValue("PrimaryColor", out object primaryColor);
                        DateViewButtonBg = quaternaryColor;
                        DatapointViewButtonBg = primaryColor;
                        DateIcon = "clock_green";
                        DatapointIcon = "share_white";
                        IsDatapointToggleSelected = true;
                    }
                    break;
            }
        }

        private void OnLanguageChange()
        {
            // Recomputes labels on the shared model so the bound items pick up the new localized
            // Current and Past text. Dates still use the culture captured at construction.
            PopulateCurrentAndPastValue(_matrixData);
            ErrorMessage = AppResources.NoDatapointsErrorMsg;
        }

        /// <summary>
        /// Marks the quick link and every datapoint as synced. It then rebuilds the shown list with
        /// the same view filter as InitializeData and resets the search source.
        /// </summary>
        private void OnUpdateSyncStatus()
        {
            Console.WriteLine("OnUpdateSyncStatus Started");
            SelectedQuickLink.IsSynced = true;
            App.IsDataSynced = true;
            IsDataSyncPending = false;
            SelectedQuickLink.MatrixDetails.Data.ForEach((x) => x.IsSynced = true);
            DataPointInfoList = IsDatapointToggleSelected ? SelectedQuickLink.MatrixDetails.Data : SelectedQuickLink.MatrixDetails.Data.Where(x => x.CurrentValue == null).ToList();
            _dataPointInfoListSource = SelectedQuickLink.MatrixDetails.Data;
            Console.WriteLine("OnUpdateSyncStatus Completed");
        }

        private async void ShowSessionExpired()
        {
            // Flags the session as ended before opening the expired-session screen.
            App.IsSessionLive = false;
            await NavigationService.NavigateToAsync<SessionExpiredViewModel>(null);
        }
    }
}
