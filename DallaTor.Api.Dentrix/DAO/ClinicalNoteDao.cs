/*
 * Reads clinical notes from admin.clinicalnote and maps each row to a Note tagged as a clinical
 * note. The base query has no WHERE clause, so both query builders add one themselves, and it
 * selects a constant 1 as PracticeId. Populate catches any mapping error, logs the message at Info
 * and the stack trace at Debug, and returns null, so callers must skip null results.
 */
using Microsoft.SqlServer.Server;
using DallaTor.Common.Data;
using DallaTor.Common.Enums;
using DallaTor.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;

namespace DallaTor.Dentrix.DAO
{
    public class ClinicalNoteDao : IDataQueryable
    {
        const string GetClinicalNoteBase = 
@"
SELECT 
automodifiedtimestamp,
cnotesid,
patid,
provid,
createdatetime,
entrydatetime,
lockeddate,
notetext,
1 as PracticeId
FROM admin.clinicalnote
";

        public string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams)
        {
            queryParams.Add(new Tuple<string, object>("lastModTime", lastModTime));
            // The timestamp added to queryParams is bound to the positional ? marker, and the
            // filter opens the WHERE clause because the base query has none.
            return $"{GetClinicalNoteBase} WHERE automodifiedtimestamp >= ?";
        }

        public string GetMinMaxSelectQuery(int min, int max)
        {
            // The cnotesid range is inclusive, so min 1 and max 500 covers ids 1 through 500.
            return $"{GetClinicalNoteBase} WHERE cnotesid BETWEEN {min} and {max}";
        }

        public DataObjectBase Populate(IDataReader rdr)
        {
            try
            {
                // Only lockeddate is checked for null, which becomes DateTime.MinValue. A null in
                // another date or integer column throws, and the catch below handles it.
                return new Note
                {
                    automodifiedtimestamp = Convert.ToDateTime(rdr["automodifiedtimestamp"]),
                    NoteId = Convert.ToInt32(rdr["cnotesid"]),
                    NoteType = ENoteType.Clinical,
                    NoteDate = Convert.ToDateTime(rdr["entrydatetime"]),
                    CreatedDate = Convert.ToDateTime(rdr["createdatetime"]),
                    LockedDate = (rdr.IsDBNull(rdr.GetOrdinal("lockeddate")) ? DateTime.MinValue : Convert.ToDateTime(rdr["lockeddate"])),
                    PatientId = Convert.ToInt32(rdr["patid"]),
                    PracticeID = Convert.ToInt32(rdr["PracticeId"]),
                    ProviderId = Convert.ToString(rdr["provid"]),
                    Text = Convert.ToString(rdr["notetext"])
                };
            }
            catch(Exception ex)
            {
                Logger.Log(logger, $"Failed to populate Clinical Note object from Dentrix: {ex.Message}", Logger.ELogLevel.Info);
                Logger.Log(logger, $"Failed to populate Clinical Note object from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Debug);
                return null;
            }
        }

        private static object logger = Logger.GetLogger(typeof(ClinicalNoteDao));
    }
}
