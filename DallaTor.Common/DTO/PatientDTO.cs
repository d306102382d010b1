/*
 * Carries a patient record: ids, the guarantor link, demographic fields and contact lists. The
 * constructor gives most members non-null defaults and sets the lists to empty. That lets the
 * ShouldSerialize methods read list counts directly, and Identifier falls back to 0 when patid is
 * null.
 */
using DallaTor.Common.Enums;
using System;
using System.Collections.Generic;

namespace DallaTor.Common.DTO
{
    public class PatientDTO : BaseDTO
    {
        public int rl_id { get; set; }
        /// <summary>
        /// A null patid gives identifier 0, the same value a new instance has.
        /// </summary>
        public override int Identifier => patid ?? 0;

        public int? patid { get; set; }
        public string patguid { get; set; }
        public int? guarid { get; set; }
        /// <summary>
        /// Computed from the two ids. A fresh instance has 0 and 0, so it reports true. patid 5
        /// with guarid 5 is true, patid 5 with guarid 7 is false, and two nulls also compare equal.
        /// </summary>
        public bool isguar => patid == guarid;
        public byte gender { get; set; }
        public bool isinssubscriber { get; set; }
        public byte status { get; set; }
        public string statusstring { get; set; }
        public string primprovid { get; set; }
        public string secprovid { get; set; }
        public DateTime? firstvisitdate { get; set; }
        public DateTime? lastvisistdate { get; set; }
        public DateTime? birthdate { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string middlename { get; set; }
        public string prefname { get; set; }
        public string salutation { get; set; }
        public List<Address> addresses { get; set; }
        public List<Phone> phonenumbers { get; set; }
        public List<string> emails { get; set; }

        /// <summary>
        /// Serializers that follow the ShouldSerialize naming pattern leave addresses out when the
        /// list is empty. Count is read directly, so the list must not be null.
        /// </summary>
        public bool ShouldSerializeaddresses()
        {
            return this.addresses.Count > 0;
        }

        /// <summary>
        /// Same rule for phonenumbers: they are omitted when empty, and the list must not be null.
        /// Emails have no such method and are always written.
        /// </summary>
        public bool ShouldSerializephonenumbers()
        {
            return this.phonenumbers.Count > 0;
        }

        public PatientDTO()
        {
            rl_id = 0;
            patid = 0;
            patguid = string.Empty;
            guarid = 0;
            gender = 0;
            isinssubscriber = false;
            status = 0;
            statusstring = string.Empty;
            primprovid = string.Empty;
            secprovid = string.Empty;
            // The dates are nullable but start at DateTime.MinValue, not null.
            firstvisitdate = DateTime.MinValue;
            lastvisistdate = DateTime.MinValue;
            birthdate = DateTime.MinValue;
            firstname = string.Empty;
            lastname = string.Empty;
            middlename = string.Empty;
            addresses = new List<Address>();
            phonenumbers = new List<Phone>();
            emails = new List<string>();
        }
    }
}
