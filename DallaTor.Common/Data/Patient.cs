/*
 * Holds one patient record from the practice database and flattens it into a PatientDTO through
 * GetDto, which overrides DataObjectBase's conversion hook. Single address, email and phone fields
 * become entries in the DTO's lists, and the numeric status is turned into a label. The base
 * class's timestamp and practice ID are carried over. The result is returned through an "as" cast,
 * so a caller asking for any T that PatientDTO cannot be converted to gets null.
 */
using DallaTor.Common.DTO;
using DallaTor.Common.SyncHelper;
using System;

namespace DallaTor.Common.Data
{
    public class Patient : DataObjectBase
    {
        public int PatientID { get; set; }
        public string PatientGUID { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MI { get; set; }
        public string PrefName { get; set; }
        public string Salutation { get; set; }
        public int ResponsiblePartyID { get; set; }
        public int AddressID { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zipcode { get; set; }
        public string HomePhone { get; set; }
        public string WorkPhone { get; set; }
        public string WorkExt { get; set; }
        public string OtherPhone { get; set; }
        public string MobilePhone { get; set; }
        public string FaxPhone { get; set; }
        public string ChartNumber { get; set; }
        public string DentistPreferred { get; set; }
        public string DentistLastName { get; set; }
        public string DentistFirstName { get; set; }
        public string HygienistPreferred { get; set; }
        public string HygienistLastName { get; set; }
        public string HygienistFirstName { get; set; }
        public int Gender { get; set; }
        public int Status { get; set; }
        public DateTime DOB { get; set; }
        public DateTime FirstVisitDate { get; set; }
        public DateTime LastVisitDate { get; set; }
        public DateTime NextVisitDate { get; set; }
        public DateTime NextRecallDate { get; set; }
        public int FailedAppointments { get; set; }
        public string Email { get; set; }
        public string Notes { get; set; }
        public string PrivacyFlags { get; set; }

        public bool IsInsuranceSubscriber { get; set; }

        public override T GetDto<T>() 
        {
            PatientDTO dto = new PatientDTO();
            // One address entry is always added, even when every address field is empty; AddressID
            // is stored as the DTO's DentrixId.
            dto.addresses.Add(new DTO.Address { DentrixId = AddressID, Street1 = Address1, Street2 = Address2, City = City, State = State, ZipCode = Zipcode });
            dto.automodifiedtimestamp = automodifiedtimestamp;
            dto.birthdate = DOB;
            dto.PracticeID = PracticeID;
            // The email is added only when it has non-whitespace text, so the emails list can stay
            // empty.
            if (!string.IsNullOrWhiteSpace (Email))
            {
                dto.emails.Add(Email);
            }
            dto.firstname = FirstName;
            dto.firstvisitdate = FirstVisitDate;
            // Gender and Status are narrowed to byte by a cast, which keeps only the low 8 bits
            // unless overflow checking is enabled, so an int of 257 would become 1.
            dto.gender = (byte)Gender;
            // The responsible party becomes the guarantor ID.
            dto.guarid = ResponsiblePartyID;
            dto.isinssubscriber = IsInsuranceSubscriber;
            dto.lastname = LastName;
            dto.lastvisistdate = LastVisitDate;
            dto.middlename = MI;
            dto.patguid = PatientGUID;
            dto.patid = PatientID;
            // There is one call per phone kind, and only the work number gets an extension; the
            // others pass an empty extension.
            DataObjectBase.PopulatePhone(dto.phonenumbers, Phone.EPhoneType.Home, HomePhone, "");
            DataObjectBase.PopulatePhone(dto.phonenumbers, Phone.EPhoneType.Work, WorkPhone, WorkExt);
            DataObjectBase.PopulatePhone(dto.phonenumbers, Phone.EPhoneType.Fax, FaxPhone, "");
            DataObjectBase.PopulatePhone(dto.phonenumbers, Phone.EPhoneType.Mobile, MobilePhone, "");
            DataObjectBase.PopulatePhone(dto.phonenumbers, Phone.EPhoneType.Other, OtherPhone, "");
            
            // The preferred dentist and hygienist IDs fill the primary and secondary provider
            // slots; their name fields are not carried over.
            dto.primprovid = DentistPreferred;
            dto.secprovid = HygienistPreferred;
            dto.status = (byte)Status;
            // The label is derived from the byte after the cast, so it reflects the narrowed
            // value.
            dto.statusstring = GetStatusString(dto.status);
            return dto as T;
        }

        /// <summary>
        /// Maps 1 to "Active", 2 to "Inactive", 3 to "NonPatient" and 4 to "Archived". Any other
        /// value, including 0 or 5, falls back to "Active".
        /// </summary>
        static string GetStatusString(byte status) { return status switch { 1 => "Active", 2 => "Inactive", 3 => "NonPatient", 4 => "Archived", _ => "Active" }; }
    }
}
