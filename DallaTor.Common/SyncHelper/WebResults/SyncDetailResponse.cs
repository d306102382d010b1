using DallaTor.Common.Helpers;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace DallaTor.Common.SyncHelper.WebResults
{
    public class SyncDetailResponse : WebUpdatesResponseBase
    {
        public SyncDetailResponse() : base()
        {
            Result = new List<MethodResponseDetail>();
        }

        public List<MethodResponseDetail> Result { get; set; }

        public override void Parse(string inputResult)
        {
            var resultObj = JsonHelper.FromJson<SyncDetailResponse>(inputResult);
            this.Result = resultObj.Result;
            this.IsSuccess = resultObj.IsSuccess;
            this.StatusCode = resultObj.StatusCode;
            this.Message = resultObj.Message;
        }

        public override int ResultSize()
        {
            if (Result == null)
            {
                return 0;
            }
            return Result.Count;
        }
    }
}
