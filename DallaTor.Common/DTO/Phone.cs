/*
 * Represents a typed phone number whose setter keeps only digit characters, so stored numbers
 * carry no separators.
 */
using System;
using System.Linq;

namespace DallaTor.Common.DTO
{
    public class Phone
    {
        public enum EPhoneType
        {
            Home,
            Mobile,
            Work,
            Fax,
            Other,
            Unknown,
            Cell,
            WorkPhoneExt
        }

        public EPhoneType PhoneType { get; set; }


        private string _phone = "";
        public string PhoneNumber {
            get
            {
                return _phone;
            }
            set
            {
                // Null becomes empty. For example, "(555) 123-4567" is stored as "5551234567".
                // Char.IsDigit accepts any Unicode decimal digit, not only ASCII ones.
                _phone = value == null ? string.Empty : string.Join("", value.ToCharArray().Where(Char.IsDigit));
            }
        }

    }
}
