/*
 * Calls a remote service and turns its replies into result objects or lists. Each public method
 * builds a URL through the service helper, sends form-encoded content or a GET through the API
 * client, and reads the body as a MobileServiceResponse envelope, where Code 0 means success and
 * Msg holds a token, a message or a JSON payload. The token saved by LoginAsync is the only shared
 * state, and LogoutAsync, GetQuickLinksAsync and SaveAcquisitionDataAsync all send it, so login
 * has to succeed before they can act for a user. Each public method catches exceptions inside its
 * request logic and reports them through its return value instead of throwing them. Decimal values
 * are converted between the current culture's separator and "." on the way out and on the way
 * back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyreRo.Helpers;
using CyreRo.Languages;
using CyreRo.ServiceModels;

namespace CyreRo.Services
{
    /// <summary>
    /// EnMPROWeb service.
    /// </summary>
    public partial class EnMPROWebService : IEnMPROWebService
    {
        /// <summary>
        /// The quick link for matrix type.
        /// </summary>
        private const int QuickLinkForMatrixType = 162;

        /// <summary>
        /// The preference service.
        /// </summary>
        private readonly IPreferenceService _preferenceService;

        /// <summary>
        /// The logger service.
        /// </summary>
        private readonly ILoggerService _loggerService;

        /// <summary>
        /// The API http client.
        /// </summary>
        private readonly IApiHttpClient _apiHttpClient;

        /// <summary>
        /// Service helper.
        /// </summary>
        private IServiceHelper _serviceHelper;

        /// <summary>
        /// User token.
        /// </summary>
        private string _userToken;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnMPROWebService"/> class.
        /// </summary>
        /// <param name="loggerService">Logger service.</param>
        /// <param name="preferenceService">Preference service.</param>
        /// <param name="apiHttpClient">Api htt client.</param>
        /// <param name="serviceHelper">Service helper.</param>
        public EnMPROWebService(ILoggerService loggerService, IPreferenceService preferenceService, IApiHttpClient apiHttpClient, IServiceHelper serviceHelper)
        {
            // Null arguments are not rejected here. A null dependency only fails when a method
            // first uses it, and the opening log call in each public method sits outside its try
            // block.
            this._loggerService = loggerService;
            this._preferenceService = preferenceService;
            this._apiHttpClient = apiHttpClient;
            this._serviceHelper = serviceHelper;
        }

        /// <summary>
        /// Login to the client.
        /// </summary>
        /// <param name="loginModel">Username and password.</param>
        /// <returns>Login response.</returns>
        public async Task<EnMPROServiceResponse> LoginAsync(LoginModel loginModel)
        {
            this._loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");
            // Starts empty, and every exit path below sets Code before returning it.
            var loginResponse = new EnMPROServiceResponse();

            try
            {
                // The base URL comes from the saved server settings, and the login path is added
                // by plain string concatenation, so the two must join into a valid URL exactly as
                // given.
                var serviceUrl = this._serviceHelper.GetServiceUrl(this._preferenceService.GetServerSettings());
                this._loggerService.Log(LogLevel.Debug, "serviceUrl " + serviceUrl);
                serviceUrl = serviceUrl + ServiceConstant.LoginUrl;

                // The stored language is sent with the credentials as a third form field.
                var content = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("password", loginModel.Password),
                        new KeyValuePair<string, string>("username", loginModel.Username),
                        new KeyValuePair<string, string>("language", this._preferenceService.GetLangauge())
                    });
                this._loggerService.Log(LogLevel.Debug, "Calling webservice " + serviceUrl);
                // This is the only call here that passes ServiceConstant.Timeout; every other call
                // passes 0 and leaves the meaning to the API client.
                var response = await this._apiHttpClient.SendAsync(serviceUrl, content, ServiceConstant.Timeout);
                this._loggerService.Log(LogLevel.Debug, $"Webservice response status: {response.StatusCode}");

                // A non-success HTTP status returns at once without touching _userToken, so a
                // token from an earlier login is kept.
                if (!response.IsSuccessStatusCode)
                {
                    this._loggerService.Log(LogLevel.Error, $"Webservice error: {response.Content}");
                    loginResponse.Code = ServiceResponseCode.InvalidServiceResponse;
                    loginResponse.Message = LocalizationResourceManager.Instance["LoginInvalidServiceResponse"];
                    return loginResponse;
                }

                // A body that is empty or a JSON null deserializes to a null envelope and is
                // handled after this block.
                var responseBody = response.Content.ReadAsStringAsync().Result;
                var serviceResponse = JsonConvert.DeserializeObject<MobileServiceResponse>(responseBody);
                if (serviceResponse != null)
                {
                    this._loggerService.Log(LogLevel.Debug, $"Code:{serviceResponse.Code}");
                    // Only Code 0 counts as success. Msg then holds the token and is cast to
                    // string, and this is the only assignment of _userToken, which every later
                    // token-based call reads.
                    if (serviceResponse.Code == 0)
                    {
                        loginResponse.Code = ServiceResponseCode.Success;
                        this._userToken = (string)serviceResponse.Msg;
                    }

                    else
                    {
                        // On a server-side rejection, the server's Msg text becomes the message as
                        // it is, with no localized resource applied.
                        loginResponse.Code = ServiceResponseCode.Failure;
                        loginResponse.Message = (string)serviceResponse.Msg;
                    }

                    this._loggerService.Log(LogLevel.Debug, $"LoginResponse  {loginResponse}");

                    return loginResponse;
                }

                // Reached only when the envelope is null. The method then falls through to the
                // final return instead of returning here.
                loginResponse.Code = ServiceResponseCode.Exception;
                loginResponse.Message = LocalizationResourceManager.Instance["LoginInvalidServiceContent"];

            }
            catch (Exception ex)
            {
                // This catches network errors, malformed JSON and a Msg that cannot be cast to
                // string, and all of them get the Exception code.
                this._loggerService.Log(LogLevel.Error, $"Exception : {ex}");
                loginResponse.Code = ServiceResponseCode.Exception;
                loginResponse.Message = LocalizationResourceManager.Instance["LoginException"];
            }

            return loginResponse;
        }

        /// <summary>
        /// Logout the client from the server.
        /// </summary>
        /// <returns>Logout response.</returns>
        public async Task<EnMPROServiceResponse> LogoutAsync()
        {
            this._loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");
            var logoutResponse = new EnMPROServiceResponse();
            try
            {
                var serviceUrl = this._serviceHelper.GetServiceUrl(this._preferenceService.GetServerSettings());
                this._loggerService.Log(LogLevel.Debug, "serviceUrl " + serviceUrl);
                // Logout has its own path on the same base URL, built the same way as in
                // LoginAsync.
                serviceUrl = serviceUrl + ServiceConstant.LogoutUrl;

                // The saved token is the only field. If login never succeeded, _userToken is still
                // its default value.
                var content = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("token", this._userToken),
                    });
                this._loggerService.Log(LogLevel.Debug, "Calling webservice " + serviceUrl);
                var response = await this._apiHttpClient.SendAsync(serviceUrl, content, 0);

                this._loggerService.Log(LogLevel.Debug, $"Webservice response status: {response.StatusCode}");
                // Only the HTTP status is checked. The body is never parsed, so any success status
                // counts as a successful logout, and _userToken is not cleared afterwards.
                if (!response.IsSuccessStatusCode)
                {
                    this._loggerService.Log(LogLevel.Error, $"Webservice error: {response.Content}");
                    logoutResponse.Code = ServiceResponseCode.InvalidServiceResponse;
                    logoutResponse.Message = LocalizationResourceManager.Instance["LogoutInvalidServiceResponse"];
                    return logoutResponse;
                }

                this._loggerService.Log(LogLevel.Error, $"Webservice Success: {response.Content}");
                logoutResponse.Code = ServiceResponseCode.Success;
            }
            catch (Exception ex)
            {
                this._loggerService.Log(LogLevel.Error, $"Exception : {ex}");
                logoutResponse.Code = ServiceResponseCode.Exception;
                logoutResponse.Message = LocalizationResourceManager.Instance["LogoutException"];
            }

            return logoutResponse;
        }

        /// <summary>
        /// Check whether service connection exists or not.
        /// </summary>
        /// <param name="serverSettings">Server settings.</param>
        /// <returns>Whether server connection exists or not.</returns>
        public async Task<bool> CheckServerConnectionAsync(ServerSettings serverSettings)
        {
            // Tests the server settings passed in, not the saved ones, by posting a login with
            // fixed dummy credentials and a fixed language.
            this._loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");
            bool isConnected = false;
            try
            {
                // A null port becomes an empty string before the helper builds the URL. The change
                // stays on the caller's ServerSettings object.
                if (serverSettings.ServerPort == null)
                {
                    serverSettings.ServerPort = string.Empty;
                }

                var serviceUrl = this._serviceHelper.GetServiceUrl(serverSettings);
                this._loggerService.Log(LogLevel.Debug, "serviceUrl " + serviceUrl);
                serviceUrl = serviceUrl + ServiceConstant.LoginUrl;

                var content = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("password", "Testpassword"),
                        new KeyValuePair<string, string>("username", "Testusername"),
                        new KeyValuePair<string, string>("language", "en-us"),
                    });
                this._loggerService.Log(LogLevel.Debug, "Calling webservice " + serviceUrl);
                var response = await this._apiHttpClient.SendAsync(serviceUrl, content, 0);
                this._loggerService.Log(LogLevel.Debug, $"Webservice response status: {response.StatusCode}");
                // A non-success status reports no connection, and the completion message is logged
                // before the early return.
                if (!response.IsSuccessStatusCode)
                {
                    this._loggerService.Log(LogLevel.Error, $"Webservice error: {response.Content}");
                    this._loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed with result as {isConnected}");
                    return isConnected;
                }

                // The body is logged in full here, unlike in the login path.
                var responseBody = response.Content.ReadAsStringAsync().Result;
                this._loggerService.Log(LogLevel.Debug, "Response body  " + responseBody);
                var serviceResponse = JsonConvert.DeserializeObject<MobileServiceResponse>(responseBody);
                // Any envelope that can be read counts as connected, whatever its Code. A rejected
                // dummy login still proves the server is reachable.
                if (serviceResponse != null)
                {
                    isConnected = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions such as an unreachable host or an invalid URL also report no
                // connection.
                this._loggerService.Log(LogLevel.Error, $"Exception : {ex}");
                isConnected = false;
            }

            this._loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed with result as {isConnected}");

            return isConnected;
        }

        /// <summary>
        /// Get the quicklinks from server.
        /// </summary>
        /// <returns>List of quick links.</returns>
        public async Task<List<QuickLink>> GetQuickLinksAsync()
        {
            this._loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");
            // There are three outcomes: null on an HTTP error, an empty list on an exception, a
            // null envelope or a nonzero Code, and the filtered, enriched list on success.
            var quickLinks = new List<QuickLink>();

            try
            {
                // The request is a GET, and the token travels inside the URL built by the helper.
                var serviceUrl = this._serviceHelper.GetFormattedUrl(ServiceConstant.QuickLinksUrl, this._userToken, true);
                this._loggerService.Log(LogLevel.Debug, "Calling webservice " + serviceUrl);
                var response = await this._apiHttpClient.GetAsync(serviceUrl);

                this._loggerService.Log(LogLevel.Debug, $"Webservice response status: {response.StatusCode}");
                if (!response.IsSuccessStatusCode)
                {
                    // A null here lets a caller tell an HTTP failure apart from an empty or failed
                    // result, which both come back as an empty list.
                    quickLinks = null;
                    this._loggerService.Log(LogLevel.Error, $"Webservice error: {response.Content}");
                    return quickLinks;
                }

                var responseBody = response.Content.ReadAsStringAsync().Result;
                this._loggerService.Log(LogLevel.Debug, "Response body  " + responseBody);
                var serviceResponse = JsonConvert.DeserializeObject<MobileServiceResponse>(responseBody);
                if (serviceResponse != null)
                {
                    this._loggerService.Log(LogLevel.Debug, $"Code:{serviceResponse.Code}");
                    if (serviceResponse.Code == 0)
                    {
                        // On success Msg must be a JSON array. Any other shape fails the cast and
                        // lands in the catch, which returns an empty list.
                        var jArray = (JArray)serviceResponse.Msg;
                        quickLinks = jArray.ToObject<List<QuickLink>>();
                        // Keeps only links whose Type equals QuickLinkForMatrixType. For example,
                        // if the server returns five links and two have Type 162, only those two
                        // go on to the matrix step.
                        quickLinks = quickLinks.FindAll((quicklink) =>
                        {
                            return quicklink.Type == QuickLinkForMatrixType;
                        });
                        // If loading matrix details throws for any link, the whole list is dropped
                        // and the catch returns an empty list.
                        quickLinks = await this.UpdateQuickLinkMatrixDetails(quickLinks);
                    }
                }

                this._loggerService.Log(LogLevel.Debug, $"QuickLinks  {quickLinks}");
            }
            catch (Exception ex)
            {
                this._loggerService.Log(LogLevel.Error, $"Exception : {ex}");
                quickLinks = new List<QuickLink>();
            }

            return quickLinks;
        }

        /// <summary>
        /// Save acquisition data.
        /// </summary>
        /// <param name="data">Acqusition data.</param>
        /// <returns>Response of save acquisition data call</returns>
        public async Task<EnMPROServiceResponse> SaveAcquisitionDataAsync(AcquisitionData data)
        {
            this._loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");
            var dataResponse = new EnMPROServiceResponse();

            try
            {
                // The token is added by the same URL helper as in GetQuickLinksAsync, and the data
                // itself is posted as form content.
                var serviceUrl = this._serviceHelper.GetFormattedUrl(ServiceConstant.AcquisitionDataUrl, this._userToken, true);
                this._loggerService.Log(LogLevel.Debug, "serviceUrl " + serviceUrl);

                // Timestamps and the datapoint ID are sent as ToString() gives them. The four
                // numeric values go through EncodeDecimalSeparator so the server always gets "."
                // as the decimal mark. For example, in a culture whose separator is ",", a count
                // value whose text is "12,5" is sent as "12.5".
                var requestData = new[]
                    {
                        new KeyValuePair<string, string>("countValueTimestamp", data.CountValueTimestamp.ToString()),
                        new KeyValuePair<string, string>("entryCountTimestamp", data.EntryCountTimestamp.ToString()),
                        new KeyValuePair<string, string>("countValue", this.EncodeDecimalSeparator(data.CountValue.ToString())),
                        new KeyValuePair<string, string>("valueTimestamp", data.ValueTimestamp.ToString()),
                        new KeyValuePair<string, string>("entryValueTimestamp", data.EntryValueTimestamp.ToString()),
                        new KeyValuePair<string, string>("entryValue", this.EncodeDecimalSeparator(data.EntryValue.ToString())),
                        new KeyValuePair<string, string>("datapointID", data.DatapointId.ToString()),
                        new KeyValuePair<string, string>("entryCountValue", this.EncodeDecimalSeparator(data.EntryCountValue.ToString())),
                        new KeyValuePair<string, string>("value", this.EncodeDecimalSeparator(data.Value.ToString())),
                    };

                var content = new FormUrlEncodedContent(requestData);
                this._loggerService.Log(LogLevel.Debug, "Calling webservice " + serviceUrl);
                var response = await this._apiHttpClient.SendAsync(serviceUrl, content, 0);

                this._loggerService.Log(LogLevel.Debug, $"Webservice response status: {response.StatusCode}");
                // An HTTP error, a server-side rejection, a null envelope and an exception all
                // give InvalidServiceResponse, so a caller can only tell them apart by Message.
                if (!response.IsSuccessStatusCode)
                {
                    this._loggerService.Log(LogLevel.Error, $"Webservice error: {response.Content}");
                    dataResponse.Code = ServiceResponseCode.InvalidServiceResponse;
                    dataResponse.Message = LocalizationResourceManager.Instance["InvalidServiceResponse"];
                    return dataResponse;
                }

                var responseBody = response.Content.ReadAsStringAsync().Result;
                this._loggerService.Log(LogLevel.Debug, "Response body  " + responseBody);
                var serviceResponse = JsonConvert.DeserializeObject<MobileServiceResponse>(responseBody);
                if (serviceResponse != null)
                {
                    this._loggerService.Log(LogLevel.Debug, $"Code:{serviceResponse.Code}");
                    // Unlike LoginAsync, a nonzero server Code is not reported as Failure. The
                    // server's Msg text becomes the message instead.
                    if (serviceResponse.Code == 0)
                    {
                        dataResponse.Code = ServiceResponseCode.Success;
                    }
                    else
                    {
                        dataResponse.Code = ServiceResponseCode.InvalidServiceResponse;
                        dataResponse.Message = (string)serviceResponse.Msg;
                    }

                    this._loggerService.Log(LogLevel.Debug, $"Response  {dataResponse}");
                    return dataResponse;
                }

                // Reached only when the envelope is null, and execution then falls through to the
                // final return.
                this._loggerService.Log(LogLevel.Error, "Service response is null");
                dataResponse.Code = ServiceResponseCode.InvalidServiceResponse;
                dataResponse.Message = LocalizationResourceManager.Instance["InvalidServiceResponse"];
            }
            catch (Exception ex)
            {
                this._loggerService.Log(LogLevel.Error, $"Exception : {ex}");
                dataResponse.Code = ServiceResponseCode.InvalidServiceResponse;
                dataResponse.Message = LocalizationResourceManager.Instance["InvalidServiceResponse"];
            }

            return dataResponse;
        }

        /// <summary>
        /// Encode decimal separator.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <returns>decimal string without decimal separator.</returns>
        private string EncodeDecimalSeparator(string value)
        {
            // Replaces every occurrence of the current culture's decimal separator with ".". For
            // example, "3,75" becomes "3.75" where the separator is ",". When the culture already
            // uses ".", the text comes back unchanged, and a null value throws.
            return value.Replace(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, ".");
        }

        /// <summary>
        /// Decode decimal separator.
        /// </summary>
        /// <param name="data">DatapointdInfo list.</param>
        /// <returns>Datapointinfo list after decoding.</returns>
        private List<DatapointInfo> DecodeDecimalSeparator(List<DatapointInfo> data)
        {
            // Works on the same list and objects it is given and returns that same list instance.
            // Each of the four value lists is skipped when it is null, while a null data list
            // throws.
            foreach (var datapointInfo in data)
            {
                if (datapointInfo.CountValues != null)
                {
                    this.DecodeDecimalSeparator(datapointInfo.CountValues);
                }

                if (datapointInfo.EntryCountValues != null)
                {
                    this.DecodeDecimalSeparator(datapointInfo.EntryCountValues);
                }

                if (datapointInfo.EntryValues != null)
                {
                    this.DecodeDecimalSeparator(datapointInfo.EntryValues);
                }

                if (datapointInfo.Values != null)
                {
                    this.DecodeDecimalSeparator(datapointInfo.Values);
                }
            }

            return data;
        }

        /// <summary>
        /// Decode decimal separator.
        /// </summary>
        /// <param name="dataValues">Datapoint values.</param>
        private void DecodeDecimalSeparator(List<DatapointValue> dataValues)
        {
            // Each value is formatted with the current culture, any "." in that text is replaced
            // with the culture's separator, and the text is parsed back with the current culture.
            // The result is written into the same DatapointValue object, and text that cannot be
            // parsed throws FormatException to the caller.
            var numberFormat = NumberFormatInfo.CurrentInfo;
            foreach (var value in dataValues)
            {
                var valueString = value.Value.ToString();
                valueString = valueString.Replace(".", numberFormat.NumberDecimalSeparator);
                value.Value = double.Parse(valueString);
            }
        }

        /// <summary>
        /// Update matrix details for quicklinks.
        /// </summary>
        /// <param name="quickLinks">Quicklink list.</param>
        /// <returns>Quick link list with matrix details.</returns>
        private async Task<List<QuickLink>> UpdateQuickLinkMatrixDetails(List<QuickLink> quickLinks)
        {
            this._loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");

            // OrderNo is 1-based and follows the order of the list after filtering. For example,
            // the two matrix links from the earlier example get 1 and 2.
            int orderNo = 1;
            foreach (var quickLink in quickLinks)
            {
                quickLink.OrderNo = orderNo;
                orderNo++;
                // Matrix details are loaded one link at a time, and each await finishes before the
                // next link starts, so n links mean n calls in sequence.
                quickLink.MatrixDetails = await this.GetMatrixInfoAsync(quickLink.Id, true);
            }

            this._loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Completed");

            return quickLinks;
        }
    }
}
