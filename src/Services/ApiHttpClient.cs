/*
 * Wraps one HttpClient whose handler runs a custom server certificate check on every request. A
 * certificate passes when the chain reports no errors. It also passes when the only error is a
 * name mismatch and its common name matches the request host, either directly or through a DNS
 * lookup in either direction. GET and form-encoded POST requests go through the shared client
 * after the URL is checked for blank input.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace CyreRo.Services
{
    public class ApiHttpClient : IApiHttpClient
    {
        /// <summary>
        /// Created once per instance and reused, so the certificate callback applies to every call.
        /// </summary>
        HttpClient httpClient;
        public ApiHttpClient()
        {
            HttpClientHandler handler = new HttpClientHandler();

            handler.ServerCertificateCustomValidationCallback += (sender, cert, chain, sslPolicyErrors) =>
            {
                return ServerCertificateCustomValidation(sender, cert, chain, sslPolicyErrors);
            };
            httpClient = new HttpClient(handler);
        }

        static bool ServerCertificateCustomValidation(HttpRequestMessage requestMessage, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslErrors)
        {
            var subject = certificate.Subject;
            // For a subject such as "CN=host1, O=Unit", the text from "CN=" on is cut at the first
            // comma and stripped of its three-character prefix, giving "host1"; without a CN the
            // name stays empty and only the plain error test below applies.
            int commonNameIndex = subject.IndexOf("CN=");
            string commonName = commonNameIndex >= 0 ? subject.Substring(commonNameIndex) : string.Empty;
            if (!string.IsNullOrEmpty(commonName))
            {
                int commaIndex = commonName.IndexOf(",");
                commonName = (commaIndex >= 0 ? commonName.Substring(3, commaIndex - 3) : commonName.Substring(3)).ToLower();
                // Only a name mismatch on an otherwise valid chain is resolved here: the common name
                // may be the server's address while the app uses its host name, or the reverse.
                if (sslErrors == SslPolicyErrors.RemoteCertificateNameMismatch)
                {
                    //Check if the url is pure domain name or IP  
                    string host = requestMessage.RequestUri.Host.ToLower();
                    // A dotted common name is compared as text with each address the request host
                    // resolves to.
                    if (commonName.Contains("."))
                    {
                        foreach (var ipAddress in Dns.GetHostAddresses(host))
                        {
                            if (commonName == ipAddress.ToString())
                            {
                                return true;
                            }
                        }
                    }
                    else if (host.Contains("."))
                    {
                        // For a dotted host and an undotted common name, the name is resolved
                        // instead and its addresses are compared with the host.
                        foreach (var ipAddress in Dns.GetHostAddresses(commonName))
                        {
                            if (requestMessage.RequestUri.Host == ipAddress.ToString())
                            {
                                return true;
                            }
                        }
                    }
                    else if (host == commonName)
                    {
                        return true;
                    }
                }
            }
            // Reached when no rule above accepted; only a certificate with no policy errors
            // passes.
            Console.WriteLine(string.Format("Errors: {0}", sslErrors));
            return sslErrors == SslPolicyErrors.None;
        }

        public async Task<HttpResponseMessage> GetAsync(string apiUrl)
        {
            ValidateUrl(apiUrl);
            return await httpClient.GetAsync(apiUrl);
        }

        public HttpResponseMessage PostAsync(string apiUrl, HttpContent content)
        {
            ValidateUrl(apiUrl);
            // Blocks the calling thread until the response arrives, unlike the other two request
            // methods.
            return httpClient.PostAsync(apiUrl, content).Result;
        }

        public async Task<HttpResponseMessage> SendAsync(string apiUrl, HttpContent content, int timeout = 0)
        {
            ValidateUrl(apiUrl);

            HttpRequestMessage httpRequestMessage = new HttpRequestMessage
            {
                RequestUri = new Uri(apiUrl),
                Method = HttpMethod.Post,
                Content = content
            };

            // Clearing first leaves only the form-encoded Accept and Content-Type headers set
            // below.
            httpRequestMessage.Headers.Clear();
            httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));
            httpRequestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            return await httpClient.SendAsync(httpRequestMessage);
        }

        void ValidateUrl(string apiUrl)
        {
            // Null, empty and whitespace-only URLs are rejected before any request is made.
            if (string.IsNullOrWhiteSpace(apiUrl))
            {
                throw new ArgumentNullException("ApiUrl cannot be null or empty.");
            }
        }
    }
}
