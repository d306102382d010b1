using System;
using System.Collections.Generic;

namespace DallaTor.Common.Data
{
    /// <summary>
    /// The open times of a practice, provider or room on one day: a weekday default or a dated exception
    /// </summary>
    public class ScheduleData : DataObjectBase
    {
        public int Id { get; set; }
        public string ResourceId { get; set; }
        public DateTime? Date { get; set; }
        public DayOfWeek DayOfWeek { get; set; }
        public bool IsDefault { get; set; }
        public List<string> Times { get; set; } = new List<string>();
        public bool Available { get; set; }

        public override T GetDto<T>()
        {
            throw new NotSupportedException();
        }
    }
}
