using DallaTor.Common.Data;
using System.Collections.Generic;

namespace DallaTor.Common.DTO
{
    public class InsuranceCarrierDto : BaseDTO
    {
        public override int Identifier => CarrierID;
        public int CarrierID { get; set; }

        public int InsuranceType { get; set; }

        public string Name { get => CarrierName; set => CarrierName = value; }

        public string CarrierName { get; set; }

        public string GroupName { get; set; }

        public string GroupNumber { get; set; }

        public int CoverageTableId { get; set; }

        public int RenewalMonth { get; set; }

        public int FeeScheduleId { get; set; }

        public string PayorId { get; set; }

        public InsuranceBenefitData MaxBenfits { get; set; }

        public InsuranceDeductibleWrapper DeductibleInfo { get; set; }

        public List<string> Emails { get; set; }

        public List<Phone> PhoneNumbers { get; set; }

        public List<Address> Addresses { get; set; }
        public InsuranceCarrierDto()
        {
            CarrierID = 0;
            InsuranceType = 0;
            CarrierName = string.Empty;
            GroupName = string.Empty;
            GroupNumber = string.Empty;
            CoverageTableId = 0;
            FeeScheduleId = 0;
            RenewalMonth = 1;
            PayorId = string.Empty;
            MaxBenfits = new InsuranceBenefitData();
            DeductibleInfo = new InsuranceDeductibleWrapper()
            {
                Person = new InsuranceDeductibleInfo(),
                Family = new InsuranceDeductibleInfo(),
                Lifetime = new InsuranceDeductibleInfo()
            };
            Emails = new List<string>();
            PhoneNumbers = new List<Phone>();
            Addresses = new List<Address>();
        }
    }
}
