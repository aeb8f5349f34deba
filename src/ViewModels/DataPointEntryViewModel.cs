using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Microcharts;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials;
using Xamarin.Forms;

using CyreRo.Helpers;
using CyreRo.Languages;
using CyreRo.Models;
using CyreRo.ServiceModels;
using CyreRo.Services;

namespace CyreRo.ViewModels
{
    /// <summary>
    /// Data entry for one meter: the value tab takes a counter reading, the trend tab shows the
    /// last 12 periods as tables and charts, the details tab shows the meter.
    /// </summary>
    public class DataPointEntryViewModel : ViewModelBase
    {
        #region MEMBER VARIABLES
        private DatapointInfo _datapointInfo;
        private List<DateModel> _dateViewData;
        private double? _counterValue;
        private double? _consumptionValue;
        private string _errorMessageKey;
        private bool _isCounterTableSelected = true;
        private List<TableDataSourceModel> _counterDataSource;
        private List<TableDataSourceModel> _interpolatedDataSource;

        private int _selectedTabIndex;
        private string _currentCounterValueString;
        private int _counterCursorPosition;
        private string _currentConsumptionValueString;
        private bool _showWarning;
        private bool _showWarningError;
        private string _warningMessage;
        private DateTime _minDate;
        private DateTime _maxDate = DateTime.Today;
        private DateTime _currentAcquisitionDate = DateTime.Today;
        private TimeSpan _currentAcquisitionTime;
        private bool _isDateEnabled;
        private bool _showSave;
        private string _errorMessage;
        private bool _showError;

        private string _unit;
        private double? _lowerLimit;
        private double? _upperLimit;
        private bool _displayLowerLimit;
        private bool _displayUpperLimit;
        private DateTime _startDate;
        private DateTime _endDate;
        private Style _counterTabStyle;
        private Style _interpolateTabStyle;
        private List<TableDataSourceModel> _currentTabDataSource;
        private Chart _barChartGraph;
        private Chart _lineChartGraph;
        private Chart _barchartPlaceholder;
        private Chart _lineChartUpper;
        private Chart _lineChartLower;
        private Chart _pointChart;
        private int _chartWidth;
        private int _placeHolderChartWidth;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// The meter; the details tab binds it.
        /// </summary>
        public DatapointInfo DatapointInfo
        {
            get => _datapointInfo;
            set
            {
                _datapointInfo = value;
                RaisePropertyChanged(() => DatapointInfo);
            }
        }

