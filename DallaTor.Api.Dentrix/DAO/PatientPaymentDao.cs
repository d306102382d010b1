/*
 * Reads payment entries from the procedure log and joins a definition table to get each payment's
 * description. The base query already ends in a WHERE, so every filter here is appended with AND.
 * Last-modified reads, id-range paging and identity-only listing all narrow the same chartstatus
 * and proclogclass rows. Rows map to PatientPayment, and deletes are reported as unsupported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DallaTor.Common.Data;
using DallaTor.Common.Interfaces;
using DallaTor.Data;
using DallaTor.Logging;

namespace DallaTor.Dentrix.DAO
{
   public class PatientPaymentDao : BaseDAO<PatientPayment>, IDataQueryable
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
         queryParams.Add(new Tuple<string, object>("lastModTime1", lastModTime));
         // Adds one inclusive >= parameter, unlike the patient query's strict >. No ORDER BY is
         // added here, unlike in HandleAutoModifiedTimeFilter.
         return string.Format("{0} AND fp.automodifiedTimestamp >= ?", GenerateBaseCommand());
      }

      public override string GenerateBaseCommand()
      {
         // proccodeid is exposed as patid, and procid is selected twice, as payid and as procid.
         // The LEFT JOIN keeps payments with no matching definition; their description is DBNull.
         return @"
SELECT
   fp.automodifiedtimestamp,
   fp.procdate,
   fp.createdate,
   fp.procid AS payid,
   fp.procid,
   fp.proccodeid AS patid,
   fp.guarid,
   fp.proclogorder AS paymentdefid,
   fd.descript AS paymentdescript,
   fp.amt AS amount,
   fp.history,
   fp.appliedtopa,
   fp.provid
FROM
   admin.fullproclog fp 
   LEFT JOIN
      admin.fulldef fd 
      ON fd.deftype = 6 
      AND fd.defid = fp.proclogorder 
WHERE
   fp.chartstatus = 90 
   AND fp.proclogclass = 1";
      }

      public PatientPaymentDao(IConfigurationLoader loader)
         : base(loader)
      {
      }

      protected override void HandleAutoModifiedTimeFilter(IDbCommand command, DateTime lastSyncTime)
      {
         // DateTime.MinValue means a full read, so neither the filter nor the ORDER BY is added.
         if (lastSyncTime != DateTime.MinValue)
         {
            command.CommandText += " AND fp.automodifiedTimestamp >= ? ORDER BY fp.automodifiedTimestamp ASC";
            command.Parameters.Add(CreateParameter(lastSyncTime, DbType.DateTime, command));
         }
      }

      /// <summary>
      /// Uses the same row filter as the base query, so the listed ids match the rows the full
      /// query returns.
      /// </summary>
      public override string GetIdentityOnlyCommand()
      {
         return "SELECT procid FROM admin.fullproclog WHERE chartstatus = 90 and proclogclass = 1";
      }

      public override PatientPayment PopulateFromReader(IDataReader dbReader)
      {
         // There is no error handling here, so DBNull in any date, numeric or boolean column
         // throws to the caller. A missing description becomes an empty string. paymentid comes
         // from procid, which holds the same value as payid.
         PatientPayment retv = new PatientPayment
                               {
                                  automodifiedtimestamp = Convert.ToDateTime(dbReader["automodifiedtimestamp"]),
                                  procdate = Convert.ToDateTime(dbReader["procdate"]),
                                  createdate = Convert.ToDateTime(dbReader["createdate"]),
                                  paymentid = Convert.ToInt32(dbReader["procid"]),
                                  patid = Convert.ToInt32(dbReader["patid"]),
                                  guarid = Convert.ToInt32(dbReader["guarid"]),
                                  paymentdefid = Convert.ToInt32(dbReader["paymentdefid"]),
                                  paymentdescript = Convert.ToString(dbReader["paymentdescript"]),
                                  amount = Convert.ToDecimal(dbReader["amount"]),
                                  history = Convert.ToBoolean(dbReader["history"]),
                                  appliedtopayagreement = Convert.ToBoolean(dbReader["appliedtopa"]),
                                  provid = Convert.ToString(dbReader["provid"])
                               };
         return retv;
      }

      public override bool SupportDeletes()
      {
         return false;
      }

      /// <summary>
      /// Inclusive range on procid. For example, 100 and 199 append "AND fp.procid BETWEEN 100 AND
      /// 199".
      /// </summary>
      public string GetMinMaxSelectQuery(int min, int max)
      {
         return string.Format("{0} AND fp.procid BETWEEN {1} AND {2}", GenerateBaseCommand(), min, max);
      }

      public DataObjectBase Populate(IDataReader rdr)
      {
         return PopulateFromReader(rdr);
      }
   }
}
