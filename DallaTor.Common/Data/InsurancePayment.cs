/*
 * Holds one insurance payment tied to a claim, patient and guarantor. It maps every property onto
 * InsurancePaymentDto, adding the change timestamp and practice id from the base class.
 */
using DallaTor.Common.DTO;
using System;

namespace DallaTor.Common.Data
{
    public class InsurancePayment : DataObjectBase
    {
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

        /// <summary>
        /// No constructor sets defaults, so provid and inspaydescript stay null unless set.
        /// paymentid becomes the DTO's identifier, and the as cast gives null for any T unrelated
        /// to InsurancePaymentDto.
        /// </summary>
        public override T GetDto<T>()
        {
            return new InsurancePaymentDto
            {
                automodifiedtimestamp = automodifiedtimestamp,
                procdate = this.procdate,
                createdate = this.createdate,
                paymentid = this.paymentid,
                patid = this.patid,
                guarid = this.guarid,
                claimid = this.claimid,
                inspaytype = inspaytype,
                inspaydescript = this.inspaydescript,
                provid = this.provid,
                amount = this.amount,
                history = this.history,
                PracticeID = PracticeID
        } as T;        
        }
    }
}
