/*
 * Holds one charge on a patient account and maps it field for field to ChargeDto, carrying over
 * the change timestamp and practice id from the base class.
 */
using DallaTor.Common.DTO;
using System;

namespace DallaTor.Common.Data
{
    public class Charge : DataObjectBase
    {
        public int chargeId { get; set; }
        public int patid { get; set; }
        public int guarid { get; set; }
        public DateTime procdate { get; set; }
        public DateTime createdate { get; set; }
        public string provid { get; set; }
        public int chargetype { get; set; }
        public string chargetypestring { get; set; }
        public decimal amount { get; set; }
        public bool history { get; set; }

        /// <summary>
        /// Every property is copied as is. With no constructor, provid and chargetypestring stay
        /// null unless set, and the as cast returns null when T is unrelated to ChargeDto.
        /// </summary>
        public override T GetDto<T>()
        {
            return new ChargeDto
            {
                automodifiedtimestamp = automodifiedtimestamp,
                chargeId = this.chargeId,
                patid = this.patid,
                guarid = this.guarid,
                procdate = this.procdate,
                createdate = this.createdate,
                provid = this.provid,
                chargetype = this.chargetype,
                chargetypestring = this.chargetypestring,
                amount = this.amount,
                history = this.history,
                PracticeID = PracticeID
            } as T;
        }
    }
}
