/*
 * Contract for sources that produce SELECT text by last-modified time or by a min/max pair, and
 * map each reader row to a DataObjectBase.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DallaTor.Common.DTO;

namespace DallaTor.Common.Data
{
    public interface IDataQueryable
    {
        string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams);

        string GetMinMaxSelectQuery(int min, int max);

        DataObjectBase Populate(IDataReader rdr);
    }
}
