using DallaTor.Common.Enums;
using System;
using static DallaTor.Common.Enums.EDataTypes;

namespace DallaTor.Common.Helpers
{
    public class EndpointHelper
    {
        public static string GetEndpointKeyForType(EDataTypes dataType)
        {
            switch (dataType)
            {
                case EDataTypes.Appointment:
                    return "AddAppointment";

                case EDataTypes.Adjustments:
                    return "SyncAdjustment";

                case EDataTypes.AccountAging:
                    return "SyncAccountAging";

                case EDataTypes.ChargeRecords:
                    return "SyncPatientCharges";

                case EDataTypes.InsurancePayment:
                    return "SyncInsurancePayment";

                case EDataTypes.Operatory:
                    return "AddOperatory";

                case EDataTypes.Patient:
                    return "AddPatient";

                case EDataTypes.ServicesComplete:
                    return "AddProcedure";

                case EDataTypes.Provider:
                case EDataTypes.Staff:
                    return "InsertProvider";

                case EDataTypes.PatientPayment:
                    return "SyncPatientPayment";

                case EDataTypes.Insurance:
                    return "SyncInsurance";

                case EDataTypes.Insured:
                    return "SyncInsured";

                case EDataTypes.ClinicalNotes:
                    return "SyncClinicalNotes";
            }
            throw new NotSupportedException("The data type specified is not supported");
        }
    }
}
