using System.Web.Script.Serialization;

namespace DallaTor.Common.SyncHelper
{
    /// <summary>
    /// The reply of every plugin call, passed between the plugin and the wrapper as json
    /// </summary>
    public class ApiResponse
    {
        public string Error { get; set; }
        public string Results { get; set; }
        public int Count { get; set; }

        [ScriptIgnore]
        public bool WasSuccessful => Error == "OK";

        public ApiResponse()
        {
        }

        public ApiResponse(string error, int errorCode, string results)
        {
            Error = error;
            Results = results;
        }
    }
}
