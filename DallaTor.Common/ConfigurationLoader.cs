/*
 * Reads and writes application settings in a .NET Configuration object held in one static field,
 * so every loader in the process shares the configuration last passed to the constructor that
 * takes one. GetSetting returns a stored value when the key exists and otherwise falls back to
 * DefaultValue. DefaultValue's API path entries call GetSetting again, so they pick up a stored
 * "API_Path". SaveSetting adds or updates a key and writes the configuration out at once. Clinic
 * entries are stored as "ClinicID" followed by a number; ClinicsRegistered detects them and
 * GetClinicKeys parses them back into integers.
 */
using DallaTor.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace DallaTor.Common
{
    public class ConfigurationLoader : IConfigurationLoader
    {
        /// <summary>
        /// Only stored keys count here; DefaultValue has no clinic entries, so a fresh
        /// configuration gives false.
        /// </summary>
        public bool ClinicsRegistered => configuration.AppSettings.Settings.AllKeys.Any(k => k.StartsWith("ClinicID"));

        /// <summary>
        /// Static, so it is shared by all instances; the constructor taking a Configuration
        /// replaces it for every loader, including ones created earlier.
        /// </summary>
        static Configuration configuration;

        /// <summary>
        /// Reuses the configuration set earlier through the other constructor; creating a loader
        /// this way first in the process throws InvalidOperationException.
        /// </summary>
        public ConfigurationLoader()
        {
            if (configuration == null)
                throw new InvalidOperationException("A configuration must first be specified");
        }

        /// <summary>
        /// Must run before any parameterless construction. Each call overwrites the shared field,
        /// so the latest configuration wins everywhere.
        /// </summary>
        public ConfigurationLoader(Configuration configuration)
        {
            ConfigurationLoader.configuration = configuration;
        }

        /// <summary>
        /// Missing keys do not fail: they go to DefaultValue, which gives an empty string for keys
        /// it does not know, so callers test for blank rather than null.
        /// </summary>
        public string GetSetting(string key)
        {
            if (configuration.AppSettings.Settings[key] != null)
                return configuration.AppSettings.Settings[key].Value;
            else
                return DefaultValue(key);
        }

        /// <summary>
        /// Adds the key if absent, otherwise overwrites its value. A value saved here hides the
        /// DefaultValue entry for that key from then on.
        /// </summary>
        public void SaveSetting(string key, string value)
        {
            if (configuration.AppSettings.Settings[key] == null)
                configuration.AppSettings.Settings.Add(key, value);
            else
                configuration.AppSettings.Settings[key].Value = value;

            // Saving inside every call writes the whole configuration back each time, so a loop of
            // SaveSetting calls writes once per key.
            configuration.Save();
        }

        /// <summary>
        /// Values are returned as strings because GetSetting hands them back unchanged.
        /// </summary>
        public string DefaultValue(string key)
        {
            switch (key)
            {
                case "BatchSize":
                    return 500.ToString();
                case "SyncInterval":
                    return 600000.ToString();    //  60000 = 1 Minute

                case "BaseApiURI":
                    return "https://sync-api.example";

                case "API_Path":
                    return "RLAPI";

                // Path defaults are built from GetSetting("API_Path"), so a stored API_Path
                // changes all of them; with none stored, "AddPatient" yields
                // "/RLAPI/api/PatientReward/AddPatient".
                case "AddPatient":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/AddPatient";

                case "DeletePatients":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/DeletePatients";

                case "AddProcedure":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/AddPatientProcedure";

                case "DeleteProcedure":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/DeleteProcedure";

                case "AddAppointment":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/AddAppointments";

                case "DeleteAppointment":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/DeleteAppointments";

                case "InsertProvider":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/InsertProvider";

                case "DeleteProvider":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/DeleteProvider";

                case "AddOperatory":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/AddOperatory";

                case "DeleteOperatory":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/DeleteOperatory";

                case "SyncInsurancePayment":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/AddInsurancePayment";

                case "DeleteInsurancePayment":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/DeleteInsurancePayment";

                case "SyncInsurance":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/AddInsuranceCarrier";

                case "DeleteInsuranceCarrier":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/DeleteInsuranceCarrier";

                case "SyncInsured":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/AddInsuredRecord";

                case "DeleteInsured":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/DeleteInsuredRecord";

                case "SyncPatientPayment":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/AddStandardPayment";

                case "DeletePayment":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/DeleteStandardPayment";

                case "SyncAdjustment":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/AddAdjustmentDetails";

                case "DeleteAdjustment":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/DeleteAdjustmentDetails";

                case "SyncPatientCharges":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/AddFinanceCharges";

                case "DeletePatientCharge":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/DeleteFinanceCharges";

                case "SyncAccountAging":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/AddPatientAccountAgingDetails";

                case "SyncClinicalNotes":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/AddClinicalNote";

                case "DeleteClinicalNotes":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/DeleteClinicalNote";

                case "RetrievePatientURL":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/RetrievePatient";

                case "PatientUpdateResponse":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/PMSPatientResponse";

                case "LogRequestExplicitly":
                    return false.ToString();

                case "LogSql":
                    return false.ToString();

                case "Login":
                    return $"/{GetSetting("API_Path")}/api/PMS/Login";

                case "ValidateToken":
                    return $"/{GetSetting("API_Path")}/api/PMS/ValidateToken";

                case "QuerySize":
                    return "1000";

                case "Plugin":
                    return "DXONE";

                case "SyncDetail":
                    return $"/{GetSetting("API_Path")}/api/PatientReward/DentrixSyncDetail";

                // Any other key, including "Token" and "ConnectorId", falls through to an empty
                // string.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Scans every stored key that contains "ClinicID" and parses the text after it as an
        /// integer, e.g. "ClinicID12" gives 12. Results follow the configuration's key order.
        /// </summary>
        public List<int> GetClinicKeys()
        {
            var clinicInts = new List<int>();
            foreach (var configKey in configuration.AppSettings.Settings.AllKeys)
            {
                // Is this a Clinic?
                if (configKey.Contains("ClinicID"))
                {
                    // Extract the ID
                    string clinicID = configKey.Substring(configKey.IndexOf("ClinicID") + "ClinicID".Length);
                    // Convert.ToInt32 throws FormatException when the suffix is not a number, e.g.
                    // "ClinicIDmain", or when a bare "ClinicID" key leaves it empty, so one
                    // malformed key aborts the whole call.
                    clinicInts.Add(Convert.ToInt32(clinicID));
                }
            }

            return clinicInts;
        }
    }
}
