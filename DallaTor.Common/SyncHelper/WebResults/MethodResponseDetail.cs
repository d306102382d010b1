using System;
using System.Web.Script.Serialization;

namespace DallaTor.Common.SyncHelper.WebResults
{
    public class MethodResponseDetail
    {
        public string APIMethods { get; set; }
        public DateTime? LastSyncDate { get; set; }
    }
}
