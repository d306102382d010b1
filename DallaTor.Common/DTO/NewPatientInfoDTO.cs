/*
 * Collects contact details for a patient who has no patient id yet. It starts with an empty name
 * and empty lists, so HasRequiredPatientInformation can count entries without null checks.
 */
using System.Collections.Generic;

namespace DallaTor.Common.DTO
{
    public class NewPatientInfoDTO
    {
        public string PatientName { get; set; }
        public List<Address> Addresses { get; set; }
        public List<Phone> PhoneNumbers { get; set; }
        public List<string> EmailAdresses { get; set; }

        public NewPatientInfoDTO()
        {
            this.PatientName = "";
            this.Addresses = new List<Address>();
            this.PhoneNumbers = new List<Phone>();
            this.EmailAdresses = new List<string>();
        }

        /// <summary>
        /// A new patient needs a name and a way to be reached
        /// </summary>
        public bool HasRequiredPatientInformation()
        {
            // Addresses are not counted. For example, a name plus one email passes, while a name
            // plus only an address fails.
            return !string.IsNullOrWhiteSpace(PatientName) && (PhoneNumbers.Count > 0 || EmailAdresses.Count > 0);
        }
    }
}
