/*
 * Reads insurance payments from admin.fullproclog through the BaseDAO pattern, limited to rows
 * with chartstatus 90 and proclogclass 3. GenerateBaseCommand supplies the shared query that the
 * last-modified and id-range variants extend. PopulateFromReader, reached directly or through
 * Populate, turns each row into an InsurancePayment.
 */
using DallaTor.Common.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DallaTor.Dentrix.DAO
{
    public class InsurancePaymentDao : BaseDAO<InsurancePayment>, IDataQueryable
    {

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

        public string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams)
        {
            queryParams.Add(new Tuple<string, object>("lastModTime", lastModTime));
            // The base query already ends in a WHERE clause, so the filter is appended with "and".
            // The single parameter goes with the one ? placeholder.
            return string.Format("{0} and automodifiedtimestamp >= ?", GenerateBaseCommand());
        }
        /// status of 90 implies proc has total dollars sent from carrier.  No pr/WO etc.
        public override string GenerateBaseCommand()
        {
            // The CASE maps authstatus 0, 1 and 2 to a label. Any other value yields NULL, which
            // Convert.ToString in PopulateFromReader turns into an empty string. procid is aliased
            // to payid, the name the reader expects.
            return @"
select
   automodifiedtimestamp,
   procdate,
   createdate,
   procid as payid,
   patid,
   guarid,
   claimid,
   provid, 
   authstatus as inspaytype,
   case
      authstatus 
      when
         0 
      then
         'Check Payment' 
      when
         1 
      then
         'Electronic Payment' 
      when
         2 
      then
         'Credit Card Payment' 
   end
   as paytypestring, amt as amount, history 
from
   admin.fullproclog
WHERE
   chartstatus = 90 
   and proclogclass = 3";
        }

        public InsurancePaymentDao(Common.Interfaces.IConfigurationLoader loader) : base(loader)
        {

        }

        public override InsurancePayment PopulateFromReader(IDataReader dbReader)
        {
            return new InsurancePayment
            {
                automodifiedtimestamp = Convert.ToDateTime(dbReader["automodifiedtimestamp"]),
                procdate = Convert.ToDateTime(dbReader["procdate"]),
                createdate = Convert.ToDateTime(dbReader["createdate"]),
                paymentid = Convert.ToInt32(dbReader["payid"]),
                patid = Convert.ToInt32(dbReader["patid"]),
                guarid = Convert.ToInt32(dbReader["guarid"]),
                claimid = Convert.ToInt32(dbReader["claimid"]),
                inspaytype = Convert.ToInt32(dbReader["inspaytype"]),
                inspaydescript = Convert.ToString(dbReader["paytypestring"]),
                amount = Convert.ToDecimal(dbReader["amount"]),
                history = Convert.ToBoolean(dbReader["history"]),
                provid = Convert.ToString(dbReader["provid"])
            };
        }

        public override string GetIdentityOnlyCommand()
        {
            // Uses the same filter as the base query, so the ids it returns cover the same rows.
            return @"select procid from admin.fullproclog where chartstatus = 90 and proclogclass = 3";
        }

        public override bool SupportDeletes()
        {
            return false;
        }

        public string GetMinMaxSelectQuery(int min, int max)
        {
            // Inclusive range on procid, so min 100 and max 199 covers ids 100 through 199.
            return string.Format(@"{0} AND procid between {1} and {2}", GenerateBaseCommand(), min, max);
        }

        public DataObjectBase Populate(IDataReader rdr)
        {
            return PopulateFromReader(rdr);
        }
    }
}
