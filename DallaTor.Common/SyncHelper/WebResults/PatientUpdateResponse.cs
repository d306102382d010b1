using DallaTor.Common.DTO;
using DallaTor.Common.Helpers;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace DallaTor.Common.SyncHelper.WebResults
{
    public class PatientUpdateResponse : WebUpdatesResponseBase
    {
        public PatientUpdateResponse()
        {
            Result = new List<PatientDTO>();
            this.Message = "No response received";
        }

        public List<PatientDTO> Result { get; set; }

        public override void Parse(string inputResult)
        {
            var resultObj = JsonHelper.FromJson<PatientUpdateResponse>(inputResult);
            if (resultObj != null)
            {
                this.Result = resultObj.Result;
                this.StatusCode = resultObj.StatusCode;
                this.IsSuccess = resultObj.IsSuccess;
                this.Message = resultObj.Message;
                this.TotalRecord = resultObj.TotalRecord;
                this.RequestId = resultObj.RequestId;
            }
        }

        public override int ResultSize()
        {
            return this.Result.Count;
        }
    }
}
