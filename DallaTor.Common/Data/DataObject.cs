/*
 * Declares the enumerations shared by the data layer: the kinds of data range that can be
 * requested, provider roles, and the practice-management system a record came from.
 */
namespace DallaTor.Common.Data
{
    public enum EDataRangeType
    {
        Invalid = 0,
        PATIENTDATA = 1,
        TRANSACTDATA = 2,
        TXPLANDATA = 3,
        PROVDATA = 4,
        APPOINTDATA = 5,
        ROOMDATA = 6,
        INSURANCEDATA = 7,
        ACCOUNTAGINGDATA = 8,
        ADJUSTMENTDATA =9,
        ACCOUNTAGING =10,
        CHARGEDATA = 11,
        STAFFDATA = 12,
        INSUREDDATA = 13,
        INSURANCEPAYDATA = 14,
        PATIENTPAYDATA = 15,
        CLINICALNOTESDATA = 16,
        LABCASEDATA = 98,
        PLANNEDSERVICE = 99,
        /// <summary>
        /// PATIENTS and the members after it have no explicit values, so they count on from
        /// PLANNEDSERVICE = 99: PATIENTS is 100, APPOINTMENTS is 101, and so on up to
        /// PRACTICE_SCHEDULE at 119.
        /// </summary>
        PATIENTS,
        APPOINTMENTS,
        PROCLOGS,
        ADJUSTMENTS,
        CHARGES,
        PAYMENTS,
        PATIENT_PAYMENTS,
        INSURANCE_PAYMENTS,
        TRANSACTIONS,
        PROVIDERS,
        OPERATORIES,
        STAFF,
        INSURANCE_LINKS,
        ACCOUNT_AGING,
        INSURANCE_CARRIERS,
        INSURED,
        CLINICALNOTES,
        PROVIDER_SCHEDULE,
        OPERATORY_SCHEDULE,
        PRACTICE_SCHEDULE

    };

    /// <summary>
    /// This is a separate type from the EProviderType nested in Provider, which has different
    /// members (Dentist, Specialist, Staff), so the two cannot be cast into each other by meaning.
    /// </summary>
    public enum EProviderType : byte
    {
        Primary,
        Secondary,
        Staff
    }
}

namespace DallaTor.Common.DTO
{
    public enum EDataSource
    {
        Undefined = 0,
        Dentrix,
        OpenDental,
        EagleSoft,
        DentrixEnterprise
    }
}
