/*
 * Builds the web service URL from the stored server settings, appends a method path and an
 * optional token, and encrypts or decrypts strings with AES. GetFormattedUrl reads the current
 * settings from the preference service on each call, hands them to GetServiceUrl and writes debug
 * lines through the logger. Encrypt and Decrypt share one key and IV, so only Decrypt with the
 * same key reads back what Encrypt produced.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using CyreRo.Services;


namespace CyreRo.Helpers
{
    public class ServiceHelper : IServiceHelper
    {
        //for encryption
        private const string EncryptionKey = "PLACEHOLDER_ENCRYPTION_KEY_32CH!";
        
        private ILoggerService loggerService;
        private IPreferenceService preferenceService;
        
        public ServiceHelper(ILoggerService loggerService, IPreferenceService preferenceService)
        {
            this.loggerService = loggerService;
            this.preferenceService = preferenceService;
        }

        public string GetFormattedUrl(string methodUrl, string userToken, bool appendToken = false)
        {
            string url = GetServiceUrl(preferenceService.GetServerSettings());
            loggerService.Log(Microsoft.Extensions.Logging.LogLevel.Debug, $"serviceUrl {url}");
            url += methodUrl;
            // loggedUrl follows url but gets *** in place of the token, so the final debug line
            // does not hold the user's token.
            string loggedUrl = url;
            if (appendToken)
            {
                url += $"?token={userToken}";
                loggedUrl += "?token=***";
            }
            loggerService.Log(Microsoft.Extensions.Logging.LogLevel.Debug, $"GetFormattedUrl {loggedUrl}");
            return url;
        }

        public string GetServiceUrl(ServiceModels.ServerSettings settings)
        {
            string protocol = settings.IsHttps ? ServiceConstant.HttpsService : ServiceConstant.HttpService;

            string portNo = settings.ServerPort;
            string serverIP = settings.ServerIP;

            // A null or empty port leaves the host as is; host "server1" with port "8080" becomes
            // "server1:8080", which fills argument 1 of ServiceConstant.ServiceUrl, the protocol
            // filling argument 0.
            if (!string.IsNullOrEmpty(portNo))
            {
                serverIP += $":{portNo}";
            }

            return string.Format(ServiceConstant.ServiceUrl, protocol, serverIP);
        }

        public string Encrypt(string input)
        {
            byte[] iv = new byte[16];
            byte[] array;

            using (Aes aes = Aes.Create())
            {
                // The key's UTF-8 bytes must be 16, 24 or 32 long, or setting Key throws; Decrypt
                // must use the same bytes and IV.
                aes.Key = System.Text.Encoding.UTF8.GetBytes(EncryptionKey);
                aes.IV = iv;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(input);
                        }

                        // Read only after the StreamWriter block ends: disposing it closes the
                        // CryptoStream, which writes the final padded block, so reading earlier
                        // would lose it.
                        array = memoryStream.ToArray();
                    }
                }
            }

            // Base64 turns the cipher bytes into text; Decrypt reverses this first.
            return Convert.ToBase64String(array);
        }

        public string Decrypt(string encodedData)
        {
            byte[] iv = new byte[16];
            // A null string throws ArgumentNullException and malformed Base64 throws
            // FormatException here, before any decryption.
            byte[] encryptedAccountKeyBytes = Convert.FromBase64String(encodedData);

            using (Aes aes = Aes.Create())
            {
                aes.Key = System.Text.Encoding.UTF8.GetBytes(EncryptionKey);
                aes.IV = iv;

                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream(encryptedAccountKeyBytes))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader streamReader = new StreamReader(cryptoStream))
                        {
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }
    }
}
