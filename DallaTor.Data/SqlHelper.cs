/*
 * Builds and runs parameterised SQL through the ADO.NET interfaces, turning result rows into data
 * objects, dictionaries or a single scalar. GetDataObjects reads a text argument: a "min;max"
 * range or a leading date chooses the query that the IDataQueryable helper builds, and anything
 * else falls back to rows modified since yesterday. Each method that takes a GetConnectionDelegate
 * gets a fresh connection from it and disposes it when done. ExecuteSelect and the IDbConnection
 * overload of ExecuteScalarQuery work on the caller's connection instead. Failures are logged
 * through the shared static logger and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using DallaTor.Common;
using DallaTor.Logging;
using DallaTor.Common.Data;
using DallaTor.Common.Helpers;
using System.Data.Odbc;

namespace DallaTor.Data
{
	public class SqlHelper : IQueryHelper
	{
		private static object logger = Logger.GetLogger(typeof(SqlHelper));
		public const string LastModParamIdentifier = "@lastModDate";
		/// <summary>
		/// Supplies a connection on demand; the methods here wrap the returned connection in a
		/// using block, so they dispose it themselves.
		/// </summary>
		public delegate IDbConnection GetConnectionDelegate();

		/// <summary>
		/// validate the passed string follows ^(\d+);(\d+)$, match return the two integers for the min...max specified in the string
		/// </summary>
		/// <param name="args"></param>
		/// <param name="minRange"></param>
		/// <param name="maxRange"></param>
		/// <returns></returns>
		public static bool WasMinMaxArgs(string args, out int minRange, out int maxRange)
		{
			minRange = 0;
			maxRange = 0;
			// Example: "12;5" matches, then swaps to min 5, max 12; equal values such as "7;7" are
			// kept as given. Digit runs too large for Int32 make Convert.ToInt32 throw
			// OverflowException instead of returning false.
			if (args != null && minMaxRecordRange.IsMatch(args))
			{
				//validate the range
				Match range = minMaxRecordRange.Match(args);
				if (range.Success)
				{
					//grab the ints
					minRange = Convert.ToInt32(range.Groups[1].Value);
					maxRange = Convert.ToInt32(range.Groups[2].Value);
					//adjust ranges flipped
					if (minRange != maxRange && minRange > maxRange)
					{
						int tmp = minRange;
						minRange = maxRange;
						maxRange = tmp;
					}
					return true;
				}
			}
			return false;
		}

		private static Regex minMaxRecordRange = new Regex(@"^(\d+);(\d+)$");
		private static Regex modifiedAfter = new Regex(@"^(\d{4}[\-\.\\/]\d{2}[\-\.\\/]\d{2})(T\d{2}:\d{2}:{2}[\.]+?\+\d{2}:\d{2})?");

		/// <summary>
		/// validate the passed string starts with a date (yyyy-MM-dd), match return the parsed date
		/// </summary>
		/// <param name="args"></param>
		/// <param name="parsedDateTime"></param>
		/// <returns></returns>
		public static bool WasDateTimeArgs(string args, out DateTime parsedDateTime)
		{
			// Callers get DateTime.Today whenever false is returned, so the out value is never
			// left at its default.
			parsedDateTime = DateTime.Today;
			if (args != null && modifiedAfter.IsMatch(args))
			{
				Match range = modifiedAfter.Match(args);
				if (range.Success)
				{
					parsedDateTime = DateTime.Today;
					// Only the leading date group is parsed, so any time part that the pattern
					// also matched is dropped. If TryParse rejects the captured text, the method
					// returns false and the value stays at today.
					if (DateTime.TryParse(range.Groups[1].Value, out DateTime parsedDate))
					{
						parsedDateTime = parsedDate;
						return true;
					}
				}
			}
			return false;
		}

		private string GetQueryStatement(string args, IDataQueryable helperInstance, List<Tuple<string, object>> queryParams)
		{
			string queryText = null;
			int minRange, maxRange;
			// The order decides the case. A range is checked first, then a leading date, and
			// anything else, including the empty string GetDataObjects passes for null, gets
			// yesterday's date. Only the date branches give the helper queryParams to fill; the
			// range branch leaves the list empty.
			if (WasMinMaxArgs(args, out minRange, out maxRange))
			{
				queryText = helperInstance.GetMinMaxSelectQuery(minRange, maxRange);
			}
			else
			{
				//check for a date arg only parse if date should be modified after
				DateTime modifiedAfter;
				if (WasDateTimeArgs(args, out modifiedAfter))
				{
					queryText = helperInstance.GetLastModDateSelect(modifiedAfter, queryParams);
				}
				else
				{
					queryText = helperInstance.GetLastModDateSelect(DateTime.Today.AddDays(-1d), queryParams);
				}
			}
			return queryText;
		}

		public List<DataObjectBase> GetDataObjects<T>(GetConnectionDelegate getConnection, IDataQueryable instanceHelper, string args = null) where T : DataObjectBase
		{
			List<DataObjectBase> list = new List<DataObjectBase>();
			// A null argument becomes empty, and so selects the yesterday query. Upper-casing
			// leaves the digits and separators the patterns look for unchanged.
			args = (args == null) ? string.Empty : args.ToUpper();
			List<Tuple<string, object>> queryParams = new List<Tuple<string, object>>();
			string queryText = GetQueryStatement(args, instanceHelper, queryParams);
			// If the helper builds no query, no connection is opened and an empty list is
			// returned.
			if (queryText != null)
			{
				using (IDbConnection cn = getConnection())
				{
					cn.Open();
					using (IDbCommand cmd = cn.CreateCommand())
					{
						cmd.CommandText = queryText;
						for (int i = 0; i < queryParams.Count; i++)
						{
							IDbDataParameter parameter = cmd.CreateParameter();
							parameter.ParameterName = queryParams[i].Item1;
							parameter.Value = queryParams[i].Item2;
							cmd.Parameters.Add(parameter);
						}
						using (IDataReader row = cmd.ExecuteReader())
						{
							while (row.Read())
							{
								DataObjectBase dataObject = instanceHelper.Populate(row);
								if (dataObject != null)
								{
									list.Add(dataObject);
								}
								else
								{
									// T is used only to name the type here. Throwing inside the
									// read loop discards every record gathered so far, so callers
									// never get a partial list.
									throw new InvalidOperationException(string.Format("Populate record failed for type {0}: null return", typeof(T).Name));
								}
							}
						}
					}
				}
			}
			return list;
		}

		public object ExecuteScalarQuery(GetConnectionDelegate getConnection, string queryText, List<Tuple<string, object>> queryParams)
		{
			try
			{
				using (IDbConnection cn = getConnection())
				{
					// The overload opens the connection only when it is not open yet, and closes
					// it afterwards. The using block then disposes it. An error is therefore
					// logged twice, once by each overload, before it is rethrown.
					return ExecuteScalarQuery(cn, queryText, queryParams);
				}
			}
			catch (Exception ex)
			{
				Logger.Log(logger, string.Format("Unable to execute scaler command(getConn): {0}", ex.Message), Logger.ELogLevel.Error);
				throw;
			}
		}

		public object ExecuteScalarQuery(IDbConnection dbConnection, string queryText, List<Tuple<string, object>> queryParams)
		{
			object result = null;
			// Tracks ownership. Only a connection this method opened is closed again, on success
			// or failure, while a connection the caller already had open stays open. queryParams
			// must be non-null, because its Count is read.
			bool closeConnection = false;
			try
			{
				if (dbConnection.State != ConnectionState.Open)
				{
					dbConnection.Open();
					closeConnection = true;
				}
				using (IDbCommand cmd = dbConnection.CreateCommand())
				{
					cmd.CommandText = queryText;
					for (int i = 0; i < queryParams.Count; i++)
					{
						IDbDataParameter parameter = cmd.CreateParameter();
						parameter.ParameterName = queryParams[i].Item1;
						parameter.Value = queryParams[i].Item2;
						cmd.Parameters.Add(parameter);
					}
					result = cmd.ExecuteScalar();
				}
				if (closeConnection)
				{
					dbConnection.Close();
				}
			}
			catch (Exception ex)
			{
				Logger.Log(logger, string.Format("Unable to execute scaler command(execute)[{0}]: {1}", queryText, ex.Message), Logger.ELogLevel.Error);
				if (closeConnection)
				{
					dbConnection.Close();
				}
				throw;
			}
			return result;

		}

		public List<Dictionary<string, object>> GetDataFromQuery(GetConnectionDelegate getConnection, string queryText, List<Tuple<string, object>> queryParams = null)
		{
			List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
			try
			{
				using (IDbConnection cn = getConnection())
				{
					cn.Open();
					using (IDbCommand cmd = cn.CreateCommand())
					{
						cmd.CommandText = queryText;
						// A null parameter list is replaced by an empty one, so the loop and the
						// later count logging both work.
						if (queryParams == null)
						{
							queryParams = new List<Tuple<string, object>>();
						}
						for (int i = 0; i < queryParams.Count; i++)
						{
							IDbDataParameter parameter = cmd.CreateParameter();
							parameter.ParameterName = queryParams[i].Item1;
							parameter.Value = queryParams[i].Item2;
							// A null value is only logged and is still added to the command. The
							// query text goes to the log only after it has passed through
							// EncryptionHelper.ProtectString.
							if (parameter.Value == null)
							{
								Logger.Log(logger, string.Format("Parameter value is null for name[{0},{1}]: {2}", i, parameter.ParameterName, EncryptionHelper.ProtectString(queryText)), Logger.ELogLevel.Error);
							}
							cmd.Parameters.Add(parameter);
						}
						using (IDataReader row = cmd.ExecuteReader())
						{
							while (row.Read())
							{
								Dictionary<string, object> rdata = new Dictionary<string, object>();
								for (int j = 0; j < row.FieldCount; j++)
								{
									// Each row becomes a dictionary keyed by column name. Two
									// columns with the same name make Add throw ArgumentException,
									// which the general catch logs and rethrows.
									rdata.Add(row.GetName(j), row.GetValue(j));
								}
								list.Add(rdata);
							}
						}
					}
				}
			}
			catch (OdbcException odbcEx)
			{
				Logger.Log(logger, string.Format("Unhandled OdbcException executing query[{0},{1}]: {2}", odbcEx.ErrorCode, odbcEx.Message, EncryptionHelper.ProtectString(queryText)), Logger.ELogLevel.Error);
				Logger.Log(logger, string.Format("Unhandled OdbcException executing query, param count: {0}", queryParams?.Count ?? 0), Logger.ELogLevel.Info);
				throw;
			}
			catch (Exception ex)
			{
				Logger.Log(logger, string.Format("Unhandled Exception executing query[{0}]: {1}", ex.Message, EncryptionHelper.ProtectString(queryText)), Logger.ELogLevel.Error);
				Logger.Log(logger, string.Format("Unhandled Exception executing query, param count: {0}", queryParams?.Count ?? 0), Logger.ELogLevel.Info);
				throw;
			}
			return list;
		}

		/// <summary>
		/// Runs a select on the caller's open connection and adds the populated records to the results
		/// </summary>
		public void ExecuteSelect<T>(IDataQueryable instanceHelper, List<DataObjectBase> results, List<Tuple<string, object>> queryParams, string queryText, IDbConnection dbConnection) where T : DataObjectBase
		{
			// The caller owns dbConnection. It must already be open, and it is neither opened nor
			// closed here. Records are appended to the caller's results list exactly as Populate
			// returns them, and a null queryParams means the command gets no parameters.
			using (IDbCommand cmd = dbConnection.CreateCommand())
			{
				cmd.CommandText = queryText;
				foreach (var queryParam in queryParams ?? new List<Tuple<string, object>>())
				{
					IDbDataParameter parameter = cmd.CreateParameter();
					parameter.ParameterName = queryParam.Item1;
					parameter.Value = queryParam.Item2;
					cmd.Parameters.Add(parameter);
				}
				using (IDataReader row = cmd.ExecuteReader())
				{
					while (row.Read())
					{
						results.Add(instanceHelper.Populate(row));
					}
				}
			}
		}

		/// <summary>
		/// Both interface members forward to the static parsers, so instance and static callers get
		/// the same matching rules.
		/// </summary>
		bool IQueryHelper.WasDateTimeArgs(string args, out DateTime parsedDateTime) => WasDateTimeArgs(args, out parsedDateTime);

		bool IQueryHelper.WasMinMaxArgs(string args, out int minRange, out int maxRange) => WasMinMaxArgs(args, out minRange, out maxRange);

		/// <summary>
		/// MakeParameter
		/// </summary>
		/// <param name="command"></param>
		/// <param name="paramName"></param>
		/// <param name="paramValue"></param>
		/// <param name="parameterDirection"></param>
		/// <param name="type"></param>
		public static void MakeParameter(IDbCommand command, string paramName, object paramValue, ParameterDirection parameterDirection, DbType type)
		{
			// Unlike the inline parameter loops elsewhere in this class, this helper also sets the
			// direction and DbType, so output or typed parameters can be added to a command.
			IDbDataParameter parameter = command.CreateParameter();
			parameter.ParameterName = paramName;
			parameter.Value = paramValue;
			parameter.Direction = parameterDirection;
			parameter.DbType = type;
			command.Parameters.Add(parameter);
		}
	}
}
