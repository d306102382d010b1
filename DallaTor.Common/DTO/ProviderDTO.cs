/*
 * Carries one provider's names, type and class codes, status flags, specialty and contact lists,
 * with IdNumber supplying the BaseDTO identifier. The constructor fills the strings with empty
 * values and the lists with new empty lists. Callers can therefore add contacts directly and read
 * names without null checks.
 */
using System.Collections.Generic;

namespace DallaTor.Common.DTO
{
    public class ProviderDTO : BaseDTO
    {
        public string ProviderId { get; set; }
        public int ProviderType { get; set; }
        public int ProviderClass { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public bool IsNonPerson { get; set; }
        public bool IsInactive { get; set; }
        public int IdNumber { get; set; }
        public override int Identifier => IdNumber;

        public string Specialty { get; set; }
        public List<Address> Addresses { get; set; }
        public List<Phone> PhoneNumbers { get; set; }
        public List<string> EmailAdresses { get; set; }

        public ProviderDTO()
        {
            // The lists are created here, so code that adds to them needs no null check unless a
            // caller later assigns null.
            this.Addresses = new List<Address>();
            this.PhoneNumbers = new List<Phone>();
            this.EmailAdresses = new List<string>();
            this.ProviderId = string.Empty;
            this.ProviderType = 0;
            this.ProviderClass = 0;
            this.FirstName = string.Empty;
            this.MiddleName = string.Empty;
            this.LastName = string.Empty;
            this.Title = string.Empty;
            this.Specialty = string.Empty;
            this.IdNumber = 0;

        }
    }
}
