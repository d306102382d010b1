/*
 * Reads practice details from the admin.rsc table: both query builders ignore their arguments and
 * return the same select over rows with rsctype 0, and Populate turns each reader row into a
 * PracticeRecord.
 */
using DallaTor.Common.Data;
using DallaTor.Data.Objects;
using DallaTor.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DallaTor.Dentrix.DataObject
{
	public class DentrixPractice : IDataQueryable
	{
		/// <summary>
		/// idnum is the constant 1, so every row read through this query gets PracticeID 1.
		/// </summary>
		private const string GetPracticeDataQuery = "select 1 as idnum, automodifiedtimestamp, rscid, practicename, street1, street2, city, state, zipcode, phone, phoneext, title from admin.rsc where rsctype = 0";
		private static object logger = Logger.GetLogger(typeof(DentrixPractice));

		public string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams)
		{
			return GetPracticeDataQuery;
		}

		public string GetMinMaxSelectQuery(int min, int max)
		{
			return GetPracticeDataQuery;
		}

		public DataObjectBase Populate(IDataReader rdr)
		{
			try
			{
				// Text fields are trimmed; Phone joins number and extension with no separator, so
				// "12345" and "67" give "1234567".
				PracticeRecord d = new PracticeRecord()
				{
					automodifiedtimestamp = Convert.ToDateTime(rdr["automodifiedtimestamp"]),
					PracticeID = Convert.ToInt32(rdr["idnum"]),
					Name = Convert.ToString(rdr["practicename"]).Trim(),
					Street = Convert.ToString(rdr["Street1"]).Trim(),
					Street2 = Convert.ToString(rdr["Street2"]).Trim(),
					City = Convert.ToString(rdr["City"]).Trim(),
					State = Convert.ToString(rdr["State"]).Trim(),
					Zip = Convert.ToString(rdr["Zipcode"]).Trim(),
					Phone = (Convert.ToString(rdr["Phone"]) + Convert.ToString(rdr["phoneext"])).Trim(),
					Fax = string.Empty,
					Status = 0
				};
				return d;
			}
			catch (Exception ex)
			{
				// A conversion error, such as a DBNull timestamp, is logged as a warning and the
				// caller receives null instead of an exception.
				Logger.Log(logger, string.Format("Failed to populate DentrixPractice record: {0}", ex.Message), Logger.ELogLevel.Warn);
			}
			return null;
		}
	}
}
