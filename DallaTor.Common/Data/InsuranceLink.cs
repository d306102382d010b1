/*
 * Links an insurance subscriber to a carrier with group data, benefits used, deductible usage and
 * the covered members, and maps it to InsuredLinkDto. The constructor creates the subscriber
 * detail, the deductible wrapper and the member list. The helper properties at the end can
 * therefore read them without null checks.
 */
using DallaTor.Common.DTO;
using System.Collections.Generic;
using System.Linq;

namespace DallaTor.Common.Data
{
    
    public class InsuranceLink : DataObjectBase
    {
        public int InsuredId { get; set; }
        public string SubscriberID { get; set; }
        public InsuredPatient SubscriberDetail { get; set; }
        public int CarrierId { get; set; }
        public string CarrierName { get; set; }
        public string GroupName { get; set; }
        public string GroupNumber { get; set; }
        public double BenefitsUsed { get; set; }
        public InsuranceDeductibleWrapper DeductibleUsed { get; set; }
        public List<InsuredPatient> InsuredMembers { get; set; }
        /// <summary>
        /// SubscriberDetail starts as an empty InsuredPatient, so SubscriberPatId returns that
        /// object's default 0 instead of failing.
        /// </summary>
        public InsuranceLink()
        {
            InsuredId = 0;
            SubscriberID = string.Empty;
            CarrierId = 0;
            SubscriberDetail = new InsuredPatient();
            CarrierId = 0;
            GroupName = string.Empty;
            GroupNumber = string.Empty;
            BenefitsUsed = 0;
            DeductibleUsed = new InsuranceDeductibleWrapper();
            InsuredMembers = new List<InsuredPatient>();
        }

        /// <summary>
        /// The subscriber detail, deductible wrapper and member list are handed over by reference,
        /// so the DTO and this link share them.
        /// </summary>
        public override T GetDto<T>()
        {
            return new InsuredLinkDto
            {
                automodifiedtimestamp = automodifiedtimestamp,
                SubscriberID = this.SubscriberID,
                SubscriberDetail = this.SubscriberDetail,
                CarrierId = this.CarrierId,
                GroupName = GroupName,
                GroupNumber = this.GroupNumber,
                BenefitsUsed = this.BenefitsUsed,
                DeductibleUsed = this.DeductibleUsed,
                InsuredMembers = this.InsuredMembers,
                PracticeID = this.PracticeID,
                InsuredId = this.InsuredId

            } as T;
        }

        //Helper Members
        [System.Web.Script.Serialization.ScriptIgnore]
        public int SubscriberPatId { get { return SubscriberDetail.PatientId; } }
        /// <summary>
        /// Returns the first member's PatientId, or 0 when the list is empty or its first entry is
        /// null. SubscriberPatId above instead reads SubscriberDetail directly. ScriptIgnore keeps
        /// both values out of JavaScriptSerializer output.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        public int FirstInsuredPatientId { get { return this.InsuredMembers.FirstOrDefault()?.PatientId ?? 0; } }

    }
}
