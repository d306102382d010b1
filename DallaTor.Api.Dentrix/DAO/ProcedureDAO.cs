/*
 * Reads procedure rows from the Dentrix procedure log, left-joined to their procedure codes, and
 * turns each row into a Transaction. GenerateBaseCommand builds a query that already ends in a
 * WHERE clause, and the modified-time and id-range filters append AND clauses to it, so every
 * filter assumes that base text comes first. PopulateFromReader maps one reader row and logs, then
 * rethrows, any conversion failure. The static LoggedNotCompatibleMessage flag is shared by all
 * instances, so the start/completion-date message is logged once and later failures stay silent.
 */
using DallaTor.Common.Data;
using DallaTor.Common.Interfaces;
using DallaTor.Data;
using DallaTor.Dentrix.DentrixAPI;
using DallaTor.Logging;
using System;
using System.Collections.Generic;
using System.Data;

namespace DallaTor.Dentrix.DAO
{
    public class ProcedureDAO : BaseDAO<DallaTor.Common.Data.Transaction>, IDataQueryable
    {
		/// <summary>
		/// Each positional ? is bound in the order it appears, so both parameters carry the same
		/// lastSyncTime. A row qualifies when either the log row or its joined code row changed
		/// after that time, and results come back oldest change first.
		/// </summary>
		protected override void HandleAutoModifiedTimeFilter(System.Data.IDbCommand command, DateTime lastSyncTime)
		{
			command.CommandText += " AND (fp.automodifiedTimestamp > ? OR  pcode.automodifiedTimestamp > ?) ORDER BY fp.automodifiedTimestamp ASC";
			command.Parameters.Add(CreateParameter(lastSyncTime, System.Data.DbType.DateTime, command));
            command.Parameters.Add(CreateParameter(lastSyncTime, System.Data.DbType.DateTime, command));
        }
        /// <summary>
        /// The {0} placeholder receives the optional date columns through string.Format. A chart
        /// status with no CASE branch yields a NULL label, which Convert.ToString later reads as an
        /// empty string. The LEFT JOIN keeps log rows that have no matching code, leaving ADACode
        /// and ADADescription NULL.
        /// </summary>
        public static readonly string SQLSTATEMENT = @"SELECT
   fp.automodifiedTimestamp as autotimestamp,
   createdate,
   procdate,
   patid,
   guarid,
   provid,
   procid AS procedureid,
   history,
   txcaseid,
   paintflag AS showinchart,
   chartstatus,
   CASE
      chartstatus 
      WHEN
         100 
      THEN
         'ExistingOther' 
      WHEN
         101 
      THEN
         'Existing' 
      WHEN
         102 
      THEN
         'Completed' 
      WHEN
         105 
      THEN
         'TreatmentPlan' 
      WHEN
         106 
      THEN
         'TreatmentPlanA' 
      WHEN
         107 
      THEN
         'TreatmentPlanB' 
      WHEN
         112 
      THEN
         'TreatmentPlanRejected' 
   END
   AS chartstatusstring, preauthid, amtpreauth, authstatus, 
   CASE
      authstatus 
      WHEN
         0 
      THEN
         'Unset' 
      WHEN
         1 
      THEN
         'Sent' 
      WHEN
         2 
      THEN
         'Accepted' 
      WHEN
         3 
      THEN
         'Rejected' 
      WHEN
         4 
      THEN
         'Required' 
      WHEN
         8 
      THEN
         'Needed' 
      WHEN
         9 
      THEN
         'Need+Sent' 
      WHEN
         11 
      THEN
         'Need+Accepted' 
      WHEN
         12 
      THEN
         'Need+Rejected' 
      WHEN
         13 
      THEN
         'Need+Required' 
   END
   AS authstatusstring, amtsecpreauthdollar, amtsecpreauthcents, authstatus2 AS secauthstatus, 
   CASE
      authstatus2 
      WHEN
         0 
      THEN
         'Unset' 
      WHEN
         1 
      THEN
         'Sent' 
      WHEN
         2 
      THEN
         'Accepted' 
      WHEN
         3 
      THEN
         'Rejected' 
      WHEN
         4 
      THEN
         'Required' 
      WHEN
         8 
      THEN
         'Needed' 
      WHEN
         9 
      THEN
         'Need+Sent' 
      WHEN
         11 
      THEN
         'Need+Accepted' 
      WHEN
         12 
      THEN
         'Need+Rejected' 
      WHEN
         13 
      THEN
         'Need+Required' 
   END
   AS secauthstatusstring, 
    fp.proccodeid, 
    pcode.ADACode AS ADACode, 
    pcode.Descript as ADADescription,
    claimid, 
    medproctype, 
    fp.donotbillinsflag, 
    diag, 
    amt, 
    amtpriminspaid, 
    amtsecinspaid, 
    materialcost, 
    fp.labexpense, 
    labfee2, 
    toothrangestart, 
    toothrangeend, 
    surfm, surfo, surfd, surfl, surff, surf5, 
    surfacestring AS surfacesbytes, 
    srflag AS surfaceRestFlagLowBits, 
    srflagex AS surfaceRestFlagHighBits, 
    invalidasofflagstpdate AS txplannedDate, 
    refid, reftype
    {0}
FROM
   admin.fullproclog fp 
   LEFT JOIN
      admin.proccode pcode 
      ON (fp.proccodeid = pcode.proccodeid) 
WHERE
   chartstatus IN 
   (
      102, 105 , 106 , 107 , 112 
   )
";
        /// <summary>
        /// Shared by every instance and used in both catch blocks of PopulateFromReader.
        /// </summary>
        private static object logger = DallaTor.Logging.Logger.GetLogger(typeof(ProcedureDAO));
        static bool LoggedNotCompatibleMessage = false;

