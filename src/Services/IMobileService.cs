/*
 * Declares the contracts the service layer is built from: an HTTP client wrapper, connectivity and
 * network checks, a SQLite-backed store, the remote web service, a local data store, logging,
 * preferences and a set of response codes. Only signatures are here; implementing classes decide
 * behaviour such as timeouts, demo-mode filtering and offline handling.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyreRo.ServiceModels;

namespace CyreRo.Services
{
    public interface IApiHttpClient
    {
        Task<System.Net.Http.HttpResponseMessage> GetAsync(string apiUrl);
        /// <summary>
        /// Unlike GetAsync and SendAsync, PostAsync returns the response itself rather than a Task.
        /// </summary>
        System.Net.Http.HttpResponseMessage PostAsync(string apiUrl, System.Net.Http.HttpContent content);
        Task<System.Net.Http.HttpResponseMessage> SendAsync(string apiUrl, System.Net.Http.HttpContent content, int timeout = 0);
    }

    public interface IConnectionService
    {
        bool IsConnected();      
    }

    public interface IDBService
    {
        SQLite.SQLiteAsyncConnection CreateDatabaseConnection();
        Task<int> InsertDataAsync<T>(T tableData);
        Task<int> UpdateDataAsync<T>(T tableData);
        /// <summary>
        /// The generic readers return List&lt;object&gt; or object, so callers must cast the
        /// results to T; isDemoMode and id select rows in ways set by the implementation.
        /// </summary>
        Task<List<object>> GetDataAsync<T>(bool isDemoMode = false);
        Task<object> GetDataAsync<T>(long id);
        Task<int> DeleteDataAsync<T>(T tableData);
        Task<List<object>> GetDataListAsync<T>(long id);

        Task<List<DatapointValue>> GetValues(long id, DatapointValueType datapointValueType);

        Task<List<DatapointValue>> GetNotSyncedValues();
        Task<UserDetail> GetUserDetailAsync(string userName);
        Task<UserDetail> GetLastLoggedinUserDetailAsync();
        Task<List<QuickLinkDatapointInfo>> GetQuickLinkDatapointInfoAsync(long dpId);
    }

    /// <summary>
    /// Talks to the remote server; its GetMatrixInfoAsync takes a throwException flag that the
    /// IMobileService version lacks.
    /// </summary>
    public interface IEnMPROWebService
    {
        Task<EnMPROServiceResponse> LoginAsync(LoginModel loginModel);
        Task<EnMPROServiceResponse> LogoutAsync();
        Task<bool> CheckServerConnectionAsync(ServerSettings serverSettings);
        Task<List<QuickLink>> GetQuickLinksAsync();
        Task<MatrixInfo> GetMatrixInfoAsync(long nodeId, bool throwException = false);
        Task<EnMPROServiceResponse> SaveAcquisitionDataAsync(AcquisitionData data);
    }

    public interface ILocalDbService
    {
        void SaveQuickLinks(List<QuickLink> quickLinks);
        
        Task<List<QuickLink>> GetQuickLinksAsync(bool isDemoMode);

        Task<MatrixInfo> GetMatrixInfoAsync(long nodeId);
        
        void SaveMatrixInfo(MatrixInfo matrixInfo);

        /// <summary>
        /// isOnline defaults to true, so a caller saving data while offline must pass false
        /// explicitly.
        /// </summary>
        void SaveAcquisitionData(AcquisitionData data, bool isOnline = true);

        Task<List<DatapointValue>> GetNotSyncedValues();

        void UpdateDatapointValues(List<DatapointValue> values);

        void SaveUserDetail(LoginModel loginModel);

        Task<bool> ValidateUserDetail(LoginModel loginModel);
    }

    /// <summary>
    /// Extends the standard ILogger with a Log overload taking only a level and a message, the form
    /// ServiceHelper calls.
    /// </summary>
    public interface ILoggerService : Microsoft.Extensions.Logging.ILogger
    {
        void Log(Microsoft.Extensions.Logging.LogLevel logLevel, string message);
    }    

    /// <summary>
    /// Repeats the web service calls and adds SyncOfflineDataToService.
    /// </summary>
    public interface IMobileService
    {
        Task<EnMPROServiceResponse> LoginAsync(LoginModel loginModel);
        Task<EnMPROServiceResponse> LogoutAsync();
        Task<bool> CheckServerConnectionAsync(ServerSettings serverSettings);
        Task<List<QuickLink>> GetQuickLinksAsync();
        Task<MatrixInfo> GetMatrixInfoAsync(long nodeId);
        Task<EnMPROServiceResponse> SaveAcquisitionDataAsync(AcquisitionData data);
        Task<EnMPROServiceResponse> SyncOfflineDataToService();
    }

    public interface INetworkService
    {
        bool CheckNetworkStatus();
    }

    /// <summary>
    /// Most settings have both a synchronous and an async getter or saver over the same values, and
    /// the demo mode flag is passed as a string.
    /// </summary>
    public interface IPreferenceService
    {
        //For Demo
        void SetDemomode(string value);

        string GetDemomode();
        ServerSettings GetServerSettings();
        EnMPROServiceResponse SaveServerSettings(ServerSettings serverSettings);
        EnMPROServiceResponse SaveUserDetails(LoginModel loginModel);
        LoginModel GetUserDetails();
        string GetLangauge();

        Task<ServerSettings> GetServerSettingsAsync();

        Task<EnMPROServiceResponse> SaveServerSettingsAsync(ServerSettings serverSettings);
        Task<EnMPROServiceResponse> SaveUserDetailsAsync(LoginModel loginModel);
        Task<LoginModel> GetUserDetailsAsync();
        Task<string> GetLangaugeAsync();

        Task<bool> SetLangaugeAsync(string language);

    }

    /// <summary>
    /// Values are set explicitly, so each code keeps its number if members are reordered;
    /// SuccessSavedToLocal is a separate code from Success.
    /// </summary>
    public enum ServiceResponseCode
    {
        Success = 0,
        Failure = 1,
        Exception = 2,
        SuccessSavedToLocal = 3,
        InvalidServiceResponse = 4
    }
}
