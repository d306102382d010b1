using System;

namespace DallaTor.Common.DTO
{
    public class ProcedureDTO : BaseDTO
    {
        public override int Identifier => procid;

        public int procid { get; set; }
        public int chartstatus { get; set; }
        public string chartstatusstring { get; set; }
        public DateTime procdate { get; set; }
        public DateTime createdate { get; set; }
        public int patid { get; set; }
        public int guarid { get; set; }
        public string provid { get; set; }
        public decimal amount { get; set; }
        public string adacode { get; set; }
        public string adadescription { get; set; }
        public int toothrangestart { get; set; }
        public int toothrangeend { get; set; }
        public string surfacestring { get; set; }
        public string surfacebytes { get; set; }
        public int claimid { get; set; }
        public decimal amountpreauth { get; set; }
        public decimal amountsecpreauth { get; set; }
        public decimal amountpriminsest { get; set; }
        public decimal amountsecinsest { get; set; }
        public decimal amountpriminspaid { get; set; }
        public decimal amountsecinspaid { get; set; }
        public DateTime startdate { get; set; }
        public DateTime completiondate { get; set; }
        public decimal amountlab { get; set; }
        public string labcode { get; set; }
        public int preauthid { get; set; }
        public int authstatus { get; set; }
        public int secauthstatus { get; set; }
        public int txcaseid { get; set; }
        public bool donotbillinsurance { get; set; }
        public bool history { get; set; }
        public int proccodeid { get; set; }
        public string authstatusstring { get; set; }
        public string secauthstatusstring { get; set; }
        public int refid { get; set; }
        public byte reftype { get; set; }
    }
}
