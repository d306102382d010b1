/*
 * Encodes a schedule resource and a date into one integer id and decodes it again. The id's
 * decimal text is a day part followed by a three-digit resource number. The day part is days since
 * EpochDate for dated entries, or the weekday plus one for weekly default entries. Resource
 * numbers come from the constructor's map, practice entries use 0, and default provider entries
 * add ProviderDefaultOffset. GetDateFromId reverses GetIdFromDate.
 */
using DallaTor.Dentrix.DAO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DallaTor.Dentrix.Converters
{
    public class ResourceDataConverter
    {
        /// <summary>
        /// Added to a provider's number for default weekly entries and subtracted again when
        /// decoding.
        /// </summary>
        public const int ProviderDefaultOffset = 300;
        /// <summary>
        /// Maps resource key to number. GetDateFromId looks keys up by value and takes the first
        /// match.
        /// </summary>
        private readonly Dictionary<string, int> resourceMap;

        public static DateTime EpochDate => new DateTime(2015, 1, 1);
        private readonly CultureInfo cultureInfo;

        public ResourceDataConverter(Dictionary<string, int> resourceMap)
        {
            this.resourceMap = resourceMap;
            cultureInfo = new CultureInfo("en-US");
        }


        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="NotImplementedException"></exception>
        public int GetIdFromDate(EScheduleType type, string resourceId, DateTime input, DayOfWeek dayOfWeek = DayOfWeek.Sunday)
        {
            // A null resourceId is replaced by "-PR-" before lookup; Practice ignores the key.
            resourceId = resourceId ?? "-PR-";
            if (input == DateTime.MinValue)
            {
                // Example: Sunday default for a provider mapped to 5 gives 5 + 300 = 305, text
                // "1305", id 1305.
                return Convert.ToInt32(string.Format("{0}{1:000}", (int)dayOfWeek + 1, GetResourceId(type, true, resourceId)));
            }
            else
            {
                // Example: 10 days after EpochDate for a room mapped to 12 gives "10" + "012", id
                // 10012.
                return Convert.ToInt32(string.Format("{0}{1:000}", (input - EpochDate).TotalDays, GetResourceId(type, false, resourceId)));
            }
        }

        /// <summary>
        /// Practice returns 0 without consulting the map. Room and Provider throw
        /// ArgumentOutOfRangeException for an unmapped key, and any other type throws
        /// NotImplementedException.
        /// </summary>
        private int GetResourceId(EScheduleType type, bool isDefault, string resourceId)
        {
            var resourceExists = resourceMap.ContainsKey(resourceId);

            switch (type)
            {
                default:
                    throw new NotImplementedException(string.Format("{0}Invalid Resource Type Specified[{1}]", "Cannot Translate ID for Resource.  ", resourceId));
                case EScheduleType.Practice:
                    return 0;
                case EScheduleType.Room:
                    if (!resourceExists)
                    {
                        throw new ArgumentOutOfRangeException(string.Format("{0}The operatory[{1}] does not exist within target database.", "Cannot Translate ID for Resource.  ", resourceId));
                    }
                    return resourceMap[resourceId];
                case EScheduleType.Provider:
                    if (!resourceExists)
                    {
                        throw new ArgumentOutOfRangeException(string.Format("{0}The provider[{1}] does not exist within target database", "Cannot Translate ID for Resource.  ", resourceId));
                    }
                    var resultId = resourceMap[resourceId];
                    if (isDefault)
                    {
                        resultId += ProviderDefaultOffset;
                    }
                    return resultId;
            }
        }

        public DateTime GetDateFromId(EScheduleType type, int identifier, out string resourceId)
        {
            resourceId = string.Empty;
            var idString = identifier.ToString();
            // An id needs more than three digits, because the last three are always the resource
            // number.
            if (idString.Length <= 3)
            {
                throw new ArgumentOutOfRangeException(string.Format("Invalid Input Id[{0}]", identifier));
            }

            var rscid = Convert.ToInt32(idString.Substring(idString.Length - 3));
            var numDaysString = idString.Substring(0, idString.Length - 3);
            var isDefault = false;

            // A day part of a single digit 1 to 7 marks a default weekly entry; for providers the
            // offset is removed, so 1305 gives 305 - 300 = 5.
            if (numDaysString.Length == 1 && numDaysString[0] > '0' && numDaysString[0] < '8')
            {
                isDefault = true;
                if (type == EScheduleType.Provider)
                {
                    rscid -= ProviderDefaultOffset;
                    if (rscid < 1)
                    {
                        throw new ArgumentOutOfRangeException(string.Format("Resource with id[{0}] cannot be found", rscid));
                    }
                }
            }

            // Recovers the key mapped to the number. A Practice id with number 0 is accepted
            // without a map entry and leaves resourceId empty.
            if (resourceMap.ContainsValue(rscid))
            {
                resourceId = resourceMap.FirstOrDefault(kp => kp.Value == rscid).Key;
            }
            else
            {
                if (type != EScheduleType.Practice || rscid != 0)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Resource with id[{0}] cannot be found", rscid));
                }
            }

            // Default entries return DateTime.MinValue; the weekday digit is not passed back.
            if (isDefault)
            {
                return DateTime.MinValue;
            }

            // Example: 10012 gives EpochDate plus 10 days.
            return EpochDate.AddDays(Convert.ToInt32(numDaysString));
        }

    }
}
