/*
 * Reads charge rows of proclogclass 4 or 8 with chartstatus 90 from admin.fullproclog and maps
 * each one to a Charge. Every query builder starts from GenerateBaseCommand, whose WHERE clause is
 * already open, so extra filters are added with AND. GetLastModDateSelect fetches rows changed
 * since a timestamp, using a positional parameter that the caller binds. GetMinMaxSelectQuery
 * fetches a procid range, and Populate hands each result row to PopulateFromReader.
 */
using DallaTor.Common.Data;
using DallaTor.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;

namespace DallaTor.Dentrix.DAO
{
    public class ChargeDao : BaseDAO<Charge>, IDataQueryable
    {

        /// <summary>
        /// procid is the key used by the range query and, under the alias chargeid, by
        /// GetIdentityOnlyCommand.
        /// </summary>
        public override string RowIdentifierColumnName 
        { 
            get
            {
                return "procid";
            }
        }

        public override string TableName 
        { 
            get
            {
                return "admin.fullproclog";
            }
        }


        /// <summary>
        /// Adds the timestamp to the caller's list and returns SQL with a ? marker. ODBC binds
        /// markers by position, so the list order must match the marker order.
        /// </summary>
        public string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams)
        {
            queryParams.Add(new Tuple<string, object>("lastModTime", lastModTime));

            // Starts with AND because the base command already ends inside a WHERE clause.
            return $"{GenerateBaseCommand()}  AND automodifiedtimestamp >= ?";
        }

        public override string GenerateBaseCommand()
        {
            // procid is selected twice, once as chargeid and once under its own name, and
            // PopulateFromReader reads the plain procid. The CASE labels class 4 'Finance Charge'
            // and class 8 'Late Charge'.
            return @"
SELECT
   automodifiedtimestamp,
   procid AS chargeid,
   procid,
   proccodeid AS patid,
   guarid,
   procdate,
   createdate,
   provid,
   proclogclass AS chargetype,
   CASE
      proclogclass 
      WHEN
         4 
      THEN
         'Finance Charge' 
      WHEN
         8 
      THEN
         'Late Charge' 
      ELSE
         '' 
   END
   AS chargetypestring, 
   amt AS amount, 
   history 
FROM
   admin.fullproclog 
WHERE
   chartstatus = 90 
   AND proclogclass IN 
   (
      4, 8
   )";
        }

        public ChargeDao(IConfigurationLoader loader) : base(loader)
        {
        }

        public override string GetIdentityOnlyCommand()
        {
            return "SELECT procid as chargeid from admin.fullproclog where chartstatus = 90 and proclogclass in (4,8)";
        }

        /// <summary>
        /// Convert.ToDateTime, ToInt32 and ToDecimal throw on DBNull, and nothing here catches
        /// that, so a null in one of those columns stops the read with an exception.
        /// </summary>
        public override Charge PopulateFromReader(IDataReader dbReader)
        {
            return new Charge
            {
                automodifiedtimestamp = Convert.ToDateTime(dbReader["automodifiedtimestamp"]),
                chargeId = Convert.ToInt32(dbReader["procid"]),
                patid = Convert.ToInt32(dbReader["patid"]),
                guarid = Convert.ToInt32(dbReader["guarid"]),
                procdate = Convert.ToDateTime(dbReader["procdate"]),
                createdate = Convert.ToDateTime(dbReader["createdate"]),
                provid = Convert.ToString(dbReader["provid"]),
                chargetype = Convert.ToInt32(dbReader["chargetype"]),
                chargetypestring = Convert.ToString(dbReader["chargetypestring"]),
                amount = Convert.ToDecimal(dbReader["amount"]),
                history = Convert.ToBoolean(dbReader["history"])
            };
        }

        public override bool SupportDeletes()
        {
            return false;
        }

        /// <summary>
        /// BETWEEN is inclusive, so min 100 and max 199 returns procid 100 through 199.
        /// </summary>
        public string GetMinMaxSelectQuery(int min, int max)
        {
            return $"{GenerateBaseCommand()}  AND procid BETWEEN {min} and {max}";
        }

        public DataObjectBase Populate(IDataReader rdr)
        {
            return PopulateFromReader(rdr);
        }
    }
}
