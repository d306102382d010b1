/*
 * Builds the XML body of a patient record from a PatientDTO for XmlSerializer, rooted at a patient
 * element. The isUpdate flag, fixed at construction, decides which identity fields go out: patguid
 * only on an update, guarantor and provider only on a create. The ShouldSerialize methods, which
 * XmlSerializer calls for each property, drop optional fields that are unset. Dates travel as
 * yyyy-MM-dd strings through companion properties, with DateTime.MinValue marking a date as
 * absent. Phone numbers and the first email are merged into one contacts list.
 */
using System.Linq;
using System.Xml.Serialization;
using DallaTor.Common.DTO;

namespace DallaTor.Dentrix.DataObject
{
    [XmlRoot("patient")]
    public class DentrixPatientXml
    {
        private readonly bool isUpdate;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; an instance built this way counts as
        /// a create, since isUpdate stays false.
        /// </summary>
        public DentrixPatientXml()
        {
            PatId = 0;
            PatGuid = string.Empty;
            ProviderId = string.Empty;
            Contacts = new System.Collections.Generic.List<DentrixContactXml>();
            isUpdate = false;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so Contacts exists before phones and
        /// emails are added to it; a null guarid becomes 0.
        /// </summary>
        public DentrixPatientXml(PatientDTO pat, bool isUpdate) : this()
        {
            this.isUpdate = isUpdate;
            PatGuid = pat.patguid;
            ProviderId = pat.primprovid;
            GuarantorId = pat.guarid ?? 0;
            FirstName = pat.firstname;
            LastName = pat.lastname;
            MI = pat.middlename;
            PreferredName = pat.prefname;
            Salutation = pat.salutation;

            Status = pat.status;
            Gender = pat.gender;

            // Only the first address is used, and only when its City is non-blank; pat.addresses
            // must not be null here.
            if (pat.addresses.Count > 0)
            {
                var temp = pat.addresses.FirstOrDefault();

                if (!string.IsNullOrWhiteSpace(temp.City))//this will bomb if there is no generic address so let's not create it in the first place.
                {
                    Address = new AddressXml(temp);
                }
            }

            if (pat.birthdate.HasValue)
            {
                // The time of day is dropped, so a birthdate of 1980-03-05 14:30 is later written
                // as 1980-03-05.
                BirthDate = pat.birthdate.Value.Date;
            }

            if (pat.lastvisistdate.HasValue)
            {
                LastVisitDate = pat.lastvisistdate.Value.Date;
            }

            if (pat.phonenumbers != null && pat.phonenumbers.Count > 0)
            {
                foreach (var phone in pat.phonenumbers)
                {                  
                    //phone's should never by null or empty.  In the case that we get bad data.
                    if (!string.IsNullOrWhiteSpace(phone.PhoneNumber))
                    {
                        // Each phone type maps to a contact type name, with WorkPhoneExt sent as
                        // fax; any other type adds no contact.
                        switch (phone.PhoneType)
                        {
                            case Phone.EPhoneType.Home:
                                Contacts.Add(new DentrixContactXml("home", phone.PhoneNumber));
                                break;
                            case Phone.EPhoneType.Cell:
                                Contacts.Add(new DentrixContactXml("mobile", phone.PhoneNumber));
                                break;
                            case Phone.EPhoneType.Other:
                                Contacts.Add(new DentrixContactXml("other", phone.PhoneNumber));
                                break;
                            case Phone.EPhoneType.Work:
                                Contacts.Add(new DentrixContactXml("work", phone.PhoneNumber));
                                break;
                            case Phone.EPhoneType.WorkPhoneExt:
                                Contacts.Add(new DentrixContactXml("fax", phone.PhoneNumber));
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            // Only the first email is sent, and only if it is non-blank; pat.emails must not be
            // null.
            if (pat.emails.Count > 0)
            {
                if (!string.IsNullOrWhiteSpace(pat.emails.FirstOrDefault()))
                {
                    Contacts.Add(new DentrixContactXml("email", pat.emails.FirstOrDefault()));
                }
            }
        }
        
        #region Elements
        [XmlIgnore]
        public int PatId { get; set; }
        [XmlElement("patguid")]
        public string PatGuid { get; set; }
        /// <summary>
        /// patguid is written only for an update that actually has a guid.
        /// </summary>
        public bool ShouldSerializePatGuid() { return isUpdate && !string.IsNullOrWhiteSpace(PatGuid); }
        [XmlElement("guarid")]
        public int GuarantorId { get; set; }
        /// <summary>
        /// guarid and provid1 are written only when creating a patient.
        /// </summary>
        public bool ShouldSerializeGuarantorId() { return !isUpdate; }
        [XmlElement("provid1")]
        public string ProviderId { get; set; }
        public bool ShouldSerializeProviderId() {return !isUpdate; }
        [XmlElement("status")]
        public byte? Status { get; set; }
        public bool ShouldSerializeStatus() { return Status.HasValue; }
        [XmlElement("gender")]
        public byte? Gender { get; set; }
        public bool ShouldSerializeGender() { return Gender.HasValue; }
        [XmlElement("address")]
        public AddressXml Address { get; set; }
        public bool ShouldSerializeAddress() { return Address != null; }
        [XmlArray("contacts")]
        [XmlArrayItem("contact")]
        public System.Collections.Generic.List<DentrixContactXml> Contacts { get; set; }
        [XmlElement("firstname")]
        public string FirstName { get; set;}
        [XmlElement("lastname")]
        public string LastName { get; set; }
        [XmlElement("mi")]
        public string MI { get; set; }
        public bool ShouldSerializeMI() { return MI != null; }
        [XmlElement("prefname")]
        public string PreferredName { get; set; }
        public bool ShouldSerializePreferredName() { return PreferredName != null; }
        [XmlElement("salutation")]
        public string Salutation { get; set; }
        public bool ShouldSerializeSalutation() { return Salutation != null; }

        [XmlIgnore]
        public System.DateTime BirthDate { get; set; }
        [XmlElement("birthdate")]
        public string BirthDateXML
        {
            get 
            { 
                return BirthDate.ToString("yyyy-MM-dd"); 
            }
            // Deserializing parses the text with DateTime.Parse, so the current culture applies to
            // any format other than yyyy-MM-dd.
            set { BirthDate = System.DateTime.Parse(value); }
        }
        /// <summary>
        /// A BirthDate left at DateTime.MinValue, as happens when the DTO had no birthdate, keeps
        /// the birthdate element out of the XML.
        /// </summary>
        public bool ShouldSerializeBirthDateXML() { return BirthDate != System.DateTime.MinValue; }

        [XmlIgnore]
        public System.DateTime LastVisitDate { get; set; }
        [XmlElement("lastvisitdate")]
        public string LastVisitDateXML
        {
            get
            {
                return LastVisitDate.ToString("yyyy-MM-dd");
            }
            set { LastVisitDate = System.DateTime.Parse(value); }
        }
        /// <summary>
        /// Follows the same rule as the birthdate: a last visit date that was never set is not
        /// written.
        /// </summary>
        public bool ShouldSerializeLastVisitDateXML() { return LastVisitDate != System.DateTime.MinValue; }
        #endregion
    }
}
