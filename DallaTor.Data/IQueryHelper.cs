using System;
using System.Collections.Generic;
using System.Data;
using DallaTor.Common.Data;

namespace DallaTor.Data
{
	/// <summary>
	/// The queries a plugin runs against its practice database
	/// </summary>
	public interface IQueryHelper
	{
		List<DataObjectBase> GetDataObjects<T>(SqlHelper.GetConnectionDelegate getConnection, IDataQueryable instanceHelper, string args = null) where T : DataObjectBase;

		List<Dictionary<string, object>> GetDataFromQuery(SqlHelper.GetConnectionDelegate getConnection, string queryText, List<Tuple<string, object>> queryParams = null);

		object ExecuteScalarQuery(IDbConnection dbConnection, string queryText, List<Tuple<string, object>> queryParams);

		void ExecuteSelect<T>(IDataQueryable instanceHelper, List<DataObjectBase> results, List<Tuple<string, object>> queryParams, string queryText, IDbConnection dbConnection) where T : DataObjectBase;

		bool WasDateTimeArgs(string args, out DateTime parsedDateTime);

		bool WasMinMaxArgs(string args, out int minRange, out int maxRange);
	}
}
