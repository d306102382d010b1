/*
 * Holds an insurance link in DTO form as built by InsuranceLink.GetDto: a subscriber and carrier,
 * group data, benefit and deductible usage, and the insured members.
 */
using DallaTor.Common.Data;
using System.Collections.Generic;

namespace DallaTor.Common.DTO
{
    public class InsuredLinkDto : BaseDTO
    {
        public override int Identifier => InsuredId;

        public int InsuredId { get; set; }
        public string SubscriberID { get; set; }
        /// <summary>
        /// SubscriberDetail and InsuredMembers hold the same objects as the source InsuranceLink,
        /// because GetDto assigns the references instead of copying them.
        /// </summary>
        public InsuredPatient SubscriberDetail { get; set; }
        public int CarrierId { get; set; }
        public string GroupName { get; set; }
        public string GroupNumber { get; set; }
        public double BenefitsUsed { get; set; }
        public InsuranceDeductibleWrapper DeductibleUsed { get; set; }
        public List<InsuredPatient> InsuredMembers { get; set; }
    }
}
