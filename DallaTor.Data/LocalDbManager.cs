/*
 * Records the upload state of source records in a SQLite file beside the running executable. Each
 * entity table keeps one row per record id with its sync status, a SHA-512 hash of the uploaded
 * DTO, its modified timestamp and a failure count, and SETTINGS keeps each table's last sync time.
 * The constructor builds the schema. AddSyncResults turns a WebResponseSet into rows through
 * ProcessResultEntry, UpdateDatabaseEntry and UpdateDtoDatabaseEntry in one transaction, and
 * GetHashForSavedObject reads back the hash of a record's last successful upload. Writers
 * serialize on LockToken, and hash lookups reuse the batch transaction from
 * StartStaticDbTransaction while it is open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using DallaTor.Common;
using DallaTor.Common.Data;
using DallaTor.Common.DTO;
using DallaTor.Common.Enums;
using DallaTor.Common.Helpers;
using DallaTor.Common.SyncHelper;
using DallaTor.Common.SyncHelper.WebResults;
using DallaTor.Logging;

namespace DallaTor.Data
{
    public partial class LocalDbManager
    {
        #region TableConstants

        /// <summary>
        /// Table names double as SETTINGS keys for the last sync date and are formatted straight
        /// into SQL text, so renaming one creates a new empty table and leaves existing rows and
        /// settings under the old name.
        /// </summary>
        public const string Table_Patient = "Patient";
        public const string Table_Practice = "Practice";
        public const string Table_Provider = "Provider";
        public const string Table_Operatory = "Operatory";
        public const string Table_Appointment = "Appointment";
        /// <summary>
        /// ServicesComplete records are kept in a table named Treatment, keyed by Procedureid.
        /// </summary>
        public const string Table_Transaction = "Treatment";
        private const string Table_InsurancePayment = "InsurancePay";
        private const string Table_Adjustment = "Adjustment";
        private const string Table_PatientPayment = "PatientPay";
        private const string Table_Charges = "PatientCharges";
        private const string Table_AccountAging = "AccountAging";
        private const string Table_Staff = "Staff";
        public const string Table_Insurance = "Insurance";
        public const string Table_Insured = "Insured";
        public const string Table_ClinicalNotes = "ClinicalNote";

        /// <summary>
        /// GetSyncedIds accepts a caller-supplied table name only if it appears here, because the
        /// name is formatted into SQL. The array lists every table constant, including Practice,
        /// which has no EDataTypes mapping.
        /// </summary>
        private static readonly string[] KnownTables =
        {
            Table_Practice, Table_Transaction, Table_Patient, Table_Provider, Table_Operatory, Table_Appointment,
            Table_InsurancePayment, Table_Adjustment, Table_PatientPayment, Table_AccountAging, Table_Staff,
            Table_Charges, Table_Insurance, Table_Insured, Table_ClinicalNotes
        };

        #endregion
    
        /// <summary>
        /// One SHA-512 instance, shared by every LocalDbManager, computes all record hashes in
        /// GetHashForObject.
        /// </summary>
        private static SHA512 hasher = new SHA512Managed();

        /// <summary>
        /// This static logger object is also handed out as LockToken, so it is the one lock object
        /// shared by all instances.
        /// </summary>
        private static readonly object logger = Logger.GetLogger(typeof (LocalDbManager));
        private static readonly string SQLITE_DBNAME = "SyncFile.db";
        /// <summary>
        /// The database sits in the directory of the process's main module, so its location does
        /// not depend on the working directory.
        /// </summary>
        private static readonly string SQLITE_DBPATH = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), SQLITE_DBNAME);
        private static readonly string SQLITE_CONNECTIONSTRING = string.Format("Data Source={0}; Version=3", SQLITE_DBPATH);

        /// <summary>
        /// SetLastSyncDate, GetHashForSavedObject, AddSyncResults and RemoveLocalSyncRecords take
        /// this lock around their database work. Outside code can lock it to keep its own work from
        /// interleaving with theirs.
        /// </summary>
        public static object LockToken
        {
            get { return logger; }
        }

        /// <summary>
        /// Every construction runs the full schema script. The IF NOT EXISTS clauses leave existing
        /// tables, indexes, triggers and rows untouched on repeat runs, and a failure propagates
        /// out of the constructor.
        /// </summary>
        public LocalDbManager()
        {
            CreateSyncTables();
        }

        /// <summary>
        /// Each call returns a new, unopened connection that the caller must open and dispose.
        /// </summary>
        private SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(SQLITE_CONNECTIONSTRING);
        }

        /// <summary>
        /// Creates the file if needed, then runs the table, alter and SETTINGS statements in that
        /// order on one connection, so alter statements always find their tables. On any failure
        /// the whole file is deleted before the exception is rethrown, so the next construction
        /// rebuilds from scratch and all stored sync state is gone. Failures throw, so the method
        /// only ever returns true.
        /// </summary>
        private bool CreateSyncTables()
        {
            bool success = false;
            try
            {
                
                if (!File.Exists(SQLITE_DBPATH))
                {
                    SQLiteConnection.CreateFile(SQLITE_DBPATH);
                }

                if (!File.Exists(SQLITE_DBPATH))
                    throw new InvalidOperationException(string.Format("Database could not be generated at the desired location: {0}",SQLITE_DBPATH));

                    using (var conn = GetConnection())
                    {
                        var commandList = GetCreateTableCommands();
                        commandList.AddRange(GetAlterTableCommands());
                        // SETTINGS maps a table name to its last sync date, read by
                        // GetLastSyncDate and written by SetLastSyncDate.
                        commandList.Add("CREATE TABLE IF NOT EXISTS `SETTINGS` (`SETTINGKEY` VARCHAR(100) NOT NULL PRIMARY KEY, `SETTINGVALUE` VARCHAR(500) NULL)");

                        conn.Open();
                        foreach (var command in commandList)
                        {
                            using (var cmd = conn.CreateCommand())
                            {
                                cmd.CommandText = command;
                                cmd.ExecuteNonQuery();
                            }
                        }

                        success = true;
                        conn.Close();
                    }
                }
            catch (Exception ex)
            {
                if (File.Exists(SQLITE_DBPATH))
                {
                    File.Delete(SQLITE_DBPATH);
                }
                
                Logger.Log(logger, string.Format("Unable to complete creation of sync tables[{0}]{1}{2}", ex.Message, Environment.NewLine, ex.StackTrace), Logger.ELogLevel.Error);
                throw;
            }
            return success;
        }

        /// <summary>
        /// Covers the same fifteen tables, in the same order, as KnownTables. A new table needs a
        /// constant, an entry here and in KnownTables, and mappings in GetTableName,
        /// GetTableForDataType and ProcessResultEntry. If its key column is not IdNum,
        /// GetTableIdentifierColumnName needs an entry too.
        /// </summary>
        private List<string> GetCreateTableCommands()
        {
            var commandList = new List<string>();
            commandList.AddRange(BuildTableRequest(Table_Practice));
            commandList.AddRange(BuildTableRequest(Table_Transaction));
            commandList.AddRange(BuildTableRequest(Table_Patient));
            commandList.AddRange(BuildTableRequest(Table_Provider));
            commandList.AddRange(BuildTableRequest(Table_Operatory));
            commandList.AddRange(BuildTableRequest(Table_Appointment));
            commandList.AddRange(BuildTableRequest(Table_InsurancePayment));
            commandList.AddRange(BuildTableRequest(Table_Adjustment));
            commandList.AddRange(BuildTableRequest(Table_PatientPayment));
            commandList.AddRange(BuildTableRequest(Table_AccountAging));
            commandList.AddRange(BuildTableRequest(Table_Staff));
            commandList.AddRange(BuildTableRequest(Table_Charges));
            commandList.AddRange(BuildTableRequest(Table_Insurance));
            commandList.AddRange(BuildTableRequest(Table_Insured));
            commandList.AddRange(BuildTableRequest(Table_ClinicalNotes));
            return commandList;
        }

        /// <summary>
        /// These statements run after the create statements on every construction, so each must
        /// tolerate a database that already has the change.
        /// </summary>
        private List<string> GetAlterTableCommands()
        {
            var commandList = new List<string>();
            //Only add Alter table commands moving forward please
            return commandList;
        }

        /// <summary>
        /// Maps a data type to its table for UpdateDtoDatabaseEntry. It gives the same tables as
        /// GetTableForDataType but throws NotSupportedException for unmapped types, and neither
        /// maps any type to Practice.
        /// </summary>
        private string GetTableName(EDataTypes dataType)
        {
            switch (dataType)
            {
                case EDataTypes.Patient:
                    return Table_Patient;
                case EDataTypes.ServicesComplete:
                    return Table_Transaction;
                case EDataTypes.Appointment:
                    return Table_Appointment;
                case EDataTypes.Provider:
                    return Table_Provider;
                case EDataTypes.Staff:
                    return Table_Staff;
                case EDataTypes.Operatory:
                    return Table_Operatory;
                case EDataTypes.AccountAging:
                    return Table_AccountAging;
                case EDataTypes.PatientPayment:
                    return Table_PatientPayment;
                case EDataTypes.Adjustments:
                    return Table_Adjustment;
                case EDataTypes.InsurancePayment:
                    return Table_InsurancePayment;
                case EDataTypes.ChargeRecords:
                    return Table_Charges;
                case EDataTypes.Insurance:
                    return Table_Insurance;
                case EDataTypes.Insured:
                    return Table_Insured;
                case EDataTypes.ClinicalNotes:
                    return Table_ClinicalNotes;
                default:
                    throw new NotSupportedException("Table could not be located for input type: " + dataType.ToString());
            }
        }

        /// <summary>
        /// Key column per table; any table not listed, such as Staff or AccountAging, uses IdNum.
        /// The same name is used to create the column and to query it, so changing it for an
        /// existing table makes later queries name a column the stored table does not have.
        /// </summary>
        private string GetTableIdentifierColumnName(string table)
        {
            switch (table)
            {
                case Table_Practice:
                    return "IdNum";
                case Table_Patient:
                    return "PatientId";
                case Table_Transaction:
                    return "Procedureid";
                case Table_Appointment:
                    return "Appointmentid";
                case Table_Provider:
                    return "ProviderIdNum";
                case Table_Operatory:
                    return "OperatiryIdNum";
                case Table_Insurance:
                    return "CarrierId";
                case Table_Insured:
                    return "InsuredId";
                default:
                    return "IdNum";
            }
        }

        /// <summary>
        /// Builds five idempotent statements per table. The table has no primary key, so the unique
        /// index on the id column is what makes REPLACE INTO in UpdateDtoDatabaseEntry overwrite a
        /// record's existing row instead of adding a second one. RecordHash is CHAR(128) to hold
        /// the 128 hex digits from GetHashForObject, and the SyncStatus/FailedCount index serves
        /// the failed-record lookups.
        /// </summary>
        private IEnumerable<string> BuildTableRequest(string table)
        {
            // In the triggers, a row inserted as Failed gets its inserted FailedCount plus one,
            // and any other status resets the count to 0. UpdateDtoDatabaseEntry carries the old
            // count over, so a record stored with 3 becomes 4 on its next failure and 0 on its
            // next success.
            return new string[]
            {
                string.Format("CREATE TABLE IF NOT EXISTS `{0}` ( `{1}` INTEGER NOT NULL, `AutoModifiedTimestamp` TIMESTAMP, `LastSyncTime` TIMESTAMP DEFAULT CURRENT_TIMESTAMP, `RecordHash` CHAR(128) NOT NULL, `SyncStatus` INTEGER NOT NULL DEFAULT 0, `FailedCount` INTEGER NOT NULL DEFAULT 0 );", table, GetTableIdentifierColumnName(table)),
                string.Format("CREATE UNIQUE INDEX IF NOT EXISTS `Idx_{0}_{1}` ON `{2}` ( `{3}` )", table, GetTableIdentifierColumnName(table), table, GetTableIdentifierColumnName(table)),
                string.Format("CREATE INDEX IF NOT EXISTS `Idx_{0}_SyncStatus` ON `{1}` ( `SyncStatus` DESC, `FailedCount` )", table, table),
                // Reset FailedCount after inserting a SUCCESSFUL record, also, next command purpose is to Increment failed count after inserting a FAILED sync record
                string.Format("CREATE TRIGGER IF NOT EXISTS {0}_AfterInsert_ClearFailed AFTER INSERT ON {1} FOR EACH ROW WHEN NEW.SyncStatus <> {4} BEGIN UPDATE {2} SET FailedCount = 0 WHERE {3} = NEW.{3}; END;", table, table, table, GetTableIdentifierColumnName(table), (int)ERecordSyncStatus.Failed),
                string.Format("CREATE TRIGGER IF NOT EXISTS {0}_AfterInsert_FailedInc AFTER INSERT ON {1} FOR EACH ROW WHEN NEW.SyncStatus = {4} BEGIN UPDATE {2} SET FailedCount = NEW.FailedCount + 1 WHERE {3} = NEW.{3}; END;", table, table, table, GetTableIdentifierColumnName(table), (int)ERecordSyncStatus.Failed)
            };
        }


        /// <summary>
        /// Maps the type to its table and defers to the string overload. Types without a table
        /// throw InvalidOperationException from GetTableForDataType before any logging.
        /// </summary>
        public List<int> GetSyncedIds(EDataTypes type, DateTime? syncedSinceDate = null)
        {
            return GetSyncedIds(GetTableForDataType(type), syncedSinceDate);
        }

        /// <summary>
        /// Returns ids of rows whose last recorded upload succeeded, optionally only those with
        /// AutoModifiedTimestamp on or after a date. No match yields an empty list. Any failure,
        /// including the KnownTables check, is logged and rethrown.
        /// </summary>
        public List<int> GetSyncedIds(string table, DateTime? syncedSinceDate = null)
        {
            var retList = new List<int>();
            try
            {
                if (Array.IndexOf(KnownTables, table) < 0)
                    throw new ArgumentException(string.Format("Table[{0}] not supported by Sync Database", table), "table");

                using (var conn = GetConnection())
                {
                    conn.Open();
                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = string.Format("SELECT {0} FROM {1} WHERE SyncStatus = {2}", GetTableIdentifierColumnName(table), table, (int)ERecordSyncStatus.Success);
                        if (syncedSinceDate.HasValue)
                        {
                            command.CommandText += " AND AutoModifiedTimestamp >= @SINCEDATE";
                            // Only the day part is bound, formatted as yyyy-MM-dd, so the time of
                            // day in syncedSinceDate is dropped.
                            command.Parameters.Add(BuildCommandParameter(command, "@SINCEDATE", syncedSinceDate.Value.ToString("yyyy-MM-dd"), ParameterDirection.Input));
                        }
                        var rdr = command.ExecuteReader();
                        
                        while (rdr.Read())
                        {
                            // The id is the only selected column, read by position.
                            retList.Add(Convert.ToInt32(rdr[0]));  
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(logger, string.Format("GetSyncedIds - There was an error reading the sqlite table[{0}]: {1}", table, ex.Message), Logger.ELogLevel.Error);
                throw;
            }
            return retList;
        }

        /// <summary>
        /// Returns ids whose latest recorded upload failed. With getAllFailed false, records with a
        /// FailedCount of 10 or more are left out, so a record that keeps failing stops being
        /// offered. Successes reset the count through the insert trigger. Errors, including an
        /// unmapped type, are logged and rethrown.
        /// </summary>
        public List<int> GetFailedIdsForResync(EDataTypes type, bool getAllFailed)
        {
            var retList = new List<int>();
            try
            {
                using (var conn = GetConnection())
                {
                    conn.Open();
                    using (var command = conn.CreateCommand())
                    {
                        var table = GetTableForDataType(type);
                        var idColumn = GetTableIdentifierColumnName(table);
                        //Get all records that have failed to sync (i.e. SyncState == ERecordSyncStatus.Failed)
                        command.CommandText = string.Format("Select {0} from {1} WHERE SyncStatus = {2}", GetTableIdentifierColumnName(table), table, (int)ERecordSyncStatus.Failed);

                        //If the caller did NOT ask for every failed record, only grab ones that have a FailedCount under a certain number
                        if (!getAllFailed)
                            command.CommandText += " AND FailedCount < 10";

                        var rdr = command.ExecuteReader();
                        while (rdr.Read())
                        {
                            // Reads by column name, unlike GetSyncedIds, which reads by position;
                            // both select only the id column.
                            retList.Add(Convert.ToInt32(rdr[idColumn]));
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(logger, string.Format("GetFailedIds - There was an error reading the sqlite[{0}]: {1}", type, ex.Message), Logger.ELogLevel.Error);
                throw;
            }
            return retList;
        }

        /// <summary>
        /// Table for each data type, used by every public method. Unmapped types throw
        /// InvalidOperationException.
        /// </summary>
        private string GetTableForDataType(EDataTypes type)
        {
            switch (type)
            {
                case EDataTypes.Patient:
                    return Table_Patient;
                case EDataTypes.Provider:
                    return Table_Provider;
                case EDataTypes.Staff:
                    return Table_Staff;
                case EDataTypes.Operatory:
                    return Table_Operatory;
                case EDataTypes.Appointment:
                    return Table_Appointment;
                case EDataTypes.ServicesComplete:
                    return Table_Transaction;
                case EDataTypes.Adjustments:
                    return Table_Adjustment;
                case EDataTypes.AccountAging:
                    return Table_AccountAging;
                case EDataTypes.PatientPayment:
                    return Table_PatientPayment;
                case EDataTypes.InsurancePayment:
                    return Table_InsurancePayment;
                case EDataTypes.ChargeRecords:
                    return Table_Charges;
                case EDataTypes.Insurance:
                    return Table_Insurance;
                case EDataTypes.Insured:
                    return Table_Insured;
                case EDataTypes.ClinicalNotes:
                    return Table_ClinicalNotes;
                default:
                    throw new InvalidOperationException(string.Format("DataType[{0}] not supported by Sync Database", type));
            }
        }

        /// <summary>
        /// Reads the SETTINGS value keyed by the type's table name and returns null when no row
        /// exists or its value is NULL. Unlike SetLastSyncDate, it takes no lock.
        /// </summary>
        public DateTime? GetLastSyncDate(EDataTypes type)
        {
            DateTime? lastSyncTime;
            using (var conn = GetConnection())
            {
                conn.Open();
                using (var command = conn.CreateCommand())
                {
                    //Get the last sync date saved in the settings for the type
                    command.CommandText = "select SETTINGVALUE from SETTINGS where SETTINGKEY = @SETTINGKEY";
                    command.Parameters.Add(BuildCommandParameter(command, "@SETTINGKEY", GetTableForDataType(type), ParameterDirection.Input));

                    using (var rdr = command.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            if (!rdr.IsDBNull(rdr.GetOrdinal("SETTINGVALUE")))
                            {
                                //2015-10-21 00:47:23.880
                                lastSyncTime = rdr.GetDateTime(rdr.GetOrdinal("SETTINGVALUE"));
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            //Was never set previously.
                            return null;
                        }
                    }
                }

                conn.Close();
            }

            return lastSyncTime;
        }

        /// <summary>
        /// Writes the value under the type's table name. REPLACE on the SETTINGKEY primary key
        /// overwrites any earlier value, so only the latest time is kept.
        /// </summary>
        public void SetLastSyncDate(EDataTypes type, DateTime? startTime)
        {
            lock (LockToken)
            {
                using (var conn = GetConnection())
                {
                    conn.Open();
                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = "REPLACE INTO SETTINGS(SETTINGVALUE, SETTINGKEY) VALUES (@SETTINGVALUE, @SETTINGKEY)";
                        command.Parameters.Add(BuildCommandParameter(command, "@SETTINGVALUE", startTime, ParameterDirection.Input));
                        command.Parameters.Add(BuildCommandParameter(command, "@SETTINGKEY", GetTableForDataType(type), ParameterDirection.Input));
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Wraps CreateParameter so values are bound rather than spliced into SQL text. Direction
        /// defaults to Input, and every call site passes Input.
        /// </summary>
        private IDataParameter BuildCommandParameter(IDbCommand command, string name, object value,
            ParameterDirection direction = ParameterDirection.Input)
        {
            var newParam = command.CreateParameter();
            newParam.ParameterName = name;
            newParam.Value = value;
            newParam.Direction = direction;

            return newParam;
        }

        #region Static Transaction methods for batched operations

        /// <summary>
        /// Batch state shared by StartStaticDbTransaction, CompleteTransaction and
        /// GetHashForSavedObject. These are instance fields, so each LocalDbManager holds at most
        /// one batch.
        /// </summary>
        private IDbTransaction dbTransaction;
        private IDbConnection dbTransactionConnection;

        /// <summary>
        /// Opens a dedicated connection and transaction that stay open until CompleteTransaction; a
        /// second call before then throws. AddSyncResults, RemoveLocalSyncRecords and
        /// SetLastSyncDate open their own connections, so only GetHashForSavedObject runs inside
        /// this transaction.
        /// </summary>
        public void StartStaticDbTransaction()
        {
            if (dbTransactionConnection != null)
                throw new InvalidOperationException("Only one Static Transaction may be running at a time!");

            dbTransactionConnection = GetConnection();
            dbTransactionConnection.Open();
            dbTransaction = dbTransactionConnection.BeginTransaction();
        }

        /// <summary>
        /// Commits or rolls back, then closes and clears both fields so StartStaticDbTransaction
        /// may run again. Calling it with no open batch throws.
        /// </summary>
        public void CompleteTransaction(bool commit)
        {
            if (dbTransactionConnection == null)
                throw new InvalidOperationException("A Static Transaction must have been created already to proceed.");

            if (commit)
            {
                dbTransaction.Commit();
            }
            else
            {
                dbTransaction.Rollback();
            }

            dbTransactionConnection.Close();
            dbTransaction = null;
            dbTransactionConnection = null;
        }

        #endregion

        /// <summary>
        /// Returns the 64-byte hash stored for the DTO's record when its latest row is marked
        /// Success, or null when no such row exists. While a batch is open, its connection and
        /// transaction are used. Otherwise a temporary connection is opened, then closed and
        /// disposed.
        /// </summary>
        public byte[] GetHashForSavedObject<T>(EDataTypes type, T dto) where T : BaseDTO
        {
            byte[] lastHash = null;
            //Ideally we would leave locking up to the caller, but this will be using public methods outside of BATCH operations...
            lock (LockToken)
            {
                var useConnection = dbTransactionConnection ?? GetConnection();
                bool closeConn = false;
                if (useConnection.State != ConnectionState.Open)
                {
                    closeConn = true;
                    useConnection.Open();
                }
                
                using (var command = useConnection.CreateCommand())
                {
                    command.CommandText = GetDbHashCommand(type, dto);
                    // This is null when no batch is open, which leaves the command outside any
                    // transaction.
                    command.Transaction = dbTransaction;
                    using (var rdr = command.ExecuteReader())
                    {
                        if(rdr.Read())
                        {
                            //If this is null, it means that the data was never sync'd into the cloud (but still needs to be!)
                            var val = Convert.ToString(rdr[0]);
                            // Turns the stored 128 hex digits back into 64 raw bytes.
                            lastHash = StringToByteArray(val) ;
                        }
                    }
                }
                if (closeConn)
                {
                    useConnection.Close();
                }

                // Only the temporary connection is disposed; the batch connection must stay alive
                // until CompleteTransaction.
                if(useConnection != dbTransactionConnection)
                {
                    //Dispose the temp connection
                    useConnection.Dispose();
                }
            }
            return lastHash;
        }

        /// <summary>
        /// Builds the lookup SQL with the DTO's Identifier formatted into the text. A record whose
        /// latest row is Failed matches nothing, so it yields no hash.
        /// </summary>
        private string GetDbHashCommand<T>(EDataTypes type, T dto)
                where T : BaseDTO
        {
            var table = GetTableForDataType(type);
            return string.Format("SELECT RecordHash FROM {0} WHERE {1} = {2} AND SyncStatus = {3}",
                table, GetTableIdentifierColumnName(table), dto.Identifier, (int)ERecordSyncStatus.Success);
        }

        #region AddSyncResults

        /// <summary>
        /// Records the outcome of one upload batch. A non-200 status marks every uploaded object
        /// Failed, and a 200 with no Result marks them all Success. Otherwise ids in InsertedList
        /// become Success and ids in NotInsertedList become Failed, and objects in neither list are
        /// left as they were. Example: uploads 1, 2, 3 with InsertedList [1] and NotInsertedList
        /// [3] store 1 as Success and 3 as Failed and leave 2 alone. All writes share one
        /// transaction, so an exception discards the whole batch before it is logged and rethrown.
        /// </summary>
        public bool AddSyncResults(WebResponseSet response)
        {
            bool success = false;
            try
            {
                lock (LockToken)
                {
                    using (var conn = GetConnection())
                    {
                        conn.Open();
                        using (var transaction = conn.BeginTransaction())
                        {
                            //If total failure (render the whole WebResponseSet failed)
                            if (response.StatusCode != (int) HttpStatusCode.OK)
                            {
                                //it's easier to mass update all statuseess to failed, than run the filter by not found parts
                                foreach (var item in response.UploadObjects)
                                {
                                    ProcessResultEntry(response, conn, transaction, item.Identifier,
                                        ERecordSyncStatus.Failed);
                                }
                            }
                            else
                            {
                                //Otherwise, parts may have failed, but not the whole thing
                                if (response.Result == null)
                                {
                                    foreach (var item in response.UploadObjects)
                                    {
                                        ProcessResultEntry(response, conn, transaction, item.Identifier,
                                            ERecordSyncStatus.Success);
                                    }
                                }
                                else
                                {
                                    bool foundSuccessOrFails = false;
                                    if (response.Result.InsertedList != null)
                                    {
                                        //If InsertedList is null, nothing were inserted...
                                        foundSuccessOrFails = true;
                                        foreach (var insertedItem in response.Result.InsertedList)
                                        {
                                            ProcessResultEntry(response, conn, transaction, insertedItem.DentrixId,
                                                ERecordSyncStatus.Success);
                                        }
                                    }

                                    if (response.Result.NotInsertedList != null)
                                    {
                                        //If NotInsertedList is null, nothing were NotInsertedList...
                                        foundSuccessOrFails = true;
                                        foreach (var notInsertedItem in response.Result.NotInsertedList)
                                        {
                                            ProcessResultEntry(response, conn, transaction,
                                                notInsertedItem.DentrixId, ERecordSyncStatus.Failed);
                                        }
                                    }

                                    // When both lists are null, TotalNotInsertedRecord decides for
                                    // the whole batch: 0 marks every upload Success, and any other
                                    // value marks every upload Failed.
                                    if (!foundSuccessOrFails)
                                    {
                                        //If we got to this point, assume we could have been inserted and BelmeTix did not throw a proper exception when basic checks caused a failure
                                        foreach (var item in response.UploadObjects)
                                        {
                                            if (response.Result.TotalNotInsertedRecord == 0)
                                            {
                                                ProcessResultEntry(response, conn, transaction, item.Identifier,
                                                    ERecordSyncStatus.Success);
                                            }
                                            else
                                            {
                                                ProcessResultEntry(response, conn, transaction, item.Identifier,
                                                    ERecordSyncStatus.Failed);
                                            }
                                        }
                                    }
                                }
                            }
                            // Commit runs only after every entry is written. Leaving the using
                            // block without it rolls back all entries.
                            transaction.Commit();
                            success = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Failed to write database entries for objects[{0}]: {1}", response.DataType, ex.Message), Logger.ELogLevel.Error);
                Logger.Log(string.Format("Stack Trace for exception: {0}{1}{2}", ex.Message, Environment.NewLine, ex.StackTrace), Logger.ELogLevel.Debug);
                throw;
            }

            return success;
        }

        /// <summary>
        /// Picks the DTO type for the batch's DataType so UpdateDatabaseEntry can find the uploaded
        /// object with OfType; Provider and Staff share ProviderDTO. An unmapped type throws, which
        /// aborts and discards the whole AddSyncResults batch.
        /// </summary>
        private void ProcessResultEntry(WebResponseSet response, IDbConnection conn, IDbTransaction transaction, int id, ERecordSyncStatus status)
        {
            switch (response.DataType)
            {
                case EDataTypes.ServicesComplete:
                    UpdateDatabaseEntry<ProcedureDTO>(response, conn, transaction, id, status, response.DataType);
                    break;
                case EDataTypes.Patient:
                    UpdateDatabaseEntry<PatientDTO>(response, conn, transaction, id, status, response.DataType);
                    break;
                case EDataTypes.Provider:
                case EDataTypes.Staff:
                    UpdateDatabaseEntry<ProviderDTO>(response, conn, transaction, id, status, response.DataType);
                    break;
                case EDataTypes.Appointment:
                    UpdateDatabaseEntry<AppointmentDTO>(response, conn, transaction, id, status, response.DataType);
                    break;
                case EDataTypes.Operatory:
                    UpdateDatabaseEntry<OperatoryDTO>(response, conn, transaction, id, status, response.DataType);
                    break;
                case EDataTypes.InsurancePayment:
                    UpdateDatabaseEntry<InsurancePaymentDto>(response, conn, transaction, id, status, response.DataType);
                    break;
                case EDataTypes.Adjustments:
                    UpdateDatabaseEntry<PatientAdjustmentDto> (response, conn, transaction, id, status, response.DataType);
                    break;
                case EDataTypes.PatientPayment:
                    UpdateDatabaseEntry<PatientPaymentDto>(response, conn, transaction, id, status, response.DataType);
                    break;
                case EDataTypes.ChargeRecords:
                    UpdateDatabaseEntry<ChargeDto>(response, conn, transaction, id, status, response.DataType);
                    break;
                case EDataTypes.AccountAging:
                    UpdateDatabaseEntry<AccountAgingDto>(response, conn, transaction, id, status, response.DataType);
                    break;
                case EDataTypes.Insurance:
                    UpdateDatabaseEntry<InsuranceCarrierDto>(response, conn, transaction, id, status, response.DataType);
                    break;
                case EDataTypes.Insured:
                    UpdateDatabaseEntry<InsuredLinkDto>(response, conn, transaction, id, status, response.DataType);
                    break;
                case EDataTypes.ClinicalNotes:
                    UpdateDatabaseEntry<NoteDto>(response, conn, transaction, id, status, response.DataType);
                    break;
                default:
                    throw new InvalidOperationException("Unknown entity type");
            }
        }
        #endregion

        #region RemoveLocalSyncRecords

        /// <summary>
        /// Deletes the tracking rows for the given ids so those records count as neither synced nor
        /// failed; a null or empty list does nothing. Each DELETE runs on its own with no
        /// transaction, so an error part-way leaves the earlier deletions in place.
        /// </summary>
        public void RemoveLocalSyncRecords(EDataTypes dataType, List<int> existingIdsList)
        {
            if (existingIdsList != null && existingIdsList.Count > 0)
            {
                lock (LockToken)
                {
                    using (var conn = GetConnection())
                    {
                        conn.Open();
                        var table = GetTableForDataType(dataType);
                        using (var command = conn.CreateCommand())
                        {
                            foreach (var item in existingIdsList)
                            {
                                //Delete examined items
                                command.CommandText =
                                    string.Format("DELETE FROM {0} WHERE {1} = {2}", table,
                                        GetTableIdentifierColumnName(table), item);
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region INTERNAL METHODS

        /// <summary>
        /// Find the uploaded object with the given identifier and record its sync status
        /// </summary>
        private void UpdateDatabaseEntry<T>(WebResponseSet response, IDbConnection conn, IDbTransaction transaction, int id, ERecordSyncStatus status, EDataTypes dataType)
            where T : BaseDTO
        {
            // Takes the first uploaded object of type T with this id. An id the server reports
            // that was not uploaded writes nothing, and neither does an uploaded object of another
            // type.
            var dto = response.UploadObjects.OfType<T>().FirstOrDefault(o => o.Identifier == id);
            if (dto != null)
                UpdateDtoDatabaseEntry(conn, transaction, status, dto, dataType);
        }

        /// <summary>
        /// Create and insert new database record with the sync status as success or fail
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="conn"></param>
        /// <param name="transaction"></param>
        /// <param name="status"></param>
        /// <param name="dto"></param>
        /// <param name="dataType"></param>
        private void UpdateDtoDatabaseEntry<T>(IDbConnection conn, IDbTransaction transaction, ERecordSyncStatus status, T dto
            , EDataTypes dataType)
         where T : BaseDTO
        {
            // Replaces the record's row with its new status, the DTO's modified timestamp and a
            // fresh hash. The VALUES subquery is evaluated before REPLACE removes the old row, so
            // the stored FailedCount carries over, and the insert triggers then reset or increment
            // it.
            string outputTable = GetTableName(dataType);

            using (var command = conn.CreateCommand())
            {
                command.CommandText = string.Format("REPLACE INTO {0}({1}, AutoModifiedTimestamp, SyncStatus, RecordHash, FailedCount) VALUES (@param0, @param1, @param2, @param3, (select ifnull(FailedCount, 0) FROM {2} where {3}.{4} == @param0))", outputTable, GetTableIdentifierColumnName(outputTable), outputTable, outputTable, GetTableIdentifierColumnName(outputTable));
                command.Parameters.Add(new SQLiteParameter("@param0", dto.Identifier));
                command.Parameters.Add(new SQLiteParameter("@param1", dto.automodifiedtimestamp));
                command.Parameters.Add(new SQLiteParameter("@param2", status));
                // The hash is taken from the DTO as uploaded, so GetHashForSavedObject later
                // returns the hash of exactly what was sent.
                command.Parameters.Add(new SQLiteParameter("@param3", GetHashForObject(dto)));

                command.Transaction = transaction;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Hashes a string as given and any other object by its JsonHelper JSON, then returns the
        /// SHA-512 digest as uppercase hex. BitConverter writes bytes as 0A-FF, and removing the
        /// dashes gives 0AFF, so the 64 bytes become 128 digits.
        /// </summary>
        private string GetHashForObject(object input)
        {
            string inputString = input is string ? input as string : JsonHelper.ToJson(input);

            // Convert the input string to a byte array and compute the hash.
            byte[] data = hasher.ComputeHash(Encoding.UTF8.GetBytes(inputString));

            return BitConverter.ToString(data).Replace("-", string.Empty);

        }

        /// <summary>
        /// Reverses the hex formatting in GetHashForObject: each pair of digits becomes one byte,
        /// so 0AFF gives 0x0A and 0xFF. The input must have an even number of hex digits.
        /// </summary>
        private byte[] StringToByteArray(string inputHex)
        {
            int numberChars = inputHex.Length;
            byte[] bytes = new byte[numberChars / 2];
            for (int i = 0; i < numberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(inputHex.Substring(i, 2), 16);
            return bytes;
        }

        #endregion
    }

    /// <summary>
    /// Values stored in SyncStatus: Invalid is 0, the column default, Failed is 1 and Success is 2.
    /// Triggers and queries embed these numbers in SQL, so reordering the members changes the
    /// meaning of rows already stored.
    /// </summary>
    internal enum ERecordSyncStatus
    {
        Invalid = 0,
        Failed,
        Success
    }

}
