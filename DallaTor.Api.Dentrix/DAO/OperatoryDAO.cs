/*
 * Reads operatories, the admin.rsc rows with rsctype 3, into Room objects through the BaseDAO
 * pattern, using idnum as the row identifier. Both query variants return the plain base query, so
 * every call reads all such rows.
 */
using DallaTor.Common.Data;
using DallaTor.Dentrix.DAO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DallaTor.Dentrix.DAO
{
    public class OperatoryDAO : BaseDAO<Room>, IDataQueryable
    {

        public override string RowIdentifierColumnName
        {
            get
            {
                return "idnum";
            }
        }

        public override string TableName
        {
            get
            {
                return "admin.rsc";
            }
        }

        public string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams)
        {
            // The time is not used and no parameter is added, which matches the query having no ?
            // placeholder to bind.
            return GenerateBaseCommand();
        }

        /// note we can't restrict to only rscid for op either... no primary key domain/tablename associations defined.  rscid just a prefix on id only.
        public override string GenerateBaseCommand()
        {
            return @"
select
   automodifiedtimestamp,
   rscid as opid,
   idnum,
   title 
from
   admin.rsc 
where
   rsctype = 3 ";
        }

        public OperatoryDAO(Common.Interfaces.IConfigurationLoader loader) : base(loader)
        {

        }

        public override bool SupportDeletes()
        {
            return false;
        }
        
        public override string GetIdentityOnlyCommand()
        {
            return @"select idnum from admin.rsc where rsctype = 3";
        }

        public override Room PopulateFromReader(IDataReader dbReader)
        {
            // rscid and title are trimmed, so padding in the stored text does not reach RoomId or
            // Title.
            return new Room
            {
                automodifiedtimestamp = Convert.ToDateTime(dbReader["automodifiedtimestamp"]),
                RoomId = Convert.ToString(dbReader["opid"]).Trim(),
                IdNumber = Convert.ToInt32(dbReader["idnum"]),
                Title = Convert.ToString(dbReader["title"]).Trim()
            };
        }

        public string GetMinMaxSelectQuery(int min, int max)
        {
            // Like the last-modified variant, this ignores the range and returns every operatory.
            return GenerateBaseCommand();
        }

        public DataObjectBase Populate(IDataReader rdr)
        {
            return PopulateFromReader(rdr);
        }
    }
}
