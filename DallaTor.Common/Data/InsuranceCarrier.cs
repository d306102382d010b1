/*
 * Models an insurance carrier: plan ids, benefit maximums, deductibles, and a flat address, phone
 * and email, along with the small classes that hold those amounts. GetDto copies the plan fields
 * to InsuranceCarrierDto. It then folds the flat contact fields into the DTO's address, phone and
 * email lists, adding each only when its main value is not blank. Deductibles nest three
 * InsuranceDeductibleInfo sets inside an InsuranceDeductibleWrapper.
 */
using DallaTor.Common.DTO;
using System.Security.Cryptography;

namespace DallaTor.Common.Data
{
    /// <summary>
    /// Three deductible amounts for one scope; each is 0 until set.
    /// </summary>
    public class InsuranceDeductibleInfo
    {
        public double Standard { get; set; }
        public double Preventive { get; set; }
        public double Other { get; set; }

        public InsuranceDeductibleInfo()
        {

        }
    }

    /// <summary>
    /// Benefit maximums for a person, a family and a lifetime, each 0 until set.
    /// </summary>
    public class InsuranceBenefitData
    {
        public double Person { get; set; }
        public double Family { get; set; }
        public double Lifetime { get; set; }

        public InsuranceBenefitData()
        {

        }
    }


    public class InsuranceCarrier : DataObjectBase
    {
        public int CarrierID { get; set; }
        public int InsuranceType { get; set; }
        /// <summary>
        /// Name is an alias: reading or writing it goes through CarrierName, so the two always
        /// agree.
        /// </summary>
        public string Name { get { return this.CarrierName; } set { this.CarrierName = value; } }
        public string CarrierName { get; set; }
        public string GroupName { get; set; }
        public string GroupNumber { get; set; }
        public int CoverageTableId { get; set; }
        public int RenewalMonth { get; set; }
        public int FeeScheduleId { get; set; }
        public string PayorId { get; set; }
        public InsuranceBenefitData MaxBenfits { get; set; }
        public InsuranceDeductibleWrapper DeductibleInfo { get; set; }

        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zipcode { get; set; }
        public string WorkPhone { get; set; }
        public string WorkExt { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// The benefit and deductible holders are created up front, so readers need no null check
        /// unless a caller replaces them.
        /// </summary>
        public InsuranceCarrier()
        {
            this.MaxBenfits = new InsuranceBenefitData();
            this.DeductibleInfo = new InsuranceDeductibleWrapper();
        }

        public override T GetDto<T>()
        {
            // MaxBenfits and DeductibleInfo are passed by reference, so the DTO and this carrier
            // share those objects, and a change through one is seen by the other.
            var returnVal = new InsuranceCarrierDto
            {
                automodifiedtimestamp = automodifiedtimestamp,
                CarrierID = CarrierID,
                InsuranceType = InsuranceType,
                CarrierName = CarrierName,
                GroupName = GroupName,
                GroupNumber = GroupNumber,
                CoverageTableId = CoverageTableId,
                RenewalMonth = RenewalMonth,
                FeeScheduleId = FeeScheduleId,
                PayorId = PayorId,
                MaxBenfits = MaxBenfits,
                DeductibleInfo = DeductibleInfo,
                PracticeID = PracticeID
            };

            // An address entry is added only when Address1 has text. Street2, City, State and the
            // zip code are copied as they are, even if null or empty, into the Addresses list the
            // DTO provides.
            if(!string.IsNullOrWhiteSpace(Address1))
            {
                returnVal.Addresses.Add(new Address()
                {
                    DentrixId = 123,
                    Street1 = Address1,
                    Street2 = Address2,
                    City = City,
                    State = State,
                    ZipCode = Zipcode
                });
            }

            // A blank WorkPhone adds nothing. Otherwise one Work entry is added, holding only the
            // digits of WorkPhone.
            PopulatePhone(returnVal.PhoneNumbers, Phone.EPhoneType.Work, this.WorkPhone, this.WorkExt);
            // A non-blank email is added unchanged.
            if (!string.IsNullOrWhiteSpace(this.Email)) { returnVal.Emails.Add(this.Email); }

            return returnVal as T;
        }
    }

    /// <summary>
    /// Groups the person, family and lifetime deductible sets. Each is created empty, so callers
    /// can set amounts without creating the holders first.
    /// </summary>
    public class InsuranceDeductibleWrapper
    {
        public InsuranceDeductibleWrapper()
        {
            this.Person = new InsuranceDeductibleInfo();
            this.Family = new InsuranceDeductibleInfo();
            this.Lifetime = new InsuranceDeductibleInfo();
        }

        public InsuranceDeductibleInfo Person { get; set; }
        public InsuranceDeductibleInfo Family { get; set; }
        public InsuranceDeductibleInfo Lifetime { get; set; }
    }
}
