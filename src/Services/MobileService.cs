/*
 * Coordinates login, quick links and acquisition data between a remote web service and a local
 * database, with login and saves falling back to the local store when no connection is reported or
 * the service answers InvalidServiceResponse. Online logins store the user detail locally, and
 * offline logins are checked against it and flag the session as offline. SyncOfflineDataToService
 * pushes pending local values after each successful online save, on the first quick-links request
 * after an online login, and when internet access returns. The UI hears sync outcomes through
 * MessagingCenter messages.
 */
using Microsoft.Extensions.Logging;
using CyreRo.Helpers;
using CyreRo.Languages;
using CyreRo.ServiceModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyreRo.Services
{
    public class MobileService : IMobileService
    {
        readonly ILoggerService _loggerService;
        readonly IEnMPROWebService _enMPROWebService;
        readonly ILocalDbService _localDbService;
        readonly IConnectionService _connectionService;
        /// <summary>
        /// Set after every online login call, whatever code the service returns, and cleared on
        /// every exit from GetQuickLinksAsync, so only the first quick-links request after an
        /// online login takes the sync-and-fetch path.
        /// </summary>
        bool _isFromLogin = false;
        /// <summary>
        /// Shared by every sync run and started or stopped only when App.EnableLogs is set; nothing
        /// here resets it, so the elapsed milliseconds it reports add up across runs.
        /// </summary>
        Stopwatch timer;
        /// <summary>
        /// Path of Time.txt in the local application data folder, the file WriteTimeToText appends
        /// to.
        /// </summary>
        string _textFilePath;
        /// <summary>
        /// True only after LoginOfflineAsync accepts the locally stored user detail; LoginAsync
        /// clears it on each online call, and while it is set the connectivity handler skips
        /// syncing.
        /// </summary>
        bool _isOfflineLogin;

        public MobileService(ILoggerService loggerService, IEnMPROWebService enMPROWebService,
                            ILocalDbService localDbService, IConnectionService connectionService, bool isFromApp = true)
        {
            _loggerService = loggerService;
            _enMPROWebService = enMPROWebService;
            _localDbService = localDbService;
            _connectionService = connectionService;
            // With isFromApp false the instance never subscribes to connectivity changes, so it
            // syncs only when a save or a quick-links request triggers it.
            if (isFromApp)
            {
                Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            }
            timer = new Stopwatch();
            _textFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Time.txt");
        }

        /// <summary>
        /// Returns the service's response unchanged for any code other than Success or
        /// InvalidServiceResponse; Success also stores the user detail for later offline logins,
        /// while InvalidServiceResponse or a missing connection switches to the local credential
        /// check.
        /// </summary>
        public async Task<EnMPROServiceResponse> LoginAsync(LoginModel loginModel)
        {
            _loggerService.Log(LogLevel.Information, $"{MethodBase.GetCurrentMethod()} Started");

            // Created up front so the catch has an object to fill even when the web call throws.
            EnMPROServiceResponse loginResponse = new EnMPROServiceResponse();
            try
            {
                if (_connectionService.IsConnected())
                {
                    loginResponse = await _enMPROWebService.LoginAsync(loginModel).ConfigureAwait(false);
                    // Set before the code is inspected, so even a rejected online login sends the
                    // next GetQuickLinksAsync call down the sync path; the offline flag is dropped
                    // because the server was reached.
                    _isFromLogin = true;
                    _isOfflineLogin = false;
                    if (loginResponse.Code == ServiceResponseCode.Success)
                    {
                        _loggerService.Log(LogLevel.Information, $"{MethodBase.GetCurrentMethod()} Saving UserDetail Started");

                        // Awaited, so the credentials are stored before the login result is returned
                        // and a failure in that save ends in the catch below.
                        await Task.Run(() => _localDbService.SaveUserDetail(loginModel)).ConfigureAwait(false);
                        _loggerService.Log(LogLevel.Information, $"{MethodBase.GetCurrentMethod()} Saving UserDetail Completed");
                    }
                    else if (loginResponse.Code == ServiceResponseCode.InvalidServiceResponse)
                    {
                        // Example: the service answers InvalidServiceResponse, the local check
                        // matches, and the caller gets Success with an empty message while the
                        // offline flag is set.
                        loginResponse = await LoginOfflineAsync(loginModel);
                    }
                }
                else
                {
                    loginResponse = await LoginOfflineAsync(loginModel);
                }
            }
            catch (Exception exception)
            {
                _loggerService.Log(LogLevel.Error, $"Exception : {exception}");
                // Overwrites the code on whichever object the failure left in place: the fresh one
                // when the web call threw, or the server's Success response when saving the user
                // detail failed.
                loginResponse.Code = ServiceResponseCode.Exception;
                loginResponse.Message = LocalizationResourceManager.Instance["LoginException"];
            }

            return loginResponse;
        }

        /// <summary>
        /// Calls the service with no connectivity check; any exception becomes an Exception code
        /// with a localized message instead of propagating.
        /// </summary>
        public async Task<EnMPROServiceResponse> LogoutAsync()
        {
            _loggerService.Log(LogLevel.Information, $"{MethodBase.GetCurrentMethod()} Started");

            EnMPROServiceResponse logoutResponse = new EnMPROServiceResponse();
            try
            {
                logoutResponse = await _enMPROWebService.LogoutAsync().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _loggerService.Log(LogLevel.Error, $"Exception : {exception}");
                logoutResponse.Code = ServiceResponseCode.Exception;
                logoutResponse.Message = LocalizationResourceManager.Instance["LogoutException"];
            }

            return logoutResponse;
        }

        /// <summary>
        /// Any exception from the service call counts as not connected, so callers only ever get
        /// true or false.
        /// </summary>
        public async Task<bool> CheckServerConnectionAsync(ServerSettings serverSettings)
        {
            _loggerService.Log(LogLevel.Information, $"{MethodBase.GetCurrentMethod()} Started");

            bool isConnected = false;
            try
            {
                isConnected = await _enMPROWebService.CheckServerConnectionAsync(serverSettings);
            }
            catch (Exception exception)
            {
                _loggerService.Log(LogLevel.Error, $"Exception : {exception}");
                isConnected = false;
            }
            _loggerService.Log(LogLevel.Information, $"{MethodBase.GetCurrentMethod()} Completed with result as {isConnected}");
            return isConnected;
        }

        public async Task<List<QuickLink>> GetQuickLinksAsync()
        {
            _loggerService.Log(LogLevel.Information, $"{MethodBase.GetCurrentMethod()} Started");

            List<QuickLink> quickLinks;
            try
            {
                // The preference defaults to "0" when absent, so demo mode needs it set to "1";
                // the demo list comes from the local database and no sync is attempted.
                if (Preferences.Get(PreferenceKeyConstant.DemomodeKeyName, "0") == "1")
                {
                    _loggerService.Log(LogLevel.Information, $"Getting QuickLinks from localDB for Demomode");

                    quickLinks = await _localDbService.GetQuickLinksAsync(true);

                    _loggerService.Log(LogLevel.Information, $"QuickLinks returned from localDB for Demomode {quickLinks}");
                    _isFromLogin = false;
                    return quickLinks;
                }

                // Both conditions are required: once the first call after an online login has
                // cleared the flag, later calls read the local copy even while connected.
                if (_connectionService.IsConnected() && _isFromLogin)
                {
                    _loggerService.Log(LogLevel.Information, $"SyncOfflineDataToService started");

                    // The sync result is not checked, so a failed sync does not stop the links
                    // from being fetched.
                    await SyncOfflineDataToService();

                    _loggerService.Log(LogLevel.Information, $"SyncOfflineDataToService done");
                    _loggerService.Log(LogLevel.Information, $"Getting QuickLinks from service");

                    quickLinks = await _enMPROWebService.GetQuickLinksAsync();

                    _loggerService.Log(LogLevel.Information, $"QuickLinks returned from service {quickLinks}");
                    // A null list from the service falls back to the locally stored list instead
                    // of reaching the caller.
                    if (quickLinks != null)
                    {
                        // Awaited, so the list is stored before it is returned and a failed save
                        // ends in the catch below.
                        await Task.Run(() => _localDbService.SaveQuickLinks(quickLinks)).ConfigureAwait(false);
                        _loggerService.Log(LogLevel.Information, $"QuickLinks saved to local DB");
                    }
                    else
                    {
                        quickLinks = await FetchFromLocal();
                    }
                }
                else
                {
                    quickLinks = await FetchFromLocal();
                }
            }
            catch (Exception exception)
            {
                _loggerService.Log(LogLevel.Error, $"Exception : {exception}");
                // Any failure, including a failed local save, hands the caller null rather than a
                // partial list.
                quickLinks = null;
            }
            _isFromLogin = false;
            return quickLinks;
        }

        /// <summary>
        /// Reads only the local database whatever the connection state; unlike the other public
        /// methods it logs a failure and rethrows it rather than folding it into a result.
        /// </summary>
        public async Task<MatrixInfo> GetMatrixInfoAsync(long nodeId)
        {
            _loggerService.Log(LogLevel.Information, $"{MethodBase.GetCurrentMethod()} Started");

            MatrixInfo matrixInfo = null;
            try
            {
                _loggerService.Log(LogLevel.Information, $"Get MatrixInfo from Local DB Started");

                matrixInfo = await _localDbService.GetMatrixInfoAsync(nodeId).ConfigureAwait(false);

                _loggerService.Log(LogLevel.Information, $"Get MatrixInfo from Local DB Completed");
            }
            catch (Exception exception)
            {
                _loggerService.Log(LogLevel.Error, $"Exception : {exception}");
                throw exception;
            }

            return matrixInfo;
        }

        /// <summary>
        /// Outcomes: connected with Success saves locally and then syncs pending data; connected
        /// with InvalidServiceResponse saves through the offline path; connected with any other
        /// code returns that response with nothing saved; not connected saves locally and returns
        /// SuccessSavedToLocal.
        /// </summary>
        public async Task<EnMPROServiceResponse> SaveAcquisitionDataAsync(AcquisitionData data)
        {
            _loggerService.Log(LogLevel.Information, $"{MethodBase.GetCurrentMethod()} Started");

            EnMPROServiceResponse dataResponse = new EnMPROServiceResponse();
            try
            {
                if (_connectionService.IsConnected())
                {
                    _loggerService.Log(LogLevel.Information, $"SaveAcquisitionData to Service Started");

                    dataResponse = await _enMPROWebService.SaveAcquisitionDataAsync(data);

                    _loggerService.Log(LogLevel.Information, $"SaveAcquisitionData to Service Completed{dataResponse?.Code}");

                    if (dataResponse.Code == ServiceResponseCode.Success)
                    {
                        _loggerService.Log(LogLevel.Information, $"SaveAcquisitionData to Local DB Started");

                        // This is the only call passing true as the second argument;
                        // SaveDataToLocal passes false.
                        _localDbService.SaveAcquisitionData(data, true);

                        _loggerService.Log(LogLevel.Information, $"SaveAcquisitionData to Local DB Completed");

                        // Awaits the sync (blocking on it on the main thread would deadlock its
                        // requests); its result replaces the server's Success, so a failed
                        // pending record makes this save report failure too.
                        dataResponse = await SyncOfflineDataToService();

                        _loggerService.Log(LogLevel.Information, $"SyncOfflineDataToService Completed");
                    }
                    else if (dataResponse.Code == ServiceResponseCode.InvalidServiceResponse)
                    {
                        EnMPROServiceResponse response = SaveDataToLocal(data);
                        // Only the code is copied, so the caller sees SuccessSavedToLocal
                        // alongside whatever message the service's response carried.
                        dataResponse.Code = response.Code;
                    }
                }
                else
                {
                    // The whole response is replaced by the one SaveDataToLocal builds.
                    dataResponse = SaveDataToLocal(data);
                }
            }
            catch (Exception exception)
            {
                _loggerService.Log(LogLevel.Error, $"Exception : {exception}");
                dataResponse.Code = ServiceResponseCode.Exception;
                dataResponse.Message = LocalizationResourceManager.Instance["Exception"];
            }

            return dataResponse;
        }
        /// <summary>
        /// Sends pending values grouped by datapoint and by each distinct timestamp of its
        /// EntryCountValues records, one service call per pair. The returned response stays the one
        /// created at the start unless a call fails, in which case it holds the last failing
        /// response; an exception yields an Exception code instead.
        /// </summary>
        public async Task<EnMPROServiceResponse> SyncOfflineDataToService()
        {
            _loggerService.Log(LogLevel.Information, $"{MethodBase.GetCurrentMethod()} Started");

            EnMPROServiceResponse dataResponse = new EnMPROServiceResponse();
            try
            {
                // The stopwatch runs only while logging is on, so the elapsed time logged at the
                // end covers only runs made with logging enabled.
                if (App.EnableLogs)
                    timer.Start();
                var pendingValues = await _localDbService.GetNotSyncedValues();
                _loggerService.Log(LogLevel.Information, $"NotSyncedValues:{pendingValues?.Count}");
                if (pendingValues != null && pendingValues.Any())
                {
                    WriteTimeToText($"{Environment.NewLine}Data Syncing started to Server started at {DateTime.Now}");
                    // Example: datapoint 7 with EntryCountValues at timestamps 100 and 200 gets
                    // two calls, while a datapoint with no EntryCountValues gets none; values
                    // whose ReferenceTimestamp matches no EntryCountValues timestamp are never
                    // sent.
                    var datapoints = pendingValues.Select(x => x.DatapointId).Distinct().ToList();

                    foreach (var datapointId in datapoints)
                    {
                        var dataPointValues = pendingValues.Where(x => x.DatapointId == datapointId);
                        var timeStamps = dataPointValues.Where(x => x.Type == DatapointValueType.EntryCountValues).Select(x => x.Timestamp).Distinct().ToList();
                        WriteTimeToText($"Count:{timeStamps.Count}");
                        foreach (var timeStamp in timeStamps)
                        {
                            var response = await SaveDatapointValues(dataPointValues, timeStamp, datapointId);
                            // A later success does not clear an earlier failure, and the loops
                            // carry on after a failure, so every group is tried.
                            if (response.Code != ServiceResponseCode.Success)
                            {
                                dataResponse = response;
                            }
                        }
                    }
                }
                WriteTimeToText($"{Environment.NewLine}Data Synced to Server with response:{dataResponse.Code} Msg:{dataResponse.Message}. Checking for failed syncing if any..");
                // Queried again after sending so the log reports what the saves actually left
                // unsynced.
                pendingValues = await _localDbService.GetNotSyncedValues();
                if (pendingValues.Any())
                {
                    WriteTimeToText($"{pendingValues.Count} records failed syncing");
                }
                else
                {
                    WriteTimeToText($"All records synced.");
                }

                foreach (var dp in pendingValues)
                {
                    // Only records with a ReferenceTimestamp of 0 are itemised; the others are
                    // counted above but not listed.
                    if (dp.ReferenceTimestamp == 0)
                    {
                        WriteTimeToText($"Data Not Synced to Server: DatapointId={dp.DatapointId}:Value={dp.Value}:Timestamp={dp.Timestamp}", timer);
                    }
                }
                if (App.EnableLogs)
                    timer.Stop();
                WriteTimeToText(Environment.NewLine + "Syncing completed.", timer);
                // Written to the logger whether or not App.EnableLogs is set.
                _loggerService.Log(LogLevel.Warning, $"Transaction timer {timer.ElapsedMilliseconds}");
            }
            catch (Exception exception)
            {
                _loggerService.Log(LogLevel.Error, $"Exception : {exception}");
                dataResponse.Code = ServiceResponseCode.Exception;
                dataResponse.Message = LocalizationResourceManager.Instance["Exception"];
            }

            return dataResponse;
        }

        /// <summary>
        /// An exception escaping an async void method cannot be caught by the event's raiser, so
        /// the whole body sits in a try. Only a change to internet access acts; other network
        /// states do nothing.
        /// </summary>
        private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            _loggerService.Log(LogLevel.Information, $"Connectivity_ConnectivityChanged started");
            try
            {
                if (e.NetworkAccess == NetworkAccess.Internet)
                {
                    WriteTimeToText($"{Environment.NewLine}Offline to online syncing Started");

                    _loggerService.Log(LogLevel.Information, $"Connectivity_ConnectivityChanged Sync started");

                    // A session opened against local credentials does not push data; the UI is
                    // told the session expired instead.
                    if (_isOfflineLogin)
                    {
                        WriteTimeToText($"{Environment.NewLine}Not syncing data as user has logged in offline mode.");
                        SendSessionExpiredMessage();
                        return;
                    }

                    var response = await SyncOfflineDataToService();

                    _loggerService.Log(LogLevel.Information, $"Connectivity_ConnectivityChanged Sync completed{response?.Code}");
                    WriteTimeToText($"Offline to online syncing status: {response?.Code}");
                    // Anything other than Success, including a null response, leads to the
                    // session-expired message below.
                    if (response != null && response.Code == ServiceResponseCode.Success)
                    {

                        _loggerService.Log(LogLevel.Information, $"Sending update_sync_status Message");
                        MessagingCenter.Send<MobileService>(this, "update_sync_status");
                        _loggerService.Log(LogLevel.Information, $"update_sync_status Message sent");
                        WriteTimeToText($"Notification sent to UI for syncing status{response?.Code}");
                    }
                    else
                    {
                        WriteTimeToText($"Offline to online syncing incomplete: {response?.Message}");
                        SendSessionExpiredMessage();
                    }
                }
            }
            catch (Exception ex)
            {

                _loggerService.Log(LogLevel.Error, $"Exception in Connectivity_ConnectivityChanged : {ex}");
                WriteTimeToText($"{Environment.NewLine}Exception in Offline to online syncing" + ex.Message);
            }
        }

        /// <summary>
        /// Does nothing unless App.EnableLogs is set; given a stopwatch it appends the elapsed
        /// milliseconds to the line, and a failed file write is logged and swallowed so a timing
        /// note cannot break the caller.
        /// </summary>
        private void WriteTimeToText(string details, Stopwatch timer = null)
        {
            if (App.EnableLogs)
            {
                try
                {
                    if (timer == null)
                    {
                        File.AppendAllText(_textFilePath, details + Environment.NewLine);
                    }
                    else
                    {
                        File.AppendAllText(_textFilePath, $"{details}: Transaction timer {timer.ElapsedMilliseconds}{Environment.NewLine}");
                    }
                }
                catch (Exception exception)
                {
                    _loggerService.Log(LogLevel.Error, $"Exception : {exception}");
                }
            }
        }

        /// <summary>
        /// Builds one AcquisitionData from the EntryCountValues record at timeStamp plus the first
        /// EntryValues, Values and CountValues records whose ReferenceTimestamp equals it, sends
        /// it, and on Success marks the records it used as synced locally. Without an
        /// EntryCountValues record nothing is sent and Failure is returned.
        /// </summary>
        private async Task<EnMPROServiceResponse> SaveDatapointValues(IEnumerable<DatapointValue> dataPointValues, long timeStamp, long datapointId)
        {
            EnMPROServiceResponse serviceResponse = new EnMPROServiceResponse() { Code = ServiceResponseCode.Failure };
            var entryCountValues = dataPointValues.Where(x => x.Type == DatapointValueType.EntryCountValues && x.Timestamp == timeStamp).FirstOrDefault();
            if (entryCountValues != null)
            {
                // Example: an EntryCountValues record at 200 and a Values record with
                // ReferenceTimestamp 200 are sent together; a Values record referring to 150 is
                // left out.
                long referenceTimestamp = entryCountValues.Timestamp;
                var entryValues = dataPointValues.Where(x => x.Type == DatapointValueType.EntryValues && x.ReferenceTimestamp == referenceTimestamp).FirstOrDefault();
                var values = dataPointValues.Where(x => x.Type == DatapointValueType.Values && x.ReferenceTimestamp == referenceTimestamp).FirstOrDefault();
                var countValues = dataPointValues.Where(x => x.Type == DatapointValueType.CountValues && x.ReferenceTimestamp == referenceTimestamp).FirstOrDefault();

                var data = new AcquisitionData
                {
                    DatapointId = datapointId
                };
                if (countValues != null)
                {
                    data.CountValue = countValues.Value;
                    data.CountValueTimestamp = countValues.Timestamp;
                }
                if (entryCountValues != null)
                {
                    data.EntryCountValue = entryCountValues.Value;
                    data.EntryCountTimestamp = entryCountValues.Timestamp;
                }
                if (entryValues != null)
                {
                    data.EntryValue = entryValues.Value;
                    data.EntryValueTimestamp = entryValues.Timestamp;
                }
                if (values != null)
                {
                    data.Value = values.Value;
                    data.ValueTimestamp = values.Timestamp;
                }
                WriteTimeToText($"SaveAcquisitionData Data EntryCountValue: {data.EntryCountValue},EntryCountTimestamp: {data.EntryCountTimestamp}");
                _loggerService.Log(LogLevel.Information, $"SaveAcquisitionData to Service Started {timeStamp}");
                serviceResponse = await _enMPROWebService.SaveAcquisitionDataAsync(data);

                WriteTimeToText($"SaveAcquisitionData Data EntryCountValue: {data.EntryCountValue},EntryCountTimestamp: {data.EntryCountTimestamp} ; Response: {serviceResponse.Code}");

                // Records are marked only after the service accepts them, so a failed call leaves
                // every one of them unmarked.
                if (serviceResponse.Code == ServiceResponseCode.Success)
                {
                    List<DatapointValue> selectedValues = new List<DatapointValue>();

                    if (entryCountValues != null)
                    {
                        entryCountValues.IsSynced = true;
                        selectedValues.Add(entryCountValues);
                    }
                    if (entryValues != null)
                    {
                        entryValues.IsSynced = true;
                        selectedValues.Add(entryValues);
                    }
                    if (values != null)
                    {
                        values.IsSynced = true;
                        selectedValues.Add(values);
                    }
                    if (countValues != null)
                    {
                        countValues.IsSynced = true;
                        selectedValues.Add(countValues);
                    }

                    if (selectedValues.Count > 0)
                    {
                        _localDbService.UpdateDatapointValues(selectedValues);
                    }
                }
            }

            _loggerService.Log(LogLevel.Information, $"SaveAcquisitionData to Service Completed {timeStamp}");
            return serviceResponse;
        }

        /// <summary>
        /// Tells subscribers through MessagingCenter that the session expired, and notes it in the
        /// timing file when logging is on.
        /// </summary>
        private void SendSessionExpiredMessage()
        {
            _loggerService.Log(LogLevel.Information, $"Sending show_session_expired Message");
            MessagingCenter.Send<MobileService>(this, "show_session_expired");
            _loggerService.Log(LogLevel.Information, $"show_session_expired Message sent");
            WriteTimeToText($"Notification sent to UI for show_session_expired");
        }

        /// <summary>
        /// Returns SuccessSavedToLocal without inspecting the save; an exception from the local
        /// database reaches the caller's catch.
        /// </summary>
        private EnMPROServiceResponse SaveDataToLocal(AcquisitionData data)
        {
            _loggerService.Log(LogLevel.Information, $"SaveAcquisitionData to Local DB Started");

            _localDbService.SaveAcquisitionData(data, false);

            _loggerService.Log(LogLevel.Information, $"SaveAcquisitionData to Local DB Completed");
            return new EnMPROServiceResponse() { Code = ServiceResponseCode.SuccessSavedToLocal };
        }

        /// <summary>
        /// Passes false, the non-demo counterpart of the demo-mode read in GetQuickLinksAsync.
        /// </summary>
        private async Task<List<QuickLink>> FetchFromLocal()
        {
            _loggerService.Log(LogLevel.Information, $"Getting QuickLinks from localDB");

            var quickLinks = await _localDbService.GetQuickLinksAsync(false);

            _loggerService.Log(LogLevel.Information, $"QuickLinks returned from localDB {quickLinks}");
            return quickLinks;
        }

        /// <summary>
        /// Checks the login against the locally stored user detail; the outcome also sets or clears
        /// the offline-session flag that blocks the connectivity sync.
        /// </summary>
        private async Task<EnMPROServiceResponse> LoginOfflineAsync(LoginModel loginModel)
        {
            _loggerService.Log(LogLevel.Information, $"Calling ValidateUserDetail Started");
            EnMPROServiceResponse loginResponse = new EnMPROServiceResponse();
            if (await _localDbService.ValidateUserDetail(loginModel))
            {
                _isOfflineLogin = true;
                loginResponse.Code = ServiceResponseCode.Success;
                loginResponse.Message = string.Empty;
            }
            else
            {
                _isOfflineLogin = false;
                loginResponse.Code = ServiceResponseCode.Failure;
                loginResponse.Message = LocalizationResourceManager.Instance["LoginCredentialsInvalid"];
            }
            _loggerService.Log(LogLevel.Information, $"LoginOfflineAsync Completed{loginResponse}");
            return loginResponse;
        }
    }
}
