using System.Web.Script.Serialization;

namespace DallaTor.Common.SyncHelper.WebResults
{
    public class WebUpdatesResponseBase:WebResponseBase
    {
        public string RequestId { get; set; }

        public string ConnectorId { get; set; }
        public WebUpdatesResponseBase()
        {
            RequestId = string.Empty;
        }

        public int TotalRecord { get; set; }

        public virtual int ResultSize()
        {
            return 0;
        }
    }

   
}
