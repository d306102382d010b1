/*
 * Holds one account adjustment as public fields and maps it to PatientAdjustmentDto. No
 * constructor is given, so the string fields start null and the dates start at DateTime.MinValue
 * unless set.
 */
using DallaTor.Common.DTO;
using System;

namespace DallaTor.Common.Data
{
    public class Adjustment : DataObjectBase
    {
        public DateTime procdate;
        public DateTime createdate;
        public int adjustid;
        public int patid;
        public int guarid;
        public int claimid;
        public int adjusttype;
        public int adjustdefid;
        public string provid;
        public string adjusttypestring;
        public string adjustdescript;
        public decimal amount;
        public bool history;
        public bool appliedtopaymentagreement;

        /// <summary>
        /// Some names change in the mapping: adjustid becomes adjustId, and
        /// appliedtopaymentagreement becomes appliedtopayagreement. The as cast yields null for any
        /// T that PatientAdjustmentDto cannot be converted to by reference.
        /// </summary>
        public override T GetDto<T>()
        {
            return new PatientAdjustmentDto
            {
                automodifiedtimestamp = automodifiedtimestamp,
                procdate = this.procdate,
                createdate = this.createdate,
                adjustId = this.adjustid,
                patid = this.patid,
                guarid = this.guarid,
                claimid = this.claimid,
                adjusttype = this.adjusttype,
                adjusttypestring = this.adjusttypestring,
                adjustdefid = this.adjustdefid,
                adjustdescript = this.adjustdescript,
                amount = this.amount,
                history = this.history,
                appliedtopayagreement = this.appliedtopaymentagreement,
                provid = this.provid,
                PracticeID = this.PracticeID
            } as T;
        }
    }
}
