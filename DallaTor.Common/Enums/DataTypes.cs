/*
 * Declares enumerations for the kinds of synced data, note types and sync outcome. Each one
 * reserves 0 as Invalid, so a default, unset value cannot be mistaken for a real member.
 */
namespace DallaTor.Common.Enums
{
    public enum EDataTypes
    {
        Invalid = 0,
        Patient,
        ServicesComplete,
        Provider,
        Appointment,
        Operatory,
        InsurancePayment,
        Adjustments,
        PatientPayment,
        ChargeRecords,
        AccountAging,
        Staff,
        Insurance,
        Insured,
        ServicesInComplete,
        ClinicalNotes
    }

    public enum ENoteType
    {
        Invalid = 0,
        Clinical,
        Fail
    }

    public enum ESyncStatus
    {
        Invalid = 0,
        Failed,
        Success
    }
}