        /// <summary>
        /// 0 value, 1 trend, 2 details. DataPointEntryView handles rotation only on the trend tab.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                _selectedTabIndex = value;
                RaisePropertyChanged(() => SelectedTabIndex);
                MessagingCenter.Send(this, "IsTrendTab", _selectedTabIndex == 1);
            }
        }

        public string CurrentCounterValueString
        {
            get => _currentCounterValueString;
            set
            {
                _currentCounterValueString = value;
                RaisePropertyChanged(() => CurrentCounterValueString);
            }
        }

        public int CounterCursorPosition
        {
            get => _counterCursorPosition;
            set
            {
                _counterCursorPosition = value;
                RaisePropertyChanged(() => CounterCursorPosition);
            }
        }

        public string CurrentConsumptionValueString
        {
            get => _currentConsumptionValueString;
            set
            {
                _currentConsumptionValueString = value;
                RaisePropertyChanged(() => CurrentConsumptionValueString);
            }
        }

        public bool ShowWarning
        {
            get => _showWarning;
            set
            {
                _showWarning = value;
                RaisePropertyChanged(() => ShowWarning);
            }
        }

        public bool ShowWarningError
        {
            get => _showWarningError;
            set
            {
                _showWarningError = value;
                RaisePropertyChanged(() => ShowWarningError);
            }
        }

        public string WarningMessage
        {
            get => _warningMessage;
            set
            {
                _warningMessage = value;
                RaisePropertyChanged(() => WarningMessage);
            }
        }

        public DateTime MinDate
        {
            get => _minDate;
            set
            {
                _minDate = value;
                RaisePropertyChanged(() => MinDate);
            }
        }

        public DateTime MaxDate
        {
            get => _maxDate;
            set
            {
                _maxDate = value;
                RaisePropertyChanged(() => MaxDate);
            }
        }

        /// <summary>
        /// The date part of the acquisition time; the consumption follows it.
        /// </summary>
        public DateTime CurrentAcquisitionDate
        {
            get => _currentAcquisitionDate;
            set
            {
                _currentAcquisitionDate = value;
                RaisePropertyChanged(() => CurrentAcquisitionDate);
                UpdateConsumption();
            }
        }

        /// <summary>
        /// The time part of the acquisition time; the consumption follows it.
        /// </summary>
        public TimeSpan CurrentAcquisitionTime
        {
            get => _currentAcquisitionTime;
            set
            {
                _currentAcquisitionTime = value;
                RaisePropertyChanged(() => CurrentAcquisitionTime);
                UpdateConsumption();
            }
        }

        public bool IsDateEnabled
        {
            get => _isDateEnabled;
            set
            {
                _isDateEnabled = value;
                RaisePropertyChanged(() => IsDateEnabled);
            }
        }

        public bool ShowSave
        {
            get => _showSave;
            set
            {
                _showSave = value;
                RaisePropertyChanged(() => ShowSave);
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        public bool ShowError
        {
            get => _showError;
            set
            {
                _showError = value;
                RaisePropertyChanged(() => ShowError);
            }
        }

        public string Unit
        {
            get => _unit;
            set
            {
                _unit = value;
                RaisePropertyChanged(() => Unit);
            }
        }

        public double? LowerLimit
        {
            get => _lowerLimit;
            set
            {
                _lowerLimit = value;
                RaisePropertyChanged(() => LowerLimit);
            }
        }

        public double? UpperLimit
        {
            get => _upperLimit;
            set
            {
                _upperLimit = value;
                RaisePropertyChanged(() => UpperLimit);
            }
        }

        public bool DisplayLowerLimit
        {
            get => _displayLowerLimit;
            set
            {
                _displayLowerLimit = value;
                RaisePropertyChanged(() => DisplayLowerLimit);
            }
        }

        public bool DisplayUpperLimit
        {
            get => _displayUpperLimit;
            set
            {
                _displayUpperLimit = value;
                RaisePropertyChanged(() => DisplayUpperLimit);
            }
        }

        /// <summary>
        /// The oldest period of the trend tables.
        /// </summary>
        public DateTime StartDate
        {
            get => _startDate;
            set
            {
                _startDate = value;
                RaisePropertyChanged(() => StartDate);
            }
        }

        /// <summary>
        /// The newest period of the trend tables.
        /// </summary>
        public DateTime EndDate
        {
            get => _endDate;
            set
            {
                _endDate = value;
                RaisePropertyChanged(() => EndDate);
            }
        }

        public Style CounterTabStyle
        {
            get => _counterTabStyle;
            set
            {
                _counterTabStyle = value;
                RaisePropertyChanged(() => CounterTabStyle);
            }
        }

        public Style InterpolateTabStyle
        {
            get => _interpolateTabStyle;
            set
            {
                _interpolateTabStyle = value;
                RaisePropertyChanged(() => InterpolateTabStyle);
            }
        }

        /// <summary>
        /// The rows of the selected trend table, newest first.
        /// </summary>
        public List<TableDataSourceModel> CurrentTabDataSource
        {
            get => _currentTabDataSource;
            set
            {
                _currentTabDataSource = value;
                RaisePropertyChanged(() => CurrentTabDataSource);
            }
        }

        public Chart BarChartGraph
        {
            get => _barChartGraph;
            set
            {
                _barChartGraph = value;
                RaisePropertyChanged(() => BarChartGraph);
            }
        }

        public Chart LineChartGraph
        {
            get => _lineChartGraph;
            set
            {
                _lineChartGraph = value;
                RaisePropertyChanged(() => LineChartGraph);
            }
        }

        public Chart BarchartPlaceholder
        {
            get => _barchartPlaceholder;
            set
            {
                _barchartPlaceholder = value;
                RaisePropertyChanged(() => BarchartPlaceholder);
            }
        }

        public Chart LineChartUpper
        {
            get => _lineChartUpper;
            set
            {
                _lineChartUpper = value;
                RaisePropertyChanged(() => LineChartUpper);
            }
        }

        public Chart LineChartLower
        {
            get => _lineChartLower;
            set
            {
                _lineChartLower = value;
                RaisePropertyChanged(() => LineChartLower);
            }
        }

        public Chart PointChart
        {
            get => _pointChart;
            set
            {
                _pointChart = value;
                RaisePropertyChanged(() => PointChart);
            }
        }

        public int ChartWidth
        {
            get => _chartWidth;
            set
            {
                _chartWidth = value;
                RaisePropertyChanged(() => ChartWidth);
            }
        }

        public int PlaceHolderChartWidth
        {
            get => _placeHolderChartWidth;
            set
            {
                _placeHolderChartWidth = value;
                RaisePropertyChanged(() => PlaceHolderChartWidth);
            }
        }

        public ICommand CounterTextCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand CounterCommand { get; set; }
        public ICommand InterpolateCommand { get; set; }
        public ICommand TableCellCommand { get; set; }

        /// <summary>
        /// CurrentAcquisitionDate's date plus CurrentAcquisitionTime.
        /// </summary>
        private DateTime AcquisitionTime => CurrentAcquisitionDate.Date + CurrentAcquisitionTime;
        #endregion

        #region CONSTRUCTORS
        public DataPointEntryViewModel()
        {
            IsBackButtonVisible = true;
            IsDateEnabled = true;
            CounterTextCommand = new Command<Entry>(OnCounterTextChanged);
            SaveCommand = new Command(OnSaveClicked);
            CounterCommand = new Command(() => OnTableSelected(true));
            InterpolateCommand = new Command(() => OnTableSelected(false));
            TableCellCommand = new Command<TableDataSourceModel>(OnTableCellClicked);
        }
        #endregion

        #region OVERRIDE METHODS
        /// <summary>
        /// Runs before InitializeAsync, since NavigationService pushes the page first.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Subscribe<LocalizationResourceManager>(this, "toggle_lang", (sender) =>
            {
                OnLanguageChange();
            }, null);
            MessagingCenter.Subscribe<MobileService>(this, "update_sync_status", (sender) =>
            {
                App.IsDataSynced = true;
                IsDataSyncPending = false;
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
        /// Expects a DataPointNavigationDataModel. DataEntryHelper's lookups read its static
        /// DatapointInfo, so it is set to this meter first.
        /// </summary>
        public override Task InitializeAsync(object navigationData)
        {
            var navigationDataModel = navigationData as DataPointNavigationDataModel;
            DatapointInfo = navigationDataModel.DataPointInfo;
            DataEntryHelper.DatapointInfo = DatapointInfo;
            _dateViewData = navigationDataModel.DateViewData;

            Title = DatapointInfo.Name;
            Unit = DatapointInfo.Unit;
            LowerLimit = DatapointInfo.Plausibility?.Lowerlimit;
            UpperLimit = DatapointInfo.Plausibility?.UpperLimit;
            DisplayLowerLimit = LowerLimit != null;
            DisplayUpperLimit = UpperLimit != null;

            // No reading before the install date (1970 without a counter), none in the future.
            MinDate = DateTimeConvertor.ToDateTime(DatapointInfo.Counter?.InstallDate ?? 0L, DateTimeKind.Local).Date;
            MaxDate = DateTime.Today;
            SetAcquisitionPeriod(navigationDataModel.SelectedDateForEntry ?? DateTime.Now);

            PopulateTrendData();
            OnTableSelected(true);
            return base.InitializeAsync(navigationData);
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Starts the value tab on the period of date (not later than now). A period that already
        /// holds a reading shows it at its own time.
        /// </summary>
        private void SetAcquisitionPeriod(DateTime date)
        {
            var acquisitionTime = date > DateTime.Now ? DateTime.Now : date;
            DataEntryHelper.GetDatesBasedOnCycleForTrend(acquisitionTime, DatapointInfo.CycleId, out long startTime, out long endTime);
            var currentEntry = DataEntryHelper.GetCurrentEntryCounter(startTime, endTime);
            if (currentEntry != null)
            {
                acquisitionTime = DateTimeConvertor.ToDateTime(currentEntry.Timestamp, DateTimeKind.Local);
            }

            CurrentAcquisitionDate = acquisitionTime.Date;
            CurrentAcquisitionTime = new TimeSpan(acquisitionTime.Hour, acquisitionTime.Minute, 0);
            CurrentCounterValueString = currentEntry != null ? DataEntryHelper.FormatNumber(currentEntry.Value) : string.Empty;
            CounterCursorPosition = CurrentCounterValueString.Length;
            UpdateConsumption();
        }

        /// <summary>
        /// Parses the reading in the current culture and shows its consumption since the previous
        /// reading (the install value when there is none); a reading below the previous one is a
        /// rollover of the counter's range. No number: no consumption and no Save.
        /// </summary>
        private void UpdateConsumption()
        {
            // The pickers' bindings can set the date and time before InitializeAsync.
            if (DatapointInfo == null)
            {
                return;
            }

            _counterValue = null;
            _consumptionValue = null;
            if (double.TryParse(CurrentCounterValueString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out double counterValue))
            {
                _counterValue = counterValue;
                var previousCounter = DataEntryHelper.GetPrevCounterValue(DatapointInfo, AcquisitionTime, out _);
                _consumptionValue = counterValue < previousCounter
                    ? DataEntryHelper.CalculateCounterConsumptionValue(previousCounter, counterValue, DatapointInfo.Counter)
                    : DataEntryHelper.CalculateCounterConsumptionValue(previousCounter, counterValue, DatapointInfo.Counter?.Constant ?? 1);
            }
            CurrentConsumptionValueString = DataEntryHelper.FormatNumber(_consumptionValue);
            ShowSave = _consumptionValue != null;
            UpdateWarning();
        }

        /// <summary>
        /// Warns when the consumption lies outside the meter's plausibility limits.
        /// </summary>
        private void UpdateWarning()
        {
            string warningMessage = string.Empty;
            ShowWarning = ShowWarningError = _consumptionValue != null
                && DataEntryHelper.CheckForWarning(_consumptionValue.Value, DatapointInfo.Plausibility, out warningMessage);
            WarningMessage = warningMessage;
        }

        /// <summary>
        /// The four readings of the typed value: the entry and its consumption at the acquisition
        /// time, and the counter interpolated to the period date with that period's consumption.
        /// </summary>
        private AcquisitionData PrepareAcquisitionData(DateTime acquisitionTime)
        {
            var acquisitionTimestamp = DateTimeConvertor.FromDateTime(acquisitionTime, true);
            var installTimestamp = DatapointInfo.Counter?.InstallDate ?? 0L;
            var previousCounter = DataEntryHelper.GetPrevCounterValue(DatapointInfo, acquisitionTime, out _);
            // The same reading GetPrevCounterValue took; with none, the install value at the
            // install date.
            var previousReading = DataEntryHelper.GetCurrentEntryCounter(installTimestamp, acquisitionTimestamp);
            var previousTime = DateTimeConvertor.ToDateTime(previousReading?.Timestamp ?? installTimestamp, DateTimeKind.Local);

            var periodDate = GetPeriodDate(acquisitionTime);
            // Interpolated, never projected past the reading: a period date still ahead takes the
            // reading itself, so a later period's counter can't fall below it.
            DataEntryHelper.CalculateInterpolationValue(acquisitionTime, periodDate < acquisitionTime ? periodDate : acquisitionTime, previousTime, _counterValue.Value, previousCounter, DatapointInfo.Counter, out double periodCounter);
            // Without an earlier interpolated counter the period's consumption runs from the
            // previous reading.
            var previousPeriodCounter = DataEntryHelper.GetPrevInterpolatedCounter(periodDate)?.Value ?? previousCounter;
            var periodTimestamp = DateTimeConvertor.FromDateTime(periodDate, true);

            return new AcquisitionData
            {
                DatapointId = DatapointInfo.ID,
                EntryCountValue = _counterValue.Value,
                EntryCountTimestamp = acquisitionTimestamp,
                EntryValue = _consumptionValue.Value,
                EntryValueTimestamp = acquisitionTimestamp,
                CountValue = periodCounter,
                CountValueTimestamp = periodTimestamp,
                // A falling period counter ran over the counter's range, as in UpdateConsumption.
                Value = periodCounter < previousPeriodCounter
                    ? DataEntryHelper.CalculateCounterConsumptionValue(previousPeriodCounter, periodCounter, DatapointInfo.Counter)
                    : DataEntryHelper.CalculateConsumption(periodCounter, previousPeriodCounter, DatapointInfo.Counter?.Constant),
                ValueTimestamp = periodTimestamp
            };
        }

        /// <summary>
        /// The date (as the date view lists it) of the period holding acquisitionTime; each
        /// period's TimeStamp lies inside it. Older than the listed periods: the acquisition day.
        /// </summary>
        private DateTime GetPeriodDate(DateTime acquisitionTime)
        {
            DataEntryHelper.GetDatesBasedOnCycleForTrend(acquisitionTime, DatapointInfo.CycleId, out long startTime, out long endTime);
            var period = _dateViewData.FirstOrDefault(p => DateTimeConvertor.FromDateTime(p.TimeStamp, true) >= startTime
                                                        && DateTimeConvertor.FromDateTime(p.TimeStamp, true) < endTime);
            return period?.Date ?? acquisitionTime.Date;
        }

        /// <summary>
        /// Adds the saved readings to the meter, so both tabs and (through App.DemoData or the
        /// reload) the data points page show them.
        /// </summary>
        private void AddReadings(AcquisitionData data, bool isSynced)
        {
            AddReading(DatapointInfo.EntryCountValues, DatapointValueType.EntryCountValues, data.EntryCountTimestamp, data.EntryCountValue, isSynced);
            AddReading(DatapointInfo.EntryValues, DatapointValueType.EntryValues, data.EntryValueTimestamp, data.EntryValue, isSynced);
            AddReading(DatapointInfo.CountValues, DatapointValueType.CountValues, data.CountValueTimestamp, data.CountValue, isSynced);
            AddReading(DatapointInfo.Values, DatapointValueType.Values, data.ValueTimestamp, data.Value, isSynced);
        }

        /// <summary>
        /// As on the server, a reading with the same timestamp replaces the earlier one.
        /// </summary>
        private void AddReading(List<DatapointValue> values, DatapointValueType type, long timestamp, double value, bool isSynced)
        {
            values.RemoveAll(x => x.Timestamp == timestamp);
            values.Add(new DatapointValue
            {
                DatapointId = DatapointInfo.ID,
                Type = type,
                Timestamp = timestamp,
                Value = value,
                IsSynced = isSynced
            });
        }

        /// <summary>
        /// Builds both trend tables over the last 12 periods, newest first: the reading entered in
        /// each period with its consumption, and the interpolated counter and consumption on each
        /// period date.
        /// </summary>
        private void PopulateTrendData()
        {
            var periods = _dateViewData.OrderByDescending(p => p.TimeStamp).Take(12).ToList();
            _counterDataSource = new List<TableDataSourceModel>();
            _interpolatedDataSource = new List<TableDataSourceModel>();
            for (int index = 0; index < periods.Count; index++)
            {
                var period = periods[index];
                DataEntryHelper.GetDatesBasedOnCycleForTrend(period.TimeStamp, DatapointInfo.CycleId, out long startTime, out long endTime);
                var entry = DataEntryHelper.GetCurrentEntryCounter(startTime, endTime);
                _counterDataSource.Add(new TableDataSourceModel
                {
                    Index = index,
                    Date = period.Date.ToString("d", CultureInfo.CurrentCulture),
                    TimeStamp = period.TimeStamp,
                    CounterValue = entry?.Value,
                    ConsumptionValue = entry != null ? DataEntryHelper.GetCurrentEntryConsumption(entry.Timestamp)?.Value : null
                });
                _interpolatedDataSource.Add(new TableDataSourceModel
                {
                    Index = index,
                    Date = period.Date.ToString("d", CultureInfo.CurrentCulture),
                    TimeStamp = period.TimeStamp,
                    CounterValue = DataEntryHelper.GetInterpolatedCounter(period.Date)?.Value,
                    ConsumptionValue = DataEntryHelper.GetInterpolatedConsumption(period.Date)?.Value
                });
            }
            StartDate = periods.Last().Date;
            EndDate = periods.First().Date;
        }

        /// <summary>
        /// Builds the charts of the selected table with ChartHelper and tells the views, which read
        /// them from their binding context.
        /// </summary>
        private void GenerateCharts()
        {
            ChartHelper.ClearCounterAndConsumptionChartEntries();
            ChartHelper.ClearLimitChartEntries();
            ChartHelper.UpperLimit = UpperLimit;
            ChartHelper.LowerLimit = LowerLimit;
            ChartHelper.PrepareCounterAndConsumptionChartEntries(CurrentTabDataSource);
            ChartHelper.PrepareChartEntriesForUpperLowerLimit();
            ChartHelper.GenerateCounterAndConsumptionChart(out Chart barChart, out Chart lineChart, out Chart barChartPlaceholder, out int chartWidth, out int placeHolderChartWidth);
            ChartHelper.GenerateUpperAndLowerLimitChart(out Chart lowerLimitChart, out Chart upperLimitChart, out Chart pointChart);

            BarChartGraph = barChart;
            LineChartGraph = lineChart;
            BarchartPlaceholder = barChartPlaceholder;
            LineChartLower = lowerLimitChart;
            LineChartUpper = upperLimitChart;
            PointChart = pointChart;
            ChartWidth = chartWidth;
            PlaceHolderChartWidth = placeHolderChartWidth;
            MessagingCenter.Send(this, "Chart", _isCounterTableSelected ? "Counter" : "Interpolated");
        }

        private async void ShowSessionExpired()
        {
            App.IsSessionLive = false;
            await NavigationService.NavigateToAsync<SessionExpiredViewModel>();
        }

        private void SetErrorMessage(string key)
        {
            _errorMessageKey = key;
            ErrorMessage = LocalizationResourceManager.Instance[key];
            ShowError = true;
        }
        #endregion

        #region EVENT HANDLERS
        /// <summary>
        /// TextChanged of the counter entry; the binding may not have passed the text on yet.
        /// </summary>
        private void OnCounterTextChanged(Entry entry)
        {
            CurrentCounterValueString = entry.Text;
            UpdateConsumption();
        }

        /// <summary>
        /// Refuses a reading before the install date; otherwise saves it into the demo data
        /// (demo mode) or through MobileService (server, or the local database when offline).
        /// </summary>
        private async void OnSaveClicked()
        {
            if (!ShowSave)
            {
                return;
            }
            ShowError = false;
            _errorMessageKey = null;
            var acquisitionTime = AcquisitionTime;
            if (!DataEntryHelper.CheckForInstallationDate(acquisitionTime, DatapointInfo.Counter))
            {
                SetErrorMessage(ResourceKeyConstant.InstallationDateError);
                return;
            }

            var acquisitionData = PrepareAcquisitionData(acquisitionTime);
            if (Preferences.Get(PreferenceKeyConstant.DemomodeKeyName, "0") == "1")
            {
                // This DatapointInfo is the one held in App.DemoData; nothing is sent or stored.
                AddReadings(acquisitionData, true);
            }
            else
            {
                LoggerService.Log(LogLevel.Information, "SaveAcquisitionData Started");
                IsBusy = true;
                IsDateEnabled = false;
                var response = await MobileService.SaveAcquisitionDataAsync(acquisitionData);
                IsBusy = false;
                IsDateEnabled = true;
                LoggerService.Log(LogLevel.Information, $"SaveAcquisitionData Completed: {response.Code}");

                // Checked first: a refused token comes back as saved to the local database.
                if (response.Message == ServiceConstant.SessionExpiredMessage)
                {
                    ShowSessionExpired();
                    return;
                }
                if (response.Code != ServiceResponseCode.Success && response.Code != ServiceResponseCode.SuccessSavedToLocal)
                {
                    ErrorMessage = response.Message;
                    ShowError = true;
                    return;
                }

                AddReadings(acquisitionData, response.Code == ServiceResponseCode.Success);
                // The data points page reloads from the local database.
                App.GetFreshData = true;
                if (response.Code == ServiceResponseCode.SuccessSavedToLocal)
                {
                    App.IsDataSynced = false;
                    IsDataSyncPending = true;
                }
            }

            PopulateTrendData();
            OnTableSelected(_isCounterTableSelected);
        }

        /// <summary>
        /// Shows the counter (true) or the interpolated table, swaps the button styles and rebuilds
        /// the charts.
        /// </summary>
        private void OnTableSelected(bool isCounterTable)
        {
            _isCounterTableSelected = isCounterTable;
            var selectedStyle = (Style)Application.Current.Resources["Style_Button_TrendTab_Selected"];
            var style = (Style)Application.Current.Resources["Style_Button_TrendTab"];
            CounterTabStyle = isCounterTable ? selectedStyle : style;
            InterpolateTabStyle = isCounterTable ? style : selectedStyle;
            CurrentTabDataSource = isCounterTable ? _counterDataSource : _interpolatedDataSource;
            GenerateCharts();
        }

        /// <summary>
        /// Opens the value tab on the tapped row's period.
        /// </summary>
        private void OnTableCellClicked(TableDataSourceModel tableDataSourceModel)
        {
            ShowError = false;
            SetAcquisitionPeriod(tableDataSourceModel.TimeStamp);
            SelectedTabIndex = 0;
        }

        /// <summary>
        /// Reads the warning and the error message again in the new language; a message from the
        /// server stays as it came.
        /// </summary>
        private void OnLanguageChange()
        {
            if (DatapointInfo != null)
            {
                UpdateWarning();
            }
            if (_errorMessageKey != null)
            {
                ErrorMessage = LocalizationResourceManager.Instance[_errorMessageKey];
            }
        }
        #endregion
    }
}
