/*
 * Carries one insurance payment in DTO form, as filled by InsurancePayment.GetDto, with paymentid
 * doubling as the identifier the BaseDTO contract exposes.
 */
using System;

namespace DallaTor.Common.DTO
{
    public class InsurancePaymentDto : BaseDTO
    {
        public override int Identifier => paymentid;

        public DateTime procdate { get; set; }
        public DateTime createdate { get; set; }
        public int paymentid { get; set; }
        public int patid { get; set; }
        public int guarid { get; set; }
        public int claimid { get; set; }
        public int inspaytype { get; set; }
        public string provid { get; set; }
        public string inspaydescript { get; set; }
        public decimal amount { get; set; }
        public bool history { get; set; }
    }
}
