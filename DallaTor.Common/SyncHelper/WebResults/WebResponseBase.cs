using DallaTor.Common.Enums;
using DallaTor.Common.Helpers;
using DallaTor.Common.Interfaces;
using DallaTor.Logging;
using System;

namespace DallaTor.Common.SyncHelper.WebResults
{
    public class WebResponseBase : IWebResultParsable
    {
        public int StatusCode { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public string EndPointKey { get; set; }
        public EDataTypes DataType { get; set; }

        public WebResponseBase()
        {
            this.StatusCode = 400;
            this.IsSuccess = false;
            this.Message = string.Empty;
        }

        public virtual void Parse(string inputResult)
        {
            try
            {
                var resultObj = JsonHelper.FromJson<WebResponseBase>(inputResult);
                if (resultObj != null)
                {
                    this.IsSuccess = resultObj.IsSuccess;
                    this.StatusCode = resultObj.StatusCode;
                    this.Message = resultObj.Message;
                    this.EndPointKey = resultObj.EndPointKey;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Failed to deserialize {0}: {1}{2}", this.GetType().Name, ex.Message, (ex.InnerException != null) ? ex.InnerException.Message : string.Empty), Logger.ELogLevel.Error);
                Logger.Log(string.Format("Deserialize Failure Stack Trace: {0}", ex.StackTrace), Logger.ELogLevel.Debug);
                throw;
            }
        }
    }
}
