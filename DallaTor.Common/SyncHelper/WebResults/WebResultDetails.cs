using System.Collections.Generic;

namespace DallaTor.Common.SyncHelper.WebResults
{
    ////{"ReceivedRecords":1,"TotalInsertedRecord":1,"TotalNotInsertedRecord":0,
    ////    "InsertedList":[{"DentrixId":401,"RLId":425059,"ErrorMessage":null}],"NotInsertedList":[]}
    public class IndividualResultRecord
    {
        public int DentrixId { get; set; }
        public int RLId { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class WebResultDetails
    {
        public int ReceivedRecords { get; set; }

        public int TotalInsertedRecord { get; set; }

        public int TotalNotInsertedRecord { get; set; }

        public List<IndividualResultRecord> InsertedList { get; set; }

        public List<IndividualResultRecord> NotInsertedList { get; set; }
    }
}
