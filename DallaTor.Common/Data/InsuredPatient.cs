/*
 * Describes one insured person within an insurance link: name, gender, birth date, relation,
 * coverage position, and benefit and deductible use. It has no DTO form of its own, because GetDto
 * always throws NotSupportedException. Instead, instances travel inside InsuranceLink and
 * InsuredLinkDto as they are.
 */
using DallaTor.Common.DTO;
using System;

namespace DallaTor.Common.Data
{
    public class InsuredPatient : DataObjectBase
    {
        public int PatientId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public int Gender { get; set; }
        public DateTime DOB { get; set; }
        /// <summary>
        /// BirthDate reads and writes DOB, so both names always hold the same value.
        /// </summary>
        public DateTime BirthDate { get { return DOB; } set { DOB = value; } }
        /// <summary>
        /// ScriptIgnore keeps SSN out of JavaScriptSerializer output.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        public string SSN { get; set; }
        public double BenefitsUsed { get; set; }
        public int InsuranceType { get; set; }
        public int InsurancePosition { get; set; }
        public int RelationToInsured { get; set; }
        /// <summary>
        /// No default is set, so this stays null until assigned.
        /// </summary>
        public InsuranceDeductibleWrapper DeductibleInfo { get; set; }

        public override T GetDto<T>()
        {
            throw new NotSupportedException();
        }
    }
}
