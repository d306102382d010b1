/*
 * Reuses ProviderDAO's row mapping and query methods for rows with rsctype 2 by overriding only
 * GenerateBaseCommand and GetIdentityOnlyCommand. The inherited mapping then labels these rows
 * Staff and sets their Specialty to "Staff".
 */
using DallaTor.Common.Data;
using DallaTor.Common.Interfaces;
using DallaTor.Data;
using DallaTor.Logging;

namespace DallaTor.Dentrix.DAO
{
	public class StaffDao : ProviderDAO
	{
		// Provider Data Access object handles both providers and staff.  StaffDao just adds a check to make sure its a staffer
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
      AND rsctype = 2
WHERE
   (
      rsctype = 2
   )
";
		public StaffDao(IConfigurationLoader loader) : base(loader)
		{
        }

		/// <summary>
		/// This override replaces the base query everywhere ProviderDAO calls GenerateBaseCommand,
		/// so the inherited modified-time and range methods return staff rows. The const above is
		/// separate from ProviderDAO's private const of the same name.
		/// </summary>
		public override string GenerateBaseCommand()
		{
			return SQLSTATEMENT;
		}

        public override string GetIdentityOnlyCommand()
        {
            // Mirrors the rsctype filter in the staff query so that identity lists and full
            // queries cover the same rows.
            return "select idnum from admin.rsc where rsctype = 2";
        }
    }
}