		public override string GenerateBaseCommand()
		{
			// When left empty, {0} is replaced with nothing and the base column list is used
			// unchanged.
			var startdate = string.Empty;
			// starting in dentrix 16.4, StartDate and CompletionDate fields were added
			if (DallaTor.Dentrix.DentrixAPI.DentrixAPI.GetDentrixVersion() >= 1640)
			{
				// The leading comma is required because this text follows the last column,
				// reftype, in the select list.
				startdate = ",fp.startdate, fp.completiondate";
			}

			return string.Format(SQLSTATEMENT, startdate);
		}

        public ProcedureDAO(IConfigurationLoader loader) : base(loader)
		{
        }

		/// <summary>
		/// Each nullable date column maps to DateTime.MinValue. Other columns are converted
		/// directly, so a DBNull in one of them throws an InvalidCastException, which the outer
		/// catch logs with the TransID read so far and then rethrows.
		/// </summary>
		public override Transaction PopulateFromReader(IDataReader dbReader)
		{
			var trans = new Transaction();

			try
			{
				// Read first so that the error log for any later column can name the record.
				trans.TransID = Convert.ToInt32(dbReader["procedureid"]);

				// These defaults remain when the reader has no start or completion columns.
				trans.StartDate = DateTime.MinValue;
				trans.CompletionDate = DateTime.MinValue;

				trans.automodifiedtimestamp = dbReader.IsDBNull(dbReader.GetOrdinal("autotimestamp"))
					? DateTime.MinValue
					: Convert.ToDateTime(dbReader["autotimestamp"]);
				trans.CreateDate = dbReader.IsDBNull(dbReader.GetOrdinal("createdate"))
					? DateTime.MinValue
					: Convert.ToDateTime(dbReader["createdate"]);
				trans.TransDate = dbReader.IsDBNull(dbReader.GetOrdinal("procdate"))
					? DateTime.MinValue
					: Convert.ToDateTime(dbReader["procdate"]);
				// GetOrdinal on IDataReader throws IndexOutOfRangeException for an unknown column
				// name, so on older versions control reaches the catch. The row still finishes
				// populating, with both dates left at MinValue.
				try
				{
					// startdate and Completiondate didn't exist before Dentrix 16.4
					if (dbReader.GetOrdinal("startdate") != -1)
					{
						trans.StartDate = dbReader.IsDBNull(dbReader.GetOrdinal("startdate"))
                            ? DateTime.MinValue
                            : Convert.ToDateTime(dbReader["startdate"]);
						trans.CompletionDate = dbReader.IsDBNull(dbReader.GetOrdinal("completiondate"))
							? DateTime.MinValue
							: Convert.ToDateTime(dbReader["completiondate"]);
					}
				}
				catch
				{
					if (!LoggedNotCompatibleMessage)
					{
                        DallaTor.Logging.Logger.Log(logger, "Failed to query Start/Completion date fields from Dentrix.  This version of Dentrix may not support them.", Logger.ELogLevel.Info);
						LoggedNotCompatibleMessage = true;
					}
				}
				trans.PatientID = Convert.ToInt32(dbReader["patid"]);
				trans.ResponsiblePartyID = Convert.ToInt32(dbReader["guarid"]);
				trans.ProviderID = Convert.ToString(dbReader["provid"]).Trim();

				trans.History = Convert.ToBoolean(dbReader["history"]);

				trans.TxCaseID = Convert.ToInt32(dbReader["txcaseid"]);

				trans.History = Convert.ToBoolean(dbReader["history"]);
				trans.Status = Convert.ToInt32(dbReader["chartstatus"]);
				trans.StatusString = Convert.ToString(dbReader["chartstatusstring"]).Trim();

				trans.ClaimPreAuthId = Convert.ToInt32(dbReader["preauthid"]);
				trans.PrimPreAuthEst = Convert.ToDecimal(dbReader["amtpreauth"]);
				trans.ClaimPrimStatus = Convert.ToInt32(dbReader["authstatus"]);
				trans.ClaimPrimStatusString = Convert.ToString(dbReader["authstatusstring"]).Trim();

				// Dollars and cents come from separate columns. For example, 120 dollars and 45
				// cents gives 120 + 45/100 = 120.45. Decimal division keeps the cents exact, and a
				// cents value of zero or less is ignored.
				trans.PrimSecAuthEst = Convert.ToDecimal(dbReader["amtsecpreauthdollar"]);
				decimal secondaryCents = Convert.ToDecimal(dbReader["amtsecpreauthcents"]);
				if (secondaryCents > 0)
					trans.PrimSecAuthEst += secondaryCents / 100;

				trans.ClaimSecStatus = Convert.ToInt32(dbReader["secauthstatus"]);
				trans.ClaimSecStatusString = Convert.ToString(dbReader["secauthstatusstring"]).Trim();

                trans.ServiceCodeId = Convert.ToInt32(dbReader["proccodeid"]);
				trans.ServiceCode = Convert.ToString(dbReader["ADACode"]).Trim();
				trans.Description = Convert.ToString(dbReader["ADADescription"]).Trim();

				trans.ClaimID = Convert.ToInt32(dbReader["claimid"]);
                trans.DoNotBillInsurance = Convert.ToBoolean(dbReader["donotbillinsflag"]);
				trans.Amount = Convert.ToDecimal(dbReader["amt"]);
				trans.PaidPrimary = Convert.ToDecimal(dbReader["amtpriminspaid"]);
				trans.PaidSecondary = Convert.ToDecimal(dbReader["amtsecinspaid"]);

				// Either Tooth or ToothRange is set, never both. A start and end of 3 and 3 gives
				// Tooth "3", while 3 and 5 gives ToothRange "3-5".
				int toothStart = Convert.ToInt32(dbReader["toothrangestart"]);
				int toothEnd = Convert.ToInt32(dbReader["toothrangeend"]);

				if (toothStart == toothEnd)
				{
					trans.Tooth = toothStart.ToString();
				}
				else
				{
					trans.ToothRange = string.Format("{0}-{1}", toothStart, toothEnd);
				}

				// Surface letters are appended in the fixed order M, O, D, L, F, 5. With the m, o
				// and l flags set the result is "MOL", and with no flags set it stays empty.
				trans.Surface = string.Empty;

				if (Convert.ToBoolean(dbReader["surfm"]))
					trans.Surface += "M";
				if (Convert.ToBoolean(dbReader["surfo"]))
					trans.Surface += "O";
				if (Convert.ToBoolean(dbReader["surfd"]))
					trans.Surface += "D";
				if (Convert.ToBoolean(dbReader["surfl"]))
					trans.Surface += "L";
				if (Convert.ToBoolean(dbReader["surff"]))
					trans.Surface += "F";
				if (Convert.ToBoolean(dbReader["surf5"]))
					trans.Surface += "5";

				// BitConverter renders the bytes as dash-separated uppercase hex, and removing the
				// dashes gives, for example, bytes 0x0A and 0xFF as "0AFF".
				trans.SurfaceBytes = BitConverter.ToString((byte[])(dbReader["surfacesbytes"])).Replace("-", string.Empty);

				trans.PlannedDate = dbReader.IsDBNull(dbReader.GetOrdinal("txplannedDate"))
					? DateTime.MinValue
					: Convert.ToDateTime(dbReader["txplannedDate"]);

				trans.RefId = Convert.ToInt32(dbReader["refid"]);
				trans.RefType = Convert.ToByte(dbReader["reftype"]);
			}
			catch (Exception ex)
			{
                DallaTor.Logging.Logger.Log(logger, string.Format("An exception occured parsing Dentrix procedure record[{0}]: {1}\n{2}", trans.TransID, ex.Message, ex.StackTrace), Logger.ELogLevel.Error);
				throw;
			}
			return trans;
		}
        
