/*
 * Collects the constant string keys used for settings and endpoint names. They fall into groups:
 * connection settings, last-sync timestamps, sync and delete endpoints, batch size, login, and
 * patient retrieval.
 */
namespace DallaTor.Common.Interfaces
{
    /// <summary>
    /// These are const fields, so their values are compiled into every assembly that uses them;
    /// changing a value means rebuilding those assemblies.
    /// </summary>
    public static class StandardConfigurationKeys
    {
        /// <summary>
        /// Member names and stored values often differ, for example TokenId is stored as "Token"
        /// and GetSyncDates as "SyncDetail", so callers must use the constant rather than the
        /// member name written as a string.
        /// </summary>
        public const string ApiPath = "API_Path";
        public const string TokenId = "Token";
        public const string ConnectorId = "ConnectorId";
        public const string SyncInterval = "SyncInterval";
        public const string GetSyncDates = "SyncDetail";
        /// <summary>
        /// The last-sync values follow no single pattern. Some end in "Sync" and others in
        /// "SyncTime", LastPatientPaymentSyncTime is stored as "LastPatientPaySyncTime", and
        /// LastInsuranceSyncTime is stored as "LastInsuranceCarrierSyncTime".
        /// </summary>
        public const string LastPatientSyncTime = "LastPatientSync";
        public const string LastProcedureSyncTime = "LastProcedureSync";
        public const string LastAppointmentSyncTime = "LastAppointmentSync";
        public const string LastProviderSyncTime = "LastProviderSync";
        public const string LastOperatorySyncTime = "LastOperatorySync";
        public const string LastInsPaySyncTime = "LastInsPaySyncTime";
        public const string LastAdjustmentSyncTime = "LastAdjustmentSyncTime";
        public const string LastPatientPaymentSyncTime = "LastPatientPaySyncTime";
        public const string LastChargeSyncTime = "LastChargeSyncTime";
        public const string LastAccountAgingSyncTime = "LastAccountAgingSyncTime";
        public const string LastStaffSyncTime = "LastStaffSyncTime";
        public const string LastInsuranceSyncTime = "LastInsuranceCarrierSyncTime";
        public const string LastInsuredSyncTime = "LastInsuredSyncTime";
        public const string LastClinicalNotesSyncTime = "LastClinicalNotesSyncTime";

        /// <summary>
        /// The endpoint keys also depart from their names: SyncProvider is "InsertProvider" rather
        /// than an Add form, and SyncInsuranceCarrier is "SyncInsurance".
        /// </summary>
        public const string BaseAPIURL = "BaseApiURI";
        public const string SyncPatient = "AddPatient";
        public const string SyncProcedure = "AddProcedure";
        public const string SyncProvider = "InsertProvider";
        public const string SyncOperatory = "AddOperatory";
        public const string SyncAppointment = "AddAppointment";
        public const string SyncInsurancePayment = "SyncInsurancePayment";
        public const string SyncAdjustment = "SyncAdjustment";
        public const string SyncPatientPayment = "SyncPatientPayment";
        public const string SyncPatientCharges = "SyncPatientCharges";
        public const string SyncAccountAging = "SyncAccountAging";
        public const string SyncInsuranceCarrier = "SyncInsurance";
        public const string SyncInsured = "SyncInsured";
        public const string SyncClinicalNotes = "SyncClinicalNotes";
        /// <summary>
        /// DeletePatient's value is plural ("DeletePatients"), while DeletePatientCharges' value is
        /// singular ("DeletePatientCharge").
        /// </summary>
        public const string DeletePatient = "DeletePatients";
        public const string DeleteProcedure = "DeleteProcedure";
        public const string DeleteAppointment = "DeleteAppointment";
        public const string DeleteProvider = "DeleteProvider";
        public const string DeleteOperatory = "DeleteOperatory";
        public const string DeleteInsurancePayment = "DeleteInsurancePayment";
        public const string DeleteAdjustment = "DeleteAdjustment";
        public const string DeletePayment = "DeletePayment";
        public const string DeletePatientCharges = "DeletePatientCharge";
        public const string DeleteInsured = "DeleteInsured";
        public const string DeleteInsuranceCarrier = "DeleteInsuranceCarrier";
        public const string DeleteClinicalNotes = "DeleteClinicalNotes";

        public const string BatchSize = "BatchSize";

        public const string ValidateTokenUrl = "ValidateToken";
        public const string LoginUrl = "Login";

        /// <summary>
        /// The response key's value, "PatientUpdateResponse", does not match its member name
        /// RetrievePatientResponseUrl.
        /// </summary>
        public const string RetrievePatientURL = "RetrievePatientURL";
        public const string RetrievePatientResponseUrl = "PatientUpdateResponse";
        public const string RequestID = "RequestID";
        public const string ClinicIdBase = "ClinicID";
    }
}
