using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using DallaTor.Common.DTO;
using DallaTor.Common.Enums;
using DallaTor.Common.Helpers;
using DallaTor.Common.Interfaces;
using DallaTor.Common.SyncHelper.WebResults;
using DallaTor.Logging;

namespace DallaTor.Common.SyncHelper
{
    public class DataPuller
    {
        private readonly IConfigurationLoader configLoader;
        private readonly IWebAssistant webAssistant;
        public delegate void HandlePullResponse(WebUpdatesResponseBase response);

        public DataPuller(IConfigurationLoader configLoader)
        {
            this.configLoader = configLoader;
            webAssistant = new WebAssistant(configLoader);
        }

        public void GetAllPending<T>(Type handleType, HandlePullResponse callback) where T : WebUpdatesResponseBase, new()
        {
            int pageIndex = 1;
            List<string> connectorIds = GetConnectorIds();
            if (connectorIds.Count == 0)
                throw new InvalidOperationException("Connector Ids have not been configured, run setup");

            if (callback == null)
                throw new InvalidOperationException("No action was provided");

            var batchSize = int.Parse(configLoader.GetSetting("BatchSize"));

            //iterate through all connector ids, for each connector id we limit the number of results to [batchSize]
            foreach (string connectorId in connectorIds)
            {
                pageIndex = 1;
                var inputs = new Dictionary<string, object>();
                inputs.Add("PMSConnectorId", connectorId);
                inputs.Add("FetchRecordCount", batchSize);
                inputs.Add("PageIndex", pageIndex);

                string endpointKey = FigureOutEndPointBasedOnType(handleType);

                int totalReceived = 0;
                do
                {
                    T pendingData = webAssistant.SubmitPost<T>(endpointKey, urlparams: null, syncData: inputs);
                    pendingData.ConnectorId = connectorId;

                    if (pendingData.IsSuccess)
                    {
                        //call the action to process the response...
                        callback(pendingData);

                        //increment the total received count (so we can dynamically determine if there's more stuff stored on the server)
                        totalReceived += pendingData.ResultSize();
                        pageIndex++;

                        if (pendingData.TotalRecord > batchSize && pendingData.TotalRecord > totalReceived)
                        {
                            //advance the page index so we get the next bundle of data
                            inputs["PageIndex"] = pageIndex;

                            //also add the request id from the previous response to ensure no data is missed
                            if (!inputs.ContainsKey("RequestID"))
                                inputs.Add("RequestID", pendingData.RequestId);
                        }
                        else
                            break;  //no data to loop from and get, break outta here.
                    }
                    else
                    {
                        Logger.Log(string.Format("Invalid web service response for 'GetAllPending' given type of {0}: {1}", handleType.Name, pendingData.Message), Logger.ELogLevel.Error);
                        Logger.Log(string.Format("Failed Batch Id: {0}, Status: {1}, Total: {2}", pendingData.RequestId, pendingData.StatusCode, pendingData.TotalRecord), Logger.ELogLevel.Debug);
                        break;
                    }
                } while (pageIndex < 50);
            }
        }

        private List<string> GetConnectorIds()
        {
            var connectorIds = new List<string>();
            foreach (var storeIndex in configLoader.GetClinicKeys())
            {
                var connId = configLoader.GetSetting(string.Format("{0}{1}", "ClinicID", storeIndex));
                if (!string.IsNullOrWhiteSpace(connId))
                    connectorIds.Add(connId);
            }

            return connectorIds;
        }

        public bool SubmitBatchResponse(Type t, UpdateBatchResponseDTO batchResponse)
        {
            string url = GetBatchResponseUrl(t);
            WebResponseBase result = webAssistant.SubmitPost<WebResponseBase>(url, urlparams: null, syncData: batchResponse);
            if (!result.IsSuccess)
                Logger.Log(string.Format("Failed to submit batch response{0}{1}", Environment.NewLine, JsonHelper.ToJson(batchResponse)), Logger.ELogLevel.Error);
            else
                Logger.Log(string.Format("Batch[{0}] Response Submitted successfully", batchResponse.RequestID), Logger.ELogLevel.Info);

            return result.IsSuccess;
        }

        public IDictionary<EDataTypes, DateTime?> GetServerSideLastSyncDates()
        {
            var dates = new Dictionary<EDataTypes, DateTime?>();
            foreach (var storeIndex in configLoader.GetClinicKeys())
            {
                var inputs = new Dictionary<string, string>();
                inputs.Add("DentrixConnectorId", configLoader.GetSetting(string.Format("{0}{1}", "ClinicID", storeIndex)));
                SyncDetailResponse response = webAssistant.SubmitPost<SyncDetailResponse>("SyncDetail", inputs, null);
                if (response != null && response.ResultSize() > 0)
                {
                    //handle setting the response date for each incoming data type
                    foreach (MethodResponseDetail detail in response.Result)
                    {
                        //since there are more dental data types than there are endpoints in the CWEB LastSyncDate API, we need to tweak the selector logic
                        //example; both EDataTypes.Provider and EDataTypes.Staff would want the "GetStaff" returned date, but we don't want it re-applied to the Provider key
                        //if it's already within the dictionary.  If the values are read alphabetically, then they will be in the order (staff first, then provider)
                        //this logic works for this scenario with no other adjustments
                        foreach (EDataTypes dataType in Enum.GetValues(typeof(EDataTypes)))
                        {
                            if (dataType == EDataTypes.Invalid || dataType == EDataTypes.ServicesInComplete)
                                continue;   //no endpoint for these types
                            if (string.Compare(detail.APIMethods, EndpointHelper.GetEndpointKeyForType(dataType), true, CultureInfo.InvariantCulture) == 0)
                            {
                                if (!dates.ContainsKey(dataType))
                                {
                                    dates.Add(dataType, detail.LastSyncDate);
                                    if (dataType == EDataTypes.Provider)
                                        dates.Add(EDataTypes.Staff, detail.LastSyncDate);
                                    break;      //once the proper datatype is found, we don't need to continue iterating.
                                }
                            }
                        }
                    }
                }
            }

            return dates;
        }



        private string GetBatchResponseUrl(Type t)
        {
            switch (t.Name)
            {
                case "PatientDTO":
                    return "PatientUpdateResponse";
                default:
                    throw new InvalidOperationException(string.Format("Invalid type specified for data puller response: {0}", t.Name));
            }
        }

        private string FigureOutEndPointBasedOnType(Type t)
        {
            switch (t.Name)
            {
                case "PatientDTO":
                    return "RetrievePatientURL";
                default:
                    throw new InvalidOperationException(string.Format("Invalid type specified for data puller: {0}", t.Name));
            }
        }
    }
}
