/*
 * Contract that a practice-database plugin implements so the host can activate it, pull data by
 * category and write some data back. Almost every query and save takes its arguments as a single
 * string and returns an ApiResponse, so the argument format is left to each implementation.
 * Construct, Activate and GetPluginAttributes take no arguments, and Construct is the only method
 * that returns nothing. Two read-only flags tell callers whether change timestamps and patient
 * saving are supported, and ValidateRecords checks records passed in the same string form.
 */
using DallaTor.Common.SyncHelper;

namespace DallaTor.Common.Interfaces
{
    public interface IPluginWrapper
    {
        void Construct();
        ApiResponse Activate();
        ApiResponse GetDataRange(string inputArgs);
        ApiResponse GetPracticeData(string inputArgs);
        ApiResponse GetProviders(string inputArgs);
        ApiResponse GetStaff(string inputArgs);
        ApiResponse GetPatients(string inputArgs);
        ApiResponse GetConditions(string inputArgs);
        ApiResponse GetInsurance(string inputArgs);
        ApiResponse GetInsured(string args);
        ApiResponse GetPaymentPlans(string inputArgs);
        ApiResponse GetAppointments(string inputArgs);
        ApiResponse GetAppointPatients(string inputArgs);
        ApiResponse GetTransactions(string inputArgs);
        ApiResponse GetTransactPatients(string inputArgs);
        ApiResponse GetPlannedServices(string inputArgs);
        ApiResponse GetPlannedServicesUnbound(string inputArgs);
        ApiResponse GetServices(string inputArgs);
        ApiResponse SavePatients(string inputArgs);
        ApiResponse SaveAppointments(string inputArgs);
        ApiResponse SaveOther(string inputArgs);
        ApiResponse GetPluginAttributes();
        ApiResponse GetRooms(string inputArgs);
        bool AutoModifiedTimestampSupported { get; }
        bool SupportsPatientSave { get; }

        ApiResponse ValidateRecords(string inputArgs);
        ApiResponse GetPatientPayments(string args);
        ApiResponse GetPatientCharges(string args);
        ApiResponse GetAccountAging(string args);
        ApiResponse GetInsurancePayments(string args);
        ApiResponse GetAdjustments(string args);
        ApiResponse GetClinicalNotes(string args);
    }
}
