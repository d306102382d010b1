/*
 * Holds one payment on a patient account as public fields, gives each one a default in the
 * constructor, and maps them to PatientPaymentDto.
 */
using DallaTor.Common.DTO;
using System;

namespace DallaTor.Common.Data
{
    public class PatientPayment : DataObjectBase
    {
        public int paymentid;
        public int patid;
        public int guarid;
        public DateTime procdate;
        public DateTime createdate;
        public string provid;
        public int paymentdefid;
        public string paymentdescript;
        public decimal amount;
        public bool history;
        public bool appliedtopayagreement;

        //Constructor
        public PatientPayment()
        {
            // Dates start at DateTime.MinValue and strings at empty, so GetDto never passes a null
            // provid or description unless a caller assigns one.
            this.automodifiedtimestamp = DateTime.MinValue;
            this.procdate = DateTime.MinValue;
            this.createdate = DateTime.MinValue;
            this.paymentid = 0;
            this.patid = 0;
            this.guarid = 0;
            this.provid = string.Empty;
            this.paymentdefid = 0;
            this.paymentdescript = string.Empty;
            this.amount = default(decimal);
            this.history = false;
            this.appliedtopayagreement = false;
            this.PracticeID = 0;
        }

        /// <summary>
        /// Some names change in the mapping: paymentid becomes paymentId, and paymentdescript
        /// becomes paymentdesc. The as cast yields null for a T that PatientPaymentDto cannot be
        /// converted to.
        /// </summary>
        public override T GetDto<T>()
        {
            return new PatientPaymentDto
            {
                automodifiedtimestamp = automodifiedtimestamp,
                paymentId = this.paymentid,
                patid = this.patid,
                guarid = this.guarid,
                procdate = this.procdate,
                createdate = this.createdate,
                provid = this.provid,
                paymentdefid = paymentdefid,
                paymentdesc = this.paymentdescript,
                amount = this.amount,
                history = this.history,
                appliedtopayagreement = this.appliedtopayagreement,
                PracticeID = PracticeID
            } as T;
        }
    }
}
