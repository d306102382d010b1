using System;

namespace DallaTor.Common.DTO
{
    public class PatientAdjustmentDto : BaseDTO
    {
        public override int Identifier => adjustId;

        public DateTime procdate { get; set; }
        public DateTime createdate { get; set; }
        public int adjustId { get; set; }
        public int patid { get; set; }
        public int guarid { get; set; }
        public int claimid { get; set; }
        public int adjusttype { get; set; }
        public string adjusttypestring { get; set; }
        public int adjustdefid { get; set; }
        public string adjustdescript { get; set; }
        public decimal amount { get; set; }
        public bool history { get; set; }
        public bool appliedtopayagreement { get; set; }
        public string provid { get; set; }
    }
}