        /// <summary>
        /// BETWEEN is inclusive at both ends, so min 10 and max 20 includes procid 10 and procid
        /// 20. The values are formatted into the SQL text as integers and appended to the base
        /// WHERE clause.
        /// </summary>
        public string GetMinMaxSelectQuery(int min, int max)
        {
            return string.Format("{0} AND fp.procid between {1} and {2}", GenerateBaseCommand(), min, max);
        }

        /// <summary>
        /// Adapts PopulateFromReader to IDataQueryable, which works with the DataObjectBase type.
        /// </summary>
        public DataObjectBase Populate(IDataReader rdr)
        {
            return this.PopulateFromReader(rdr);
        }

        /// <summary>
        /// Names the same procid column that GetMinMaxSelectQuery filters on.
        /// </summary>
        public override string RowIdentifierColumnName
        {
            get { return "ProcId"; }
        }

        public override string TableName
        {
            get { return "admin.fullproclog"; }
        }

		/// <summary>
		/// Builds the same modified-time filter as HandleAutoModifiedTimeFilter for callers that
		/// bind their own parameters. The tuples must be added in this order because the
		/// placeholders are positional, so the first ? takes lastModTime1 and the second takes
		/// lastModTime2.
		/// </summary>
		public string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams)
		{
			queryParams.Add(new Tuple<string, object>("lastModTime1", lastModTime));
			queryParams.Add(new Tuple<string, object>("lastModTime2", lastModTime));
			return this.GenerateBaseCommand() + " AND(fp.automodifiedTimestamp > ? OR  pcode.automodifiedTimestamp > ?) ORDER BY fp.automodifiedTimestamp ASC";
        }
    }
}
