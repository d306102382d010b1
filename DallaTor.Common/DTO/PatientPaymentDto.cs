using System;

namespace DallaTor.Common.DTO
{
    public class PatientPaymentDto : BaseDTO
    {
        public override int Identifier => paymentId;

        public int paymentId { get; set; }
        public int patid { get; set; }
        public int guarid { get; set; }
        public DateTime procdate { get; set; }
        public DateTime createdate { get; set; }
        public string provid { get; set; }
        public int paymentdefid { get; set; }
        public string paymentdesc { get; set; }
        public decimal amount { get; set; }
        public bool history { get; set; }
        public bool appliedtopayagreement { get; set; }
    }
}
