using System;
using System.Web.Script.Serialization;

namespace DallaTor.Common.DTO
{
    public class AccountAgingDto : BaseDTO
    {
        public override int Identifier => this.guarid;

        public int guarid { get; set; }

        public int billingtype { get; set; }

        public DateTime agingDate { get; set; }

        public decimal aging0to30 { get; set; }

        public decimal aging31to60 { get; set; }

        public decimal aging61to90 { get; set; }

        public decimal aging91plus { get; set; }

        public DateTime lastpaymentdate { get; set; }

        public DateTime lastinsurancepaydate { get; set; }

        public DateTime lastbillingdate { get; set; }
    }
}
