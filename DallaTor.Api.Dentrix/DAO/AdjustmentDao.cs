/*
 * Reads adjustment rows out of admin.fullproclog, meaning entries with chartstatus 90 and
 * proclogclass 2, and maps them into Adjustment objects. The base query already ends in a WHERE
 * clause, so each filter added later (sync timestamp, procid range or last-modified time) is
 * joined with AND. Each description is looked up in admin.fulldef under definition type 9 by the
 * row's proclogorder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DallaTor.Common.Data;
using DallaTor.Common.Interfaces;

namespace DallaTor.Dentrix.DAO
{
    public class AdjustmentDao : BaseDAO<Adjustment>, IDataQueryable
    {
        public override string RowIdentifierColumnName
        {
            get { return "procid"; }
        }

        public override string TableName
        {
            get { return "admin.fullproclog"; }
        }

        public string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams)
        {
            queryParams.Add(new Tuple<string, object>("lastModTime", lastModTime));
            return string.Format("{0} AND fp.automodifiedtimestamp >= ?", GenerateBaseCommand());
        }

        public override string GenerateBaseCommand()
        {
            // Both CASE columns depend only on claimid: claimid 0 gives adjusttype 0 with the text
            // 'Insurance Adjustment', and any other value gives 1 with 'Patient Adjustment'. The
            // LEFT JOIN keeps adjustments that have no matching definition row.
            return @"
SELECT
   fp.automodifiedtimestamp,
   fp.procdate,
   fp.createdate,
   fp.procid AS adjustid,
   fp.proccodeid AS patid,
   fp.guarid,
   fp.claimid,
   CASE
      fp.claimid 
      WHEN
         0 
      THEN
         0 
      ELSE
         1 
   END
   AS adjusttype, 
   CASE
      fp.claimid 
      WHEN
         0 
      THEN
         'Insurance Adjustment' 
      ELSE
         'Patient Adjustment' 
   END
   AS adjusttypestring,
   fp.proclogorder AS adjustdefid,
   fd.descript AS adjustdescript,
   fp.amt AS amount,
   fp.history,
   fp.appliedtopa,
   fp.provid
FROM
   admin.fullproclog fp 
   LEFT JOIN
      admin.fulldef fd 
      ON fd.deftype = 9 
      AND fd.defid = fp.proclogorder 
WHERE
   fp.chartstatus = 90 
   AND fp.proclogclass = 2";
        }

        public AdjustmentDao(IConfigurationLoader loader) : base(loader)
        {
        }
        
        protected override void HandleAutoModifiedTimeFilter(IDbCommand command, DateTime lastSyncTime)
        {
            // Skipped when lastSyncTime is DateTime.MinValue, which means a full read. Otherwise
            // the clause is joined with AND because the base query already has a WHERE, and rows
            // come back oldest change first.
            if (lastSyncTime != DateTime.MinValue)
            {
                command.CommandText += " AND fp.automodifiedTimestamp >= ? ORDER BY fp.automodifiedTimestamp ASC";
                command.Parameters.Add(CreateParameter(lastSyncTime, DbType.DateTime, command));
            }
        }

        public override string GetIdentityOnlyCommand()
        {
            // Uses the same chartstatus and proclogclass filter as the full query, so the ids
            // match the rows that query returns.
            return "SELECT procid as adjustid FROM admin.fullproclog where chartstatus = 90 and proclogclass = 2";
        }

        public override Adjustment PopulateFromReader(IDataReader dbReader)
        {
            // With no matching fulldef row, adjustdescript is DB null, which Convert.ToString
            // turns into an empty string before Trim. patid is filled from the proccodeid column
            // through the query's alias.
            return new Adjustment {
                automodifiedtimestamp = Convert.ToDateTime(dbReader["automodifiedtimestamp"]),
                procdate = Convert.ToDateTime(dbReader["procdate"]),
                createdate = Convert.ToDateTime(dbReader["createdate"]),
                adjustid = Convert.ToInt32(dbReader["adjustid"]),
                patid = Convert.ToInt32(dbReader["patid"]),
                guarid = Convert.ToInt32(dbReader["guarid"]),
                claimid = Convert.ToInt32(dbReader["claimid"]),
                adjusttype = Convert.ToInt32(dbReader["adjusttype"]),
                adjusttypestring = Convert.ToString(dbReader["adjusttypestring"]).Trim(),
                adjustdefid = Convert.ToInt32(dbReader["adjustdefid"]),
                adjustdescript = Convert.ToString(dbReader["adjustdescript"]).Trim(),
                amount = Convert.ToDecimal(dbReader["amount"]),
                history = Convert.ToBoolean(dbReader["history"]),
                appliedtopaymentagreement = Convert.ToBoolean(dbReader["appliedtopa"]),
                provid = Convert.ToString(dbReader["provid"]),
            };
        }

        public override bool SupportDeletes()
        {
            return false;
        }
        public string GetMinMaxSelectQuery(int min, int max)
        {
            // The range includes both ends, so 100 and 199 give procid 100 through 199; the ints
            // are written straight into the SQL text.
            return string.Format("{0} AND fp.procid BETWEEN {1} AND {2}", GenerateBaseCommand(), min, max);
        }
        public DataObjectBase Populate(IDataReader rdr)
        {
            return PopulateFromReader(rdr);
        }
    }
}
