/*
 * Holds a guarantor's balance split into four aging amounts, plus last payment, insurance payment
 * and billing dates, and converts it to AccountAgingDto. The constructor zeroes the amounts and
 * sets the dates to DateTime.MinValue. GetDto then copies every field one to one, including the
 * timestamp and practice id from the base class.
 */
using DallaTor.Common.DTO;
using System;

namespace DallaTor.Common.Data
{
    public class AccountAging : DataObjectBase
    {
        public int guarid { get; set; }
        public DateTime agingDate { get; set; }
        public decimal aging0to30 { get; set; }
        public decimal aging31to60 { get; set; }
        public decimal aging61to90 { get; set; }
        public decimal aging91plus { get; set; }
        public DateTime lastpaymentdate { get; set; }
        public DateTime lastinsurancepaydate { get; set; }
        public DateTime lastbillingdate { get; set; }
        public int billingtype { get; set; }

        /// <summary>
        /// Every field, including the inherited timestamp and PracticeID, gets an explicit default
        /// here, so a DTO built from a fresh instance carries zeros and MinValue dates, never unset
        /// values.
        /// </summary>
        public AccountAging()
        {
            this.automodifiedtimestamp = DateTime.MinValue;
            this.guarid = 0;
            this.agingDate = DateTime.MinValue;
            this.aging0to30 = decimal.Zero;
            this.aging31to60 = decimal.Zero;
            this.aging61to90 = decimal.Zero;
            this.aging91plus = decimal.Zero;
            this.billingtype = 0;
            this.lastpaymentdate = DateTime.MinValue;
            this.lastinsurancepaydate = DateTime.MinValue;
            this.lastbillingdate = DateTime.MinValue;
            this.PracticeID = 0;
        }

        /// <summary>
        /// The result is cast with as, so asking for any T that AccountAgingDto cannot be converted
        /// to by reference returns null rather than throwing.
        /// </summary>
        public override T GetDto<T>()
        {
            return new AccountAgingDto
            {
                automodifiedtimestamp = automodifiedtimestamp,
                guarid = this.guarid,
                agingDate = this.agingDate,
                aging0to30 = this.aging0to30,
                aging31to60 = this.aging31to60,
                aging61to90 = this.aging61to90,
                aging91plus = this.aging91plus,
                lastpaymentdate = this.lastpaymentdate,
                lastinsurancepaydate = this.lastinsurancepaydate,
                lastbillingdate = lastbillingdate,
                billingtype = this.billingtype,
                PracticeID = PracticeID
            } as T;
        }
    }
}
