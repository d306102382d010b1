/*
 * Turns schedule stored-procedure results into schedule objects for the practice, a provider or a
 * room. The constructor picks one of six procedure calls from the schedule type and from whether
 * the default weekly schedule or dated exceptions are wanted. GetLastModDateSelect returns that
 * call and adds the positional parameters. Populate parses each row either as a weekly default
 * record with per-day columns or as a single-date exception. Both parsers fill three start/end
 * slots per day through PopulateTimesForDay.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DallaTor.Common.Data;
using DallaTor.Dentrix.Converters;
using DallaTor.Dentrix.DataObject;

namespace DallaTor.Dentrix.DAO
{
   public class ResourceScheduleDao : IDataQueryable
   {
      private readonly EScheduleType scheduleType;
      private readonly bool isDefault;
      private readonly ResourceDataConverter converter;
      /// <summary>
      /// Empty by default; it is uppercased and sent as the provider or room id parameter.
      /// </summary>
      internal string ResourceId { get; set; }
      private readonly string storedProcBase;

      internal ResourceScheduleDao(EScheduleType scheduleType, bool isDefault, ResourceDataConverter converter)
      {
         ResourceId = string.Empty;
         this.scheduleType = scheduleType;
         this.isDefault = isDefault;
         this.converter = converter;
         // An enum value not listed here leaves storedProcBase null.
         switch (scheduleType)
         {
            case EScheduleType.Practice:
               storedProcBase = isDefault ? "CALL admin.sp_getpracticeschedule()" : "CALL admin.sp_getpracticeschedexceptions(?,?)";
               break;
            case EScheduleType.Provider:
               storedProcBase = isDefault ? "CALL admin.sp_getproviderschedule(?)" : "CALL admin.sp_getprovschedexceptions(?,?,?)";
               break;
            case EScheduleType.Room:
               storedProcBase = isDefault ? "CALL admin.sp_getoperatoryschedule(?)" : "CALL admin.sp_getoperatoryschedexceptions(?,?,?)";
               break;
         }
      }

      #region Implementation of IDataQueryable

      /// <summary>
      /// Parameters are added in marker order: the resource id first for providers and rooms, then
      /// the start and end of the window. The window is added only when lastModTime is not
      /// DateTime.MinValue, and it runs seven days from that time.
      /// </summary>
      public string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams)
      {
         switch (scheduleType)
         {
            case EScheduleType.Provider:
               queryParams.Add(new Tuple<string, object>("provid", ResourceId.ToUpperInvariant()));
               break;
            case EScheduleType.Room:
               queryParams.Add(new Tuple<string, object>("opid", ResourceId.ToUpperInvariant()));
               break;
            case EScheduleType.Practice:
               break;
         }
         if (lastModTime != DateTime.MinValue)
         {
            queryParams.Add(new Tuple<string, object>("startTime", lastModTime));
            queryParams.Add(new Tuple<string, object>("endTime", lastModTime.AddDays(7)));
         }
         return storedProcBase;
      }

      public string GetMinMaxSelectQuery(int min, int max)
      {
         throw new NotSupportedException();
      }

      public DataObjectBase Populate(IDataReader rdr)
      {
         try
         {
            // The isDefault flag set in the constructor picks the parser. Errors are written to
            // the console and rethrown.
            return isDefault ? ParseDefaultScheduleInput(rdr) : ParseScheduleDataOnly(rdr);
         }
         catch (Exception ex)
         {
            Console.WriteLine(string.Format("Failed to execute populate on ResourceSchedule Data: {0}", ex.Message));
            throw;
         }
      }

      #endregion

      private ScheduleData ParseScheduleDataOnly(IDataReader rdr)
      {
         ScheduleData retv = new ScheduleData {automodifiedtimestamp = Convert.ToDateTime(rdr["modified_time_stamp"])};
         // Practice rows use the fixed id -PR-. Provider and room ids come from prov_id or op_id
         // and are uppercased, matching the uppercased ResourceId parameter.
         retv.ResourceId = (scheduleType == EScheduleType.Practice
                       ? "-PR-"
                       : (scheduleType == EScheduleType.Provider
                             ? Convert.ToString(rdr["prov_id"])
                             : Convert.ToString(rdr["op_id"]))).ToUpperInvariant();

         retv.Date = Convert.ToDateTime(rdr["sched_exception_date"]);
         // A practice day counts as available unless closed_flag is 2, and a provider day unless
         // vacation_flag is 1. Room days are always available.
         retv.Available = scheduleType == EScheduleType.Practice ? Convert.ToInt32(rdr["closed_flag"]) != 2
                             : scheduleType == EScheduleType.Provider ? Convert.ToInt32(rdr["vacation_flag"]) != 1
                             : true;
         retv.IsDefault = false;
         // Date was just set from a conversion, so the day of week always comes from that date.
         retv.DayOfWeek = (DayOfWeek) (retv.Date == null ? 0 : retv.Date.Value.DayOfWeek);
         // Exception rows use undecorated column names such as start_time1, so the day argument
         // has no effect when includeDayName is false.
         PopulateTimesForDay(DayOfWeek.Sunday, retv.Times, rdr, false); 
         // The converter derives the row id from the schedule type, resource, date and day.
         retv.Id = converter.GetIdFromDate(scheduleType, retv.ResourceId, retv.Date.Value, retv.DayOfWeek);

         return retv;
      }

      private string GetResourceId(EScheduleType scheduleType, string resourceId)
      {
         switch(scheduleType)
         {
            case EScheduleType.Practice:
               return "000";
            case EScheduleType.Provider:
               return "007";
            case EScheduleType.Room:
               return "301";
         }
         return "000";
      }

      /// <summary>
      /// Default rows carry columns prefixed with the lowercase day name, such as
      /// monday_start_time1, for all seven days. record.times must already hold a list for each
      /// day.
      /// </summary>
      private DentrixDefaultScheduleRecord ParseDefaultScheduleInput(IDataReader rdr)
      {
         DentrixDefaultScheduleRecord record = new DentrixDefaultScheduleRecord {automodifiedtimestamp = Convert.ToDateTime(rdr["modified_time_stamp"])};
         record.ResourceId = (scheduleType == EScheduleType.Practice
                       ? "-PR-"
                       : (scheduleType == EScheduleType.Provider
                             ? Convert.ToString(rdr["prov_id"])
                             : Convert.ToString(rdr["op_id"]))).ToUpperInvariant();
         foreach( DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
         {
            PopulateTimesForDay(day, record.times[day], rdr, true);
         }
         return record;
      }

      /// <summary>
      /// Three slots each add a start and an end, giving six entries per call. Once a slot has a
      /// null start or end, that slot and every later slot add nulls. For example, 09:00-12:00
      /// followed by a null end gives 09:00, 12:00, then four nulls. Times are formatted as HH:mm
      /// from the TimeSpan's hours and minutes. A missing column makes GetOrdinal throw.
      /// </summary>
      private void PopulateTimesForDay(DayOfWeek day, List<string> populateMe, IDataReader rdr, bool includeDayName)
      {
         bool abort = false;
         for (int i = 1; i < 4; i++)
         {
            string startColName = string.Format("{0}start_time{1}", GetDayName(day, includeDayName), i);
            string endColName = string.Format("{0}end_time{1}", GetDayName(day, includeDayName), i);
            if (rdr.IsDBNull(rdr.GetOrdinal(startColName)) || rdr.IsDBNull(rdr.GetOrdinal(endColName)))
            {
               abort = true;
            }
            if (abort)
            {
               populateMe.Add(null);
               populateMe.Add(null);
            }
            else
            {
               TimeSpan start = (TimeSpan)rdr[startColName];
               TimeSpan end = (TimeSpan)rdr[endColName];
               populateMe.Add(string.Format("{0:00}:{1:00}", start.Hours, start.Minutes));
               populateMe.Add(string.Format("{0:00}:{1:00}", end.Hours, end.Minutes));
            }
         }
      }
      
      /// <summary>
      /// Returns the lowercase day name plus an underscore, for example sunday_, or an empty string
      /// when no day prefix is wanted.
      /// </summary>
      private string GetDayName(DayOfWeek day, bool includeDayName)
      {
         if (!includeDayName)
            return string.Empty;
         return string.Format("{0}_", day.ToString().ToLowerInvariant());
      }
   }
}
