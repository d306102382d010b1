/*
 * Base for data objects that each convert themselves to a BaseDTO subtype through GetDto. All of
 * them share a change timestamp, a practice id and a helper for building phone lists.
 */
using DallaTor.Common.DTO;
using System;
using System.Collections.Generic;

namespace DallaTor.Common.Data
{
    public abstract class DataObjectBase
    {
        /// <summary>
        /// Adds an entry only when the number is not blank. The Phone setter then strips
        /// non-digits, so an input like " - " passes this check and is stored as an empty number.
        /// </summary>
        public static void PopulatePhone(List<Phone> phoneList, DallaTor.Common.DTO.Phone.EPhoneType ePhoneType, string phone, string ext = "")
        {
            if (!string.IsNullOrWhiteSpace(phone))
            {
                phoneList.Add(new Phone()
                {
                    PhoneNumber = phone,
                    PhoneType = ePhoneType
                });
            }
        }

        public DateTime automodifiedtimestamp { get; set; }
        public int PracticeID { get; set; } = 0;

        public abstract T GetDto<T>() where T : BaseDTO;



    }
}
