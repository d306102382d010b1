using Newtonsoft.Json;
using DallaTor.Common.Helpers;
using DallaTor.Common.Interfaces;
using DallaTor.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;

namespace DallaTor.Common.SyncHelper
{
    public class WebAssistant : IWebAssistant
    {
        private readonly IConfigurationLoader configurationLoader;
        private static object logger = Logger.GetLogger(typeof(WebAssistant));
        static HttpClient client = null;

        public HttpClient Client
        {
            get
            {
                if (client == null)
                {
                    client = new HttpClient();
                    client.BaseAddress = new Uri(configurationLoader.GetSetting("BaseApiURI"));

                    //Define request header that are accepted by httpClient
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    client.Timeout = TimeSpan.FromMinutes(5);
                }

                return client;

            }
        }

        public WebAssistant(IConfigurationLoader configurationLoader)
        {
            this.configurationLoader = configurationLoader;
        }

        public T SubmitPost<T>(string endpointkey, IDictionary<string, string> urlparams, object syncData) where T : IWebResultParsable, new()
        {
            string serializedPayload = string.Empty;
            try
            {
                var endpoint = configurationLoader.GetSetting(endpointkey);

                if (bool.Parse(configurationLoader.GetSetting("LogRequestExplicitly")))
                {
                    Logger.WriteSyncLog(endpointkey, configurationLoader.GetSetting("BaseApiURI"));
                    Logger.WriteSyncLog(endpointkey, endpoint);
                }

                serializedPayload = JsonConvert.SerializeObject(syncData);
                var content = new StringContent(serializedPayload, Encoding.UTF8, "application/json");

                if (serializedPayload.Length > 0 && bool.Parse(configurationLoader.GetSetting("LogRequestExplicitly")))
                {
                    try
                    {
                        Logger.WriteSyncLog(endpointkey, string.Format("Request: {0}", EncryptionHelper.ProtectString(serializedPayload)));
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteSyncLog(endpointkey, string.Format("Unable to encrypt payload: {0}", ex.Message));
                    }
                }

                endpoint = BuildUrlParams(urlparams, endpoint);
                var resultResponse = Client.PostAsync(endpoint, content).Result.Content.ReadAsStringAsync().Result;

                if (resultResponse.Length > 0 && bool.Parse(configurationLoader.GetSetting("LogRequestExplicitly")))
                {
                    try
                    {
                        Logger.WriteSyncLog(endpointkey, string.Format("Response: {0}", EncryptionHelper.ProtectString(resultResponse)));
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteSyncLog(endpointkey, string.Format("Unable to encrypt response text: {0}", ex.Message));
                    }
                }

                var result = new T();
                result.Parse(resultResponse);
                result.EndPointKey = endpointkey;
                return result;
            }
            catch (Exception ex)
            {
                Logger.Log(logger, string.Format("Submission data that failed to endpointkey[{0}]: {1}", endpointkey, ex.Message), Logger.ELogLevel.Error);
                Logger.Log(logger, string.Format("Submission data that failed to endpointkey[{0}]: {1}", endpointkey, EncryptionHelper.ProtectString(serializedPayload)), Logger.ELogLevel.Debug);
                throw;
            }
        }

        public T SubmitGetData<T>(string endpointkey, IDictionary<string, string> urlparams, object syncData) where T : IWebResultParsable, new()
        {
            var endpoint = configurationLoader.GetSetting(endpointkey);
            if (string.IsNullOrWhiteSpace(endpoint))
            {
                throw new InvalidOperationException(string.Format("Unable to locate required setting {0}", endpointkey));
            }
            endpoint = BuildUrlParams(urlparams, endpoint);

            HttpResponseMessage response = Client.GetAsync(endpoint).Result;
            var resultResponse = response.Content.ReadAsStringAsync().Result;
            if (resultResponse.Length > 0 && bool.Parse(configurationLoader.GetSetting("LogRequestExplicitly")))
            {
                try
                {
                    Logger.WriteSyncLog(endpointkey, string.Format("Response: {0}", EncryptionHelper.ProtectString(resultResponse)));
                }
                catch (Exception ex)
                {
                    Logger.WriteSyncLog(endpointkey, string.Format("Unable to encrypt response text: {0}", ex.Message));
                }
            }

            var result = new T();
            result.Parse(resultResponse);
            result.EndPointKey = endpointkey;
            return result;
        }

        private static string BuildUrlParams(IDictionary<string, string> urlparams, string endpoint)
        {
            if (urlparams != null && urlparams.Keys.Count > 0)
            {
                endpoint += "?";
                bool isFirst = true;
                foreach (string key in urlparams.Keys)
                {
                    if (string.IsNullOrWhiteSpace(key))
                    {
                        continue;
                    }

                    endpoint += string.Format("{0}{1}={2}", (!isFirst) ? "&" : string.Empty, key, WebUtility.UrlEncode(urlparams[key]));
                    isFirst = false;
                }
            }
            return endpoint;
        }
    }
}
