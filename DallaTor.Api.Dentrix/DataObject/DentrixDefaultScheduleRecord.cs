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
            foreach (var val in Enum.GetValues(typeof(System.DayOfWeek)))
            {
                times[(DayOfWeek)val] = new List<string>();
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
                var d = new ScheduleData()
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

                d.Id = converter.GetIdFromDate(type, ResourceId, DateTime.MinValue, d.DayOfWeek);
                ret.Add(d);
            }
            return ret;
        }
    }
}
