using System;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyreRo.Helpers;
using CyreRo.ServiceModels;

namespace CyreRo.Services
{
    /// <summary>
    /// EnMPROWeb service: matrix details of a quick link.
    /// </summary>
    public partial class EnMPROWebService
    {
        /// <summary>
        /// Get the matrix details of a quick link from server.
        /// </summary>
        /// <param name="nodeId">Node id of the quick link.</param>
        /// <param name="throwException">True to throw on a failure, false to return null.</param>
        /// <returns>Matrix details, or null on a failure when throwException is false.</returns>
        public async Task<MatrixInfo> GetMatrixInfoAsync(long nodeId, bool throwException = false)
        {
            this._loggerService.Log(LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Started");
            MatrixInfo matrixInfo = null;

            try
            {
                // The helper ends the URL with ?token=..., so the node id follows as a second
                // query parameter.
                var serviceUrl = this._serviceHelper.GetFormattedUrl(ServiceConstant.MatrixUrl, this._userToken, true) + $"&nodeId={nodeId}";
                this._loggerService.Log(LogLevel.Debug, $"Calling webservice for node {nodeId}");
                var response = await this._apiHttpClient.GetAsync(serviceUrl);

                this._loggerService.Log(LogLevel.Debug, $"Webservice response status: {response.StatusCode}");
                if (!response.IsSuccessStatusCode)
                {
                    this._loggerService.Log(LogLevel.Error, $"Webservice error: {response.Content}");
                    throw new Exception($"Matrix of node {nodeId}: {response.StatusCode}");
                }

                var responseBody = response.Content.ReadAsStringAsync().Result;
                this._loggerService.Log(LogLevel.Debug, "Response body  " + responseBody);
                var serviceResponse = JsonConvert.DeserializeObject<MobileServiceResponse>(responseBody);
                if (serviceResponse == null)
                {
                    throw new Exception($"Matrix of node {nodeId}: service response is null");
                }

                this._loggerService.Log(LogLevel.Debug, $"Code:{serviceResponse.Code}");
                if (serviceResponse.Code != 0)
                {
                    // An expired session (ServiceConstant.SessionExpiredMessage) is a failure like
                    // any other code; the server text is kept in the exception.
                    throw new Exception($"Matrix of node {nodeId}: {serviceResponse.Msg}");
                }

                matrixInfo = ((JObject)serviceResponse.Msg).ToObject<MatrixInfo>();
                matrixInfo.QuickLinkId = nodeId;
                if (matrixInfo.Data != null)
                {
                    matrixInfo.Data = this.DecodeDecimalSeparator(matrixInfo.Data);
                }

                this._loggerService.Log(LogLevel.Debug, $"MatrixInfo  {matrixInfo}");
            }
            catch (Exception ex)
            {
                this._loggerService.Log(LogLevel.Error, $"Exception : {ex}");
                if (throwException)
                {
                    throw;
                }

                matrixInfo = null;
            }

            return matrixInfo;
        }
    }
}
