/*
 * Names the entry points a plugin type may expose. PluginExecutionWrapper looks up each name from
 * GetAll by reflection on the plugin type, so each string must exactly match a public method name
 * there. Each string value equals its constant's name, but some wrapper methods use a differently
 * named constant.
 */
namespace DallaTor.Common.SyncHelper
{
    public static class MethodConstants
    {
        public const string Activate = @"Activate";

        public const string GetDataRange = @"GetDataRange";
        /// <summary>
        /// Used by PluginExecutionWrapper.GetPracticeData, so the plugin method is GetPractice even
        /// though the wrapper method is not.
        /// </summary>
        public const string GetPractice = @"GetPractice";
        public const string GetProviders = @"GetProviders";
        public const string GetStaff = @"GetStaff";
        public const string GetRooms = @"GetRooms";
        public const string GetPatients = @"GetPatients";
        public const string GetConditions = @"GetConditions";
        public const string GetInsurance = @"GetInsurance";
        public const string GetInsured = @"GetInsured";
        public const string GetPaymentPlans = @"GetPaymentPlans";
        public const string GetAppointments = @"GetAppointments";
        public const string GetAppointPatients = @"GetAppointPatients";
        public const string GetTransactions = @"GetTransactions";
        public const string GetTransactPatients = @"GetTransactPatients";
        public const string GetPlannedServices = @"GetPlannedServices";
        public const string GetPlannedServicesUnbound = @"GetPlannedServicesUnbound";
        public const string GetServices = @"GetServices";
        public const string SavePatients = @"SavePatients";
        public const string SaveAppointments = @"SaveAppointments";
        public const string SaveOther = @"SaveOther";
        /// <summary>
        /// Invoked with no argument; its JSON results feed the wrapper's cached capability flags.
        /// </summary>
        public const string GetPluginAttributes = @"GetPluginAttributes";

        public const string ValidateRecords = @"ValidateRecords";
        public const string GetPatientPayments = @"GetPatientPayments";
        public const string GetPatientCharges = @"GetPatientCharges";
        public const string GetAccountAging = @"GetAccountAging";
        public const string GetInsurancePayments = @"GetInsurancePayments";
        /// <summary>
        /// Used by PluginExecutionWrapper.GetAdjustments rather than by a wrapper method of the
        /// same name.
        /// </summary>
        public const string GetPatientAdjustments = @"GetPatientAdjustments";
        public const string GetClinicalNotes = @"GetClinicalNotes";

        /// <summary>
        /// Builds a new array on each call, holding all 29 constants. A constant left out of it is
        /// never resolved by PluginExecutionWrapper, and calls to it get the unsupported-function
        /// response.
        /// </summary>
        public static string[] GetAll()
        {
            return new[] { Activate, GetDataRange, GetPractice, GetProviders, GetStaff, GetPatients, GetConditions, GetInsurance, GetPaymentPlans, GetAppointments, GetAppointPatients, GetTransactions, GetTransactPatients, GetPlannedServices, GetPlannedServicesUnbound, GetServices, SavePatients, SaveAppointments, SaveOther, GetPluginAttributes, GetRooms, GetInsured, ValidateRecords, GetPatientPayments, GetPatientCharges, GetAccountAging, GetInsurancePayments, GetPatientAdjustments, GetClinicalNotes };
        }
    }
}
