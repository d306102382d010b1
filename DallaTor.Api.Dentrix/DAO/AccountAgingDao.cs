/*
 * Maps rows of admin.aging, one per guarantor keyed by guarid, into AccountAging objects that hold
 * balances split into 0-30, 31-60, 61-90 and 91-plus day buckets, plus the last payment and
 * billing dates. Each query starts from the SELECT in GenerateBaseCommand, and the sync filter,
 * the guarid range query and the last-modified query each append a WHERE clause to it. That base
 * text must therefore carry no WHERE of its own. Rows are read back through PopulateFromReader,
 * and Populate exposes that result as a DataObjectBase.
 */
using DallaTor.Common.Data;
using DallaTor.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;

namespace DallaTor.Dentrix.DAO
{
    public class AccountAgingDao : BaseDAO<AccountAging>, IDataQueryable
    {
        public override string RowIdentifierColumnName
        {
            get { return "guarid"; }
        }

        public override string TableName
        {
            get { return "admin.aging"; }
        }

        public override string GenerateBaseCommand()
        {
            return @"
SELECT
   automodifiedtimestamp,
   guarid,
   aging0to30,
   aging31to60,
   aging61to90,
   aging91plus,
   agingdate,
   lastpaydate,
   lastinspaydate,
   lastbillingdate,
   billingtype 
FROM
   admin.aging
";
        }
        public AccountAgingDao(IConfigurationLoader loader) : base(loader)
        {
        }

        protected override void HandleAutoModifiedTimeFilter(IDbCommand command, DateTime lastSyncTime)
        {
            // DateTime.MinValue means there was no earlier sync, so the whole table is read
            // without a filter or ordering. Otherwise only rows changed at or after lastSyncTime
            // are read, oldest first, with the time bound through one positional ? parameter.
            if (lastSyncTime != DateTime.MinValue)
            {
                command.CommandText += " WHERE automodifiedTimestamp >= ? ORDER BY automodifiedTimestamp ASC";
                command.Parameters.Add(CreateParameter(lastSyncTime, DbType.DateTime, command));
            }
        }
        public override AccountAging PopulateFromReader(IDataReader dbReader)
        {
            return new AccountAging
            {
                automodifiedtimestamp = Convert.ToDateTime(dbReader["automodifiedtimestamp"]),
                guarid = Convert.ToInt32(dbReader["guarid"]),
                aging0to30 = Convert.ToDecimal(dbReader["aging0to30"]),
                aging31to60 = Convert.ToDecimal(dbReader["aging31to60"]),
                aging61to90 = Convert.ToDecimal(dbReader["aging61to90"]),
                aging91plus = Convert.ToDecimal(dbReader["aging91plus"]),
                lastpaymentdate = dbReader.IsDBNull(dbReader.GetOrdinal("lastpaydate")) ? DateTime.MinValue : Convert.ToDateTime(dbReader["lastpaydate"]),
                lastinsurancepaydate = dbReader.IsDBNull(dbReader.GetOrdinal("lastinspaydate")) ? DateTime.MinValue : Convert.ToDateTime(dbReader["lastinspaydate"]),
                lastbillingdate = dbReader.IsDBNull(dbReader.GetOrdinal("lastbillingdate")) ? DateTime.MinValue : Convert.ToDateTime(dbReader["lastbillingdate"]),
                billingtype = Convert.ToInt32(dbReader["billingtype"]),
            };
        }

        public override bool SupportDeletes()
        {
            return false;
        }
        public string GetMinMaxSelectQuery(int min, int max)
        {
            // BETWEEN includes both ends, so min 1 and max 500 selects guarid 1 through 500.
            return string.Format("{0} WHERE guarid BETWEEN {1} AND {2}", GenerateBaseCommand(), min, max);
        }

        public string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams)
        {
            queryParams.Add(new Tuple<string, object>("@lastdate", lastModTime));
            return string.Format("{0} WHERE automodifiedtimestamp >= ?", GenerateBaseCommand());
        }
        public DataObjectBase Populate(IDataReader rdr)
        {
            return PopulateFromReader(rdr);
        }
    }
}
