/*
 * Reads rows from admin.rsc with rsctype 1, each left-joined to an optional specialty definition,
 * and maps each row into a Provider. The reported timestamp is the later of the rsc row's and the
 * definition row's modification times, so a change to either can be picked up by the modified-time
 * filter. StaffDao derives from this class and replaces only the SQL text. Because the query
 * methods call GenerateBaseCommand virtually, all of this class's filtering and population logic
 * also applies to staff rows.
 */
using DallaTor.Common.Data;
using DallaTor.Common.Interfaces;
using DallaTor.Data;
using DallaTor.Logging;
using System;
using System.Collections.Generic;
using System.Data;

namespace DallaTor.Dentrix.DAO
{
    public class ProviderDAO : BaseDAO<DallaTor.Common.Data.Provider>, IDataQueryable
    {
        /// <summary>
        /// When no definition row matches, the comparison with NULL is not true, so the CASE falls
        /// to ELSE and uses the rsc timestamp.
        /// </summary>
        const string SQLSTATEMENT = @"SELECT
   CASE
      WHEN
         (
            def.automodifiedTimestamp > r.automodifiedTimestamp
         )
      THEN
         def.automodifiedTimestamp 
      ELSE
         r.automodifiedTimestamp 
   END
   as autotimestamp, rscid AS provid, rsctype AS provtype, rscclass AS provclass, lastname, firstname, mi, title, street1, city, country, phoneext, ssn, state, zipcode, phone, street2, def.descript as specialtydesc, isnonperson, inactive, provnum, email, idnum 
FROM
   admin.rsc r 
   LEFT JOIN
      admin.fulldef def 
      ON(r.specialty = def.defid 
      AND def.deftype = 25) 
   LEFT JOIN
      admin.erxprovinfo e 
      ON e.providerid = r.rscid 
      AND rsctype = 1 
WHERE
   (
      rsctype = 1 
   )
";

        /// <summary>
        /// The clause is appended directly after the base query's WHERE condition. Both positional
        /// ? parameters are bound to lastSyncTime, in order.
        /// </summary>
        protected override void HandleAutoModifiedTimeFilter(IDbCommand command, DateTime lastSyncTime)
		{
			command.CommandText += "AND (r.automodifiedtimestamp > ? OR def.automodifiedtimestamp > ?) ORDER BY r.automodifiedtimestamp ASC";
			command.Parameters.Add(CreateParameter(lastSyncTime, System.Data.DbType.DateTime, command));
            command.Parameters.Add(CreateParameter(lastSyncTime, System.Data.DbType.DateTime, command));
        }

        /// <summary>
        /// Matches the column returned by GetIdentityOnlyCommand.
        /// </summary>
        public override string RowIdentifierColumnName
        {
            get { return "idnum"; }
        }

        public override string TableName
        {
            get { return " admin.rsc"; }
        }

		public string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams)
		{
			return GenerateBaseCommand();
		}
		public ProviderDAO(IConfigurationLoader loader) : base(loader)
		{
        }

        /// <summary>
        /// The autotimestamp is converted without a null check. The CASE in the query always
        /// supplies the rsc timestamp when no definition row joins, though the rsc timestamp can
        /// itself be NULL.
        /// </summary>
        public override Provider PopulateFromReader(IDataReader dbReader)
        {
            Provider provider = new Provider();

            provider.automodifiedtimestamp = Convert.ToDateTime(dbReader["autotimestamp"]);
            provider.ProviderID = Convert.ToString(dbReader["provid"]).Trim();

            // For rsctype 1, provclass 0 means Dentist and any other class means Specialist, and
            // rsctype 2 means Staff. Any other value leaves ProviderType at its default.
            switch (Convert.ToByte(dbReader["provtype"]))
            {
                case 1:
                    if (Convert.ToByte(dbReader["provclass"]) == 0)
                    {
                        provider.ProviderType = Provider.EProviderType.Dentist;  // Doc obj
                    }
                    else
                    {
                        provider.ProviderType = Provider.EProviderType.Specialist;  // Spec type
                    }
                    break;
                case 2:
                    provider.ProviderType = Provider.EProviderType.Staff;  // Staff
                    break;
            }
            provider.LastName = Convert.ToString(dbReader["lastname"]).Trim();
            provider.FirstName = Convert.ToString(dbReader["firstname"]).Trim();
            provider.MiddleName = Convert.ToString(dbReader["mi"]).Trim();
            provider.Title = Convert.ToString(dbReader["title"]).Trim();
            provider.Address1 = Convert.ToString(dbReader["street1"]).Trim();
            provider.Address2 = Convert.ToString(dbReader["street2"]).Trim();
            provider.City = Convert.ToString(dbReader["city"]).Trim();
            provider.Phone = Convert.ToString(dbReader["phone"]).Trim();
            provider.Zipcode = Convert.ToString(dbReader["zipcode"]).Trim();
            provider.State = Convert.ToString(dbReader["state"]).Trim();
            provider.Email = Convert.ToString(dbReader["email"]).Trim();
            provider.IdNumber = Convert.ToInt32(dbReader["idnum"]);
            provider.IsInactive = Convert.ToBoolean(dbReader["inactive"]);
            provider.IsNonPerson = Convert.ToBoolean(dbReader["isnonperson"]);
            // Staff rows get the literal "Staff" whatever the joined definition holds.
            provider.Specialty = provider.ProviderType == Provider.EProviderType.Staff
                ? "Staff"
                : Convert.ToString(dbReader["specialtydesc"]).Trim();
            return provider;
        }

        public override string GenerateBaseCommand()
		{
			return SQLSTATEMENT;
		}

        public override string GetIdentityOnlyCommand()
        {
            return "select idnum from admin.rsc where rsctype = 1";
        }

        public string GetMinMaxSelectQuery(int min, int max)
        {
            return this.GenerateBaseCommand();
        }

        public DallaTor.Common.Data.DataObjectBase Populate(IDataReader rdr)
        {
            return this.PopulateFromReader(rdr);
        }
    }
}
