using DallaTor.Common.Data;
using DallaTor.Dentrix.Converters;
using DallaTor.Dentrix.DataObject;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;

namespace DallaTor.Dentrix.DAO
{
    /// <summary>
    /// Queries admin.rscuse for the one schedule type given at construction. That type picks the
    /// rsctype filter used by every query here.
    /// </summary>
    public class DentrixResourceScheduleHelper : IDataQueryable
    {
        private const string QueryBase = "SELECT * FROM admin.rscuse";
        private readonly EScheduleType type;
        private readonly ResourceDataConverter converter;

        internal DentrixResourceScheduleHelper(EScheduleType type, ResourceDataConverter converter)
        {
            this.type = type;
            this.converter = converter;
        }

        /// <summary>
        /// Practice, Provider and Room map to rsctype 0, 1 and 3. Any other type throws, and so
        /// does every query builder that calls this.
        /// </summary>
        private int GetDentrixResourceTypeId()
        {
            switch (type)
            {
                case EScheduleType.Practice:
                    return 0;
                case EScheduleType.Provider:
                    return 1;
                case EScheduleType.Room:
                    return 3;
                default:
                    throw new NotImplementedException("Invalid Schedule Type");
            }
        }

        public string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams)
        {
            // Placeholders are positional, so rsctype must be added before the timestamp to match
            // the order of the ? marks.
            queryParams.Add(new Tuple<string, object>("rsctype", GetDentrixResourceTypeId()));
            queryParams.Add(new Tuple<string, object>(nameof(DentrixResourceSchedule.automodifiedtimestamp), lastModTime));
            return $"{QueryBase} WHERE rsctype = ? AND automodifiedtimestamp >= ?";
        }

        public string GetMinMaxSelectQuery(int min, int max)
        {
            // Only min is used. The converter turns it into one resource id and one date, so each
            // call fetches a single resource week and max is ignored.
            DateTime currentWeek = converter.GetDateFromId(type, min, out string id);
            int resourceType = GetDentrixResourceTypeId();
            // Quotes are doubled because id is pasted into the SQL as a string literal. A null id
            // stays null and renders as an empty literal.
            string safeId = id?.Replace("'", "''");

            //Normal operating usage gets some data OUTSIDE of the benefit (range 1-391).  
            //Right now the highest ID is 391 which is a bad ID in general, but it does exist and is a
            //valid ID to represent some sort of instruction.
            //For some reason we're running into times when we're asking for this one bad record 
            //exactly, and since it doesn't have a timestamp the whole query fails
            //since we can't construct the DentrixResourceSchedule from the ID but we ALREADY tried
            //to find that record.  It does, in fact, exist in one particular clinic and so
            //we're going to handle the situation where we don't have a timestamp by
            //just assuming it's as old as it possibly can be.
            if(currentWeek == DateTime.MinValue)
            {
                // ISNULL gives undated rows '0001-01-01', the same day DateTime.MinValue holds.
                // That lets the row be matched by equality instead of IS NULL.
                return $@"SELECT * FROM (SELECT ISNULL(rscdate, '0001-01-01') as rscdate, rsctype, rscid, automodifiedtimestamp from admin.rscuse) s WHERE rscdate = '0001-01-01' AND rsctype = {resourceType} AND rscid = '{safeId}'";
            }

            //Dentrix requires that you use the first day of the week when querying this field--thanks guys!!!
            //So since all the data for this range of dates would be in the same week but may not be on the
            //same day, assume the first day of the week instead of the literal rscdate of the data so that
            //everything works
            currentWeek = currentWeek.AddDays(-(int)currentWeek.DayOfWeek);
            // Sunday is DayOfWeek 0, so a Wednesday was moved back 3 days to the Sunday and a
            // Sunday stays. The date is formatted yyyy-MM-dd to match rscdate exactly.
            return $"SELECT * FROM admin.rscuse WHERE rsctype = {resourceType} AND rscid = '{safeId}' AND rscdate = '{currentWeek.ToString("yyyy-MM-dd")}'";
        }

        /// <summary>
        /// Unlike the other DAOs, a bad row is rethrown rather than turned into null. When a
        /// debugger is attached it breaks here first.
        /// </summary>
        public DataObjectBase Populate(IDataReader rdr)
        {
            try
            {
                return new DentrixResourceSchedule
                {
                    ResourceId = Convert.ToString(rdr["rscid"]),
                    automodifiedtimestamp = Convert.ToDateTime(rdr["automodifiedtimestamp"]),
                    ResourceType = Convert.ToInt32(rdr["rsctype"]),
                    Date = (rdr.IsDBNull(rdr.GetOrdinal("rscdate")) ? DateTime.MinValue : Convert.ToDateTime(rdr["rscdate"]))
                };
            }
            catch(Exception ex)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    Console.WriteLine($"An exception occured: {ex.Message}");
                    System.Diagnostics.Debugger.Break();
                }
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// This has no timestamp or id filter, so it returns every row of this resource type.
        /// </summary>
        internal string GetAllRecordsQuery()
        {
            return $"{QueryBase} WHERE rsctype = {GetDentrixResourceTypeId()}";
        }
    }
}
