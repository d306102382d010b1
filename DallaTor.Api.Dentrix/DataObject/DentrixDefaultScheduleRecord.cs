/*
 * Holds a resource's weekly default schedule as a list of time strings per weekday and expands it
 * into ScheduleData objects, one per weekday key. Expand copies the timestamp, resource and
 * practice onto each entry, marks it default and available with no date, and asks the converter
 * for its id. GetDto throws NotSupportedException.
 */
using DallaTor.Common.Data;
using DallaTor.Dentrix.Converters;
using DallaTor.Dentrix.DAO;
using System;
using System.Collections.Generic;

namespace DallaTor.Dentrix.DataObject
{
    public class DentrixDefaultScheduleRecord : DallaTor.Common.Data.DataObjectBase
    {
        public string ResourceId { set; get; }
        public Dictionary<DayOfWeek, List<string>> times;
        public DentrixDefaultScheduleRecord()
        {
            times = new Dictionary<DayOfWeek, List<string>>();
            // Seeding all seven weekdays means Expand emits an entry even for days with no times,
            // whose Times list is empty.
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                times[day] = new List<string>();
            }
        }
        public override T GetDto<T>()
        {
            throw new NotSupportedException();
        }

        public IEnumerable<DataObjectBase> Expand(EScheduleType type, ResourceDataConverter converter)
        {
            List<ScheduleData> ret = new List<ScheduleData>();
            foreach (var entry in times.Keys)
            {
                // Times receives the same List instance held in times, so later edits to that list
                // show through in the emitted ScheduleData.
                var schedule = new ScheduleData()
                {
                    automodifiedtimestamp = this.automodifiedtimestamp,
                    ResourceId = ResourceId,
                    Date = null,
                    DayOfWeek = entry,
                    IsDefault = true,
                    Times = times[entry],
                    PracticeID = PracticeID,
                    Available = true
                };

                // Passing DateTime.MinValue with the weekday makes the id depend on type, resource
                // and weekday rather than a calendar date.
                schedule.Id = converter.GetIdFromDate(type, ResourceId, DateTime.MinValue, schedule.DayOfWeek);
                ret.Add(schedule);
            }
            return ret;
        }
    }
}
