/*
 * Shared base for table readers: subclasses supply the SELECT text, the id column, the table name
 * and the row-to-object mapping, and the base class runs the queries. ReadAllObjects,
 * ExecuteSelect and ReadObjectsById each open a fresh connection from an IDataAccessor, run the
 * text and pass each row to PopulateFromReader through ExecutePopulateReader. Incremental reads
 * append a modified-timestamp filter and id lookups append an IN clause, each choosing WHERE or
 * AND by searching the base text. Debug logging of SQL and row counts happens only when the LogSql
 * setting parses to true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using DallaTor.Common.Data;
using DallaTor.Common.Interfaces;
using DallaTor.Logging;
using DallaTor.Common.DTO;

namespace DallaTor.Dentrix.DAO
{
    public abstract class BaseDAO<T> : IBaseDAO<T> where T : DataObjectBase
    {
        /// <summary>
        /// Set once in the constructor; every logging branch in this class checks it.
        /// </summary>
        protected readonly bool logSql;
        protected readonly IConfigurationLoader config; 

        /// <summary>
        /// Matches the letters "where" in any case anywhere in the text, so any earlier occurrence
        /// makes an appended filter start with AND instead of WHERE.
        /// </summary>
        internal Regex ContainsWhere = new Regex(@"([wW][hH][eE][rR][eE])");

        public BaseDAO(IConfigurationLoader config)
        {
            this.config = config;
            var loggingSql = config.GetSetting("LogSql");
            // Convert.ToBoolean accepts "true" or "false" in any case and throws FormatException
            // for other non-blank text, so a malformed setting fails construction.
            if (!string.IsNullOrWhiteSpace(loggingSql) && Convert.ToBoolean(loggingSql))
            {
                logSql = true;
            }
        }
        /// <summary>
        /// Returns an instance of type T built from the data reader object. Must be overriden in implementations
        /// </summary>
        /// <param name="dbReader"></param>
        /// <returns></returns>
        public abstract T PopulateFromReader(IDataReader dbReader);
        /// <summary>
        /// Returns the base command ued to populate T objects, must be overriden in implementations
        /// </summary>
        /// <returns></returns>
        public abstract string GenerateBaseCommand();

        /// <summary>
        /// Returns any standard where clause filtering for automodified timestamps by date time
        /// </summary>
        /// <param name="command"></param>
        /// <param name="lastSyncTime"></param>
        protected virtual void HandleAutoModifiedTimeFilter(IDbCommand command, DateTime lastSyncTime)
        {
            // DateTime.MinValue means no previous sync, so no filter is added and every row is
            // read.
            if (lastSyncTime != DateTime.MinValue)
            {
                // The commands use '?' placeholders, which bind by position, so parameters must be
                // added in the same order as their placeholders appear.
                command.CommandText += $" {(ContainsWhere.IsMatch(command.CommandText) ? "AND" : "WHERE")} automodifiedTimestamp >= ? ORDER BY automodifiedTimestamp ASC";
                command.Parameters.Add(CreateParameter(lastSyncTime, DbType.DateTime, command));
            }
        }

        /// <summary>
        /// Adds one object per row to the caller's list and logs the row count under the given
        /// label; the reader is disposed when reading ends or throws.
        /// </summary>
        private void ExecutePopulateReader(List<T> returnValue, IDbCommand command, string logString)
        {
            using (var dbReader = command.ExecuteReader())
            {
                var rowsProcessed = 0;
                while (dbReader.Read())
                {
                    rowsProcessed++;
                    returnValue.Add(PopulateFromReader(dbReader));
                }

                if (logSql)
                {
                    Logger.Log($"{logString}[{typeof(T).Name}]: {rowsProcessed}", Logger.ELogLevel.Debug);
                }
            }
        }

        /// <summary>
        /// Returns an empty list when the accessor gives no connection; the connection is disposed
        /// when the call ends.
        /// </summary>
        public virtual List<T> ReadAllObjects(IDataAccessor accessor, DateTime lastSyncDate)
        {
            var returnValue = new List<T>();
            using (var conn = accessor.GenConnection())
            {
                if (conn != null)
                {
                    conn.Open();
                    var command = conn.CreateCommand();
                    command.CommandText = GenerateBaseCommand();
                    // Checked here as well as in the filter method because overrides, such as the
                    // appointment one, add their filter without checking.
                    if (lastSyncDate != DateTime.MinValue)
                    {
                        HandleAutoModifiedTimeFilter(command, lastSyncDate);
                    }
                    if (logSql)
                    {
                        Logger.Log($"Executing query with param: {command.CommandText}", Logger.ELogLevel.Debug);
                    }
                    ExecutePopulateReader(returnValue, command, "Read All");
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Runs the text as given, with no parameters, so any filter values must already be written
        /// into commandText.
        /// </summary>
        public virtual List<T> ExecuteSelect(IDataAccessor accessor, string commandText)
        {
            var returnValue = new List<T>();
            using (var conn = accessor.GenConnection())
            {
                if (conn != null)
                {
                    conn.Open();
                    var command = conn.CreateCommand();
                    command.CommandText = commandText;

                    if (logSql)
                    {
                        Logger.Log($"Executing query with param: {command.CommandText}", Logger.ELogLevel.Debug);
                    }
                    ExecutePopulateReader(returnValue, command, "Targeted Query");
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Reads only the first column of each row and converts it to an int.
        /// </summary>
        public virtual List<int> ExecuteIdentityOnlySelect(IDataAccessor accessor)
        {
            var pkList = new List<int>();
            using (var conn = accessor.GenConnection())
            {
                if (conn != null)
                {
                    conn.Open();
                    var command = conn.CreateCommand();
                    command.CommandText = GetIdentityOnlyCommand();
                    if (logSql)
                    {
                        Logger.Log($"Executing query with param: {command.CommandText}", Logger.ELogLevel.Debug);
                    }
                    using (var dbReader = command.ExecuteReader())
                    {
                        var rowsProcessed = 0;
                        while (dbReader.Read())
                        {
                            rowsProcessed++;
                            pkList.Add(Convert.ToInt32(dbReader.GetValue(0)));
                        }

                        if (logSql)
                        {
                            Logger.Log($"Identities read[{typeof(T).Name}]: {rowsProcessed}", Logger.ELogLevel.Debug);
                        }
                    }
                }
            }

            return pkList;
        }

        /// <summary>
        /// Default form selects just the id column from TableName; subclasses may return their own
        /// text.
        /// </summary>
        public virtual string GetIdentityOnlyCommand()
        {
            return $"SELECT {this.RowIdentifierColumnName} FROM {this.TableName}";
        }

        /// <summary>
        /// Generates a base command with an in clause
        /// </summary>
        /// <returns></returns>
        public virtual string GetIdentitySelectInCommand(string inClause)
        {
            // The id list is inserted as plain text, so inClause must already be a comma-separated
            // list of values.
            var baseCommand = this.GenerateBaseCommand() ;
            return $"{baseCommand} {(ContainsWhere.IsMatch(baseCommand) ? "AND" : "WHERE" )} {this.RowIdentifierColumnName} IN( {inClause} ) ";   
        }
        /// <summary>
        /// Creates an IDB Data Parameter
        /// </summary>
        /// <param name="paramValue"></param>
        /// <param name="paramType"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        protected static IDbDataParameter CreateParameter(object paramValue, DbType paramType, IDbCommand command)
        {
            // Creates the parameter from the command so it matches the provider, but does not add
            // it; callers add it themselves in placeholder order.
            var parameter = command.CreateParameter();
            parameter.DbType = paramType;
            parameter.Value = paramValue;
            return parameter;
        }
        /// <summary>
        /// Returns true if the DAO supports delete actions
        /// </summary>
        /// <returns></returns>
        public virtual bool SupportDeletes()
        {
            // Defaults to true; a subclass overrides this to report that it does not support
            // deletes.
            return true;
        }

        

        public abstract string RowIdentifierColumnName { get; }

        public abstract string TableName { get; }


        /// <summary>
        /// Reads objects by id, use in clause continaing strings
        /// </summary>
        /// <param name="idList"></param>
        /// <param name="accessor"></param>
        public virtual List<T> ReadObjectsById(IDataAccessor accessor, List<int> idList)
        {
            var returnValue = new List<T>();
            // Consumes the caller's list: ids are removed as they are queried, so the list is
            // empty afterwards. 1200 ids run three queries of 500, 500 and 200; a null or empty
            // list returns an empty result without querying.
            while (idList != null && idList.Count > 0)
            {
                var chunkSize = Math.Min(idList.Count, 500);
                var workingIdList = idList.GetRange(0, chunkSize);
                idList.RemoveRange(0, chunkSize);
                var inClause = string.Join(",", workingIdList);
                returnValue.AddRange(ExecuteSelect(accessor, GetIdentitySelectInCommand(inClause)));
            }
            return returnValue;
        }
    }
}
