using DallaTor.Common.Helpers;
using DallaTor.Common.Interfaces;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace DallaTor.Common.SyncHelper.WebResults
{
    public class LoginResponse : WebResponseBase, IWebResultParsable
    {
        public LoginResultDetail Result { get; set; }

        public LoginResponse() : base()
        {
            Result = new LoginResultDetail();
        }

        public override void Parse(string inputResult)
        {
            var resultObj = JsonHelper.FromJson<LoginResponse>(inputResult);
            this.IsSuccess = resultObj.IsSuccess;
            this.Message = resultObj.Message;
            this.StatusCode = resultObj.StatusCode;
            this.Result = resultObj.Result;
        }
    }

    public class SiteLocationResponse
    {
        public int DentrixConnectorId { get; set; }

        public string DentrixConnectorkey { get; set; }

        public int LocationId { get; set; }

        public string LocationName { get; set; }

        public int AccountId { get; set; }
    }

    public class LoginResultDetail
    {
        public string Token { get; set; }
        public List<SiteLocationResponse> DentrixConnectors;
    }

    public class LoginValidateResponse : WebResponseBase, IWebResultParsable
    {
        public override void Parse(string inputResult)
        {
            var resultObj = JsonHelper.FromJson<LoginValidateResponse>(inputResult);
            this.IsSuccess = resultObj.IsSuccess;
            this.StatusCode = resultObj.StatusCode;
            this.Message = resultObj.Message;
        }
    }
}
