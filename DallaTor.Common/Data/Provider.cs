/*
 * Holds one provider record and converts it into a ProviderDTO through GetDto. Several properties
 * are aliases over a single backing property (Name2/LastName, Name1/FirstName, Phone1/Phone,
 * FaxNumber/Fax), so setting either name of a pair changes both. Email, address and phone go into
 * the DTO's lists only when present, and they are trimmed first. The DTO's inactive flag combines
 * the numeric Status with the IsInactive property.
 */
using DallaTor.Common.DTO;
using System;

namespace DallaTor.Common.Data
{
    public class Provider:DataObjectBase
    {
        /// <summary>
        /// Dentist is 0, Specialist 1 and Staff 2, and these numbers are what the DTO receives
        /// through the int cast in GetDto. Inside this class, the unqualified name EProviderType
        /// refers to this nested type.
        /// </summary>
        public enum EProviderType
        {
            Dentist,
            Specialist,
            Staff
        }

        public string ProviderID { get; set; }
        public int IdNumber { get; set; }
        /// <summary>
        /// This is an alias with no storage of its own; it reads and writes LastName.
        /// </summary>
        public string Name2 { get { return LastName; } set { LastName = value; } }
        public string LastName { get; set; }
        public string Name1 { get { return FirstName; } set { FirstName = value; } }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string Title { get; set; }
        public int Status { get; set; }
        public bool IsNonPerson { get; set; }
        public int ProviderClass { get; set; }
        public EProviderType ProviderType { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zipcode { get; set; }
        public string Phone { get; set; }
        public string Phone1 { get { return Phone; } set { Phone = value; } }
        public string Fax { get; set; }
        public string FaxNumber { get { return Fax; } set { Fax = value; } }
        public string Email { get; set; }
        public string FedTaxID { get; set; }
        public string NPI { get; set; }
        public string OtherID { get; set; }
        public string DEAnumber { get; set; }
        public string License { get; set; }
        public string AnesthesiaID { get; set; }
        public string UniversalID { get; set; }
        public string Specialty { get; set; }
        public string Association { get; set; }
        public string BlueCrossBlueShield { get; set; }
        public string Delta { get; set; }
        public string Medicare { get; set; }
        public string Medicaid { get; set; }
        public string MedicaidSpecialty { get; set; }
        public string MedicaidLocator { get; set; }
        public string MedicaidGroup { get; set; }
        public bool IsInactive { get; set; }

        public override T GetDto<T>()
        {
            ProviderDTO provider = new ProviderDTO();
            provider.automodifiedtimestamp = automodifiedtimestamp;
            provider.PracticeID = PracticeID;
            provider.FirstName = FirstName;
            provider.LastName = LastName;
            provider.MiddleName = MiddleName;
            provider.Title = Title;
            provider.Specialty = Specialty;
            provider.IdNumber = IdNumber;
            provider.IsNonPerson = IsNonPerson;
            // A Status of 1 marks the provider inactive. The later OR with IsInactive means either
            // source can set the flag, but neither can clear it: Status 0 with IsInactive true
            // gives true, and Status 1 with IsInactive false also gives true.
            provider.IsInactive = Status == 1 ? true : false; 
            provider.ProviderClass = ProviderClass;
            provider.ProviderId = ProviderID;
            provider.ProviderType = (int)ProviderType;
            provider.IsInactive |= IsInactive;
            if (!string.IsNullOrWhiteSpace(Email))
            {
                provider.EmailAdresses.Add(Email.Trim());
            }
            // Convert.ToString on a string returns it unchanged. The address is added only when
            // Address1 has text, which is why Address1 is trimmed without a null check while the
            // other parts use ?. and stay null if missing.
            if (!string.IsNullOrWhiteSpace(Convert.ToString(Address1)))
            {
                provider.Addresses.Add(new DTO.Address {Street1 = Convert.ToString(Address1).Trim(), Street2 = Convert.ToString(Address2)?.Trim(), City = Convert.ToString(City)?.Trim(), State = Convert.ToString(State)?.Trim(), ZipCode = Convert.ToString(Zipcode)?.Trim() });
            }
            if (!string.IsNullOrWhiteSpace(Phone))
            {
                // The single Phone value is always recorded as a work number.
                provider.PhoneNumbers.Add(new DTO.Phone { PhoneNumber = Phone.Trim(), PhoneType = DTO.Phone.EPhoneType.Work });
            }
            return provider as T;
        }
    }
}
