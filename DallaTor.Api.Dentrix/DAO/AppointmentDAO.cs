/*
 * Reads appointment rows into Appointment objects and writes appointment changes through stored
 * procedures. All reads share one query that joins each appointment to its patient, a new-patient
 * address and a note, and PopulateFromReader turns each row into an Appointment, filling
 * new-patient contact details only when the patient id is 0. WriteData is the write entry point. A
 * non-zero appointment id re-reads the stored row, checks it still matches the caller's original
 * snapshot, then edits or deletes it. A zero id runs field validation and inserts either a
 * new-patient or an existing-patient appointment, and each insert or edit finishes by appending
 * any supplied note.
 */
using DallaTor.Common.Data;
using DallaTor.Common.Interfaces;
using DallaTor.Data;
using DallaTor.Dentrix.Converters;
using DallaTor.Dentrix.DataObject;
using DallaTor.Dentrix.DentrixAPI;
using DallaTor.Logging;
using DallaTor.Common.DTO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using DallaTor.Common.Helpers;

namespace DallaTor.Dentrix.DAO
{
    public class AppointmentDAO : BaseDAO<Appointment>, IDataQueryable
    {
        /// <summary>
        /// Used only by the write paths; the read paths in the base class take their connection
        /// from an IDataAccessor instead.
        /// </summary>
        private readonly IQueryHelper queryHelper;

        public override string RowIdentifierColumnName => "apptid";

        public override string TableName => "admin.appt";

        
        /// <summary>
        /// Ends without a WHERE so callers append their own filter. Address fields prefer the
        /// new-patient address (npa) and fall back to the patient's address, while phone prefers
        /// the patient's address over the appointment's own value. The patient join is skipped when
        /// patid is 0, so those rows carry only new-patient data.
        /// </summary>
        private static string BaseQuery = @"
select
   appt.automodifiedtimestamp,
   apptid,
   apptdate,
   timehr,
   timemin,
   apptlen,
   opid,
   provid,
   staffid,
   setamt as amtoverriden,
   amt as amount,
   appt.patid,
   apptreason,
   patname,
   refbytype,
   appt.refid,
   COALESCE(pat.addrid, appt.newpataddrid) as newpataddrid,
   COALESCE (npa.street1, a.street1) as street1,
   COALESCE(npa.street2, a.street2) as street2,
   COALESCE(npa.city, a.city) as city,
   COALESCE(npa.state, a.state) as state,
   COALESCE(npa.zipcode, a.zipcode) as zipcode,
   COALESCE(a.phone, appt.phone) as phone,
   fn.notetext,
   codetype1,
   codetype2,
   codetype3,
   codetype4,
   codetype5,
   codetype6,
   codetype7,
   codetype8,
   codetype9,
   codetype10,
   codetype11,
   codetype12,
   codetype13,
   codetype14,
   codetype15,
   codetype16,
   codetype17,
   codetype18,
   codetype19,
   codetype20,
   codeid1,
   codeid2,
   codeid3,
   codeid4,
   codeid5,
   codeid6,
   codeid7,
   codeid8,
   codeid9,
   codeid10,
   codeid11,
   codeid12,
   codeid13,
   codeid14,
   codeid15,
   codeid16,
   codeid17,
   codeid18,
   codeid19,
   codeid20 
from
   admin.appt 
   LEFT JOIN
      admin.fullnotes fn 
      ON fn.noteid = appt.newpataddrid 
      AND fn.notetype = 116 
   LEFT JOIN
      admin.address npa 
      ON npa.addrid = appt.newpataddrid 
   LEFT JOIN
      admin.patient pat 
      ON pat.patid = appt.patid 
      and appt.patid != 0 
   LEFT JOIN
      admin.address a 
      ON pat.addrid = a.addrid ";

        /// <summary>
        /// Adds one '?' placeholder and records its value in queryParams, so the caller must bind
        /// that list, in order, together with the returned text.
        /// </summary>
        public string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams) {
            var command = $"{BaseQuery} WHERE appt.automodifiedtimestamp >= ?";
            queryParams.Add(new Tuple<string, object>("lastModTime", lastModTime));
            return command;
        }

        public AppointmentDAO(IQueryHelper queryHelper, IConfigurationLoader loader) : base(loader)
        {
            this.queryHelper = queryHelper;
        }


        /// <summary>
        /// The same time is bound three times, once per '?', so a change to the appointment, its
        /// note or its patient row each makes the appointment count as modified. Unlike the base
        /// version it uses &gt; rather than &gt;= and always writes WHERE, which works only because
        /// BaseQuery has no WHERE of its own.
        /// </summary>
        protected override void HandleAutoModifiedTimeFilter(IDbCommand command, DateTime lastSyncTime)
        {
            command.CommandText += " WHERE appt.automodifiedtimestamp > ? OR fn.automodifiedtimestamp > ?  OR pat.automodifiedtimestamp > ? order by appt.automodifiedtimestamp ASC";
            command.Parameters.Add(CreateParameter(lastSyncTime, DbType.DateTime, command));
            command.Parameters.Add(CreateParameter(lastSyncTime, DbType.DateTime, command));
            command.Parameters.Add(CreateParameter(lastSyncTime, DbType.DateTime, command));
        }

        public override string GenerateBaseCommand()
        {
            return BaseQuery;
        }

        /// <summary>
        /// Overrides the base text so the identity query names the table directly.
        /// </summary>
        public override string GetIdentityOnlyCommand()
        {
            return "select apptid from admin.appt";
        }

        /// <summary>
        /// Walks the slots codeid1..codeid20 in order and stops at the first id of 0, keeping only
        /// ids whose matching codetype is 1. Example: codeid1=10 with type 1, codeid2=20 with type
        /// 2 and codeid3=0 gives [10], and slots after 3 are never read.
        /// </summary>
        private List<int> ExtractProcedureIds(IDataReader rdr)
        {
            var lst = new List<int>();
            var currProc = 0;
            var procType = 0;
            for (int z = 1; z <= 20; z++)
            {
                currProc = Convert.ToInt32(rdr[$"codeid{z}"]);
                procType = Convert.ToInt32(rdr[$"codetype{z}"]);
                if (currProc == 0)
                {
                    break;
                }
                if (procType == 1)
                {
                    lst.Add(currProc);
                }
            }
            return lst;
        }

        /// <summary>
        /// Reads columns by the aliases that BaseQuery defines, so renaming a column alias there
        /// breaks this mapping.
        /// </summary>
        public override Appointment PopulateFromReader(IDataReader dbReader)
        {
            var appt = new Appointment();
            appt.automodifiedtimestamp = Convert.ToDateTime(dbReader["automodifiedtimestamp"]);
            appt.ApptID = Convert.ToInt32(dbReader["apptid"]);
            if (!dbReader.IsDBNull(dbReader.GetOrdinal("apptdate")))
            {
                var dbDate = Convert.ToDateTime(dbReader["apptdate"]);
                // Keeps only the calendar day and marks it as UTC; ToUniversalTime leaves a
                // Utc-kind value unchanged, so a stored value at 14:30 becomes midnight of the
                // same day.
                appt.ScheduledDate = (new DateTime(dbDate.Year, dbDate.Month, dbDate.Day, 0, 0, 0, DateTimeKind.Utc)).ToUniversalTime();
            }
            
            // Formats each part as two digits: timehr 9 and timemin 5 give "09:05".
            appt.ApptStart = $"{Convert.ToInt32(dbReader["timehr"]):00}:{Convert.ToInt32(dbReader["timemin"]):00}";
            appt.ApptLength = Convert.ToInt32(dbReader["apptlen"]);
            appt.ChairNumber = Convert.ToString(dbReader["opid"]).Trim();
            appt.ProviderID = Convert.ToString(dbReader["provid"]).Trim();
            appt.StaffID = Convert.ToString(dbReader["staffid"]).Trim();
            appt.AmountOverriden = Convert.ToBoolean(dbReader["amtoverriden"]);
            appt.Amount = Convert.ToDecimal(dbReader["amount"]);
            appt.PatientID = Convert.ToInt32(dbReader["patid"]);
            appt.AppointmentReason = Convert.ToString(dbReader["apptreason"]).Trim();
            // Patient id 0 marks an appointment with no patient record, so contact details come
            // from the joined new-patient address and note instead.
            if (appt.PatientID == 0)
            {
                appt.NewPatientInfo = new NewPatientInfoDTO()
                {
                    PatientName = Convert.ToString(dbReader["PATNAME"])
                };
                if (!dbReader.IsDBNull(dbReader.GetOrdinal("newpataddrid")))
                {
                    // The address id is shifted left by 4 bits before it is stored, so 37 becomes
                    // 592.
                    appt.NewPatientInfo.Addresses.Add(new Common.DTO.Address()
                    {
                        DentrixId = Convert.ToInt64(dbReader["newpataddrid"]) << 4,
                        Street1 = Convert.ToString(dbReader["street1"]),
                        Street2 = Convert.ToString(dbReader["street2"]),
                        City = Convert.ToString(dbReader["city"]),
                        State = Convert.ToString(dbReader["state"]),
                        ZipCode = Convert.ToString(dbReader["zipcode"]),
                    });
                }

                // This phone comes from the COALESCE in BaseQuery and is typed Home; a phone taken
                // from the note below is added as a second entry typed Unknown.
                if (!dbReader.IsDBNull(dbReader.GetOrdinal("phone")))
                {
                    appt.NewPatientInfo.PhoneNumbers.Add(new Phone()
                    {
                        PhoneNumber = Convert.ToString(dbReader["phone"]),
                        PhoneType = Phone.EPhoneType.Home,
                    });
                }
                if (!dbReader.IsDBNull(dbReader.GetOrdinal("notetext")))
                {
                    var noteText = Convert.ToString(dbReader["notetext"]);
                    // Splitting on the char array breaks at either '\r' or '\n', so "555
                    // 1234\r\nx@y" gives ["555 1234", "", "x@y"]. The first element is taken as
                    // the phone and the last element after the first as the email; a one-line note
                    // yields no email because Skip(1) leaves nothing.
                    var phone = (noteText != null && string.IsNullOrWhiteSpace(noteText) ? String.Empty : noteText.Split("\r\n".ToArray()).FirstOrDefault().TrimStart().Trim());
                    var email = (noteText != null && string.IsNullOrWhiteSpace(noteText) ? String.Empty : noteText.Split("\r\n".ToArray()).Skip(1).LastOrDefault()?.TrimStart().Trim());
                    if (!String.IsNullOrWhiteSpace(phone))
                    {
                        appt.NewPatientInfo.PhoneNumbers.Add(new Phone()
                        {
                            PhoneNumber = phone,
                            PhoneType = Phone.EPhoneType.Unknown,
                        });
                    }
                    if (!String.IsNullOrWhiteSpace(email))
                    {
                        appt.NewPatientInfo.EmailAdresses.Add(email);
                    }
                }
            }
            // The procedure ids are stored on the object as JSON text produced by JsonHelper.
            var codes = ExtractProcedureIds(dbReader);
            appt.CDTCode = JsonHelper.ToJson(codes);
            return appt;
        }

        public string GetMinMaxSelectQuery(int min, int max)
        {
            // BETWEEN is inclusive, so min 1 and max 500 include both ids 1 and 500.
            return $"{BaseQuery} WHERE appt.apptid BETWEEN {min} AND {max}";
        }

        /// <summary>
        /// Satisfies IDataQueryable by delegating to the typed reader.
        /// </summary>
        public DataObjectBase Populate(IDataReader rdr)
        {
            return PopulateFromReader(rdr);
        }

        /// <summary>
        /// Acts as a concurrency guard: it throws unless the caller's original snapshot still
        /// matches the stored appointment, and it returns nothing when the check passes.
        /// </summary>
        private void EnoughMatchingDataToUpdate(AppointmentDTO apptToWrite, AppointmentDTO actual)
        {
            if (apptToWrite == null || actual == null || apptToWrite.OriginalDetail == null)
            {
                throw new ArgumentNullException("Appointment Inputs required");
            }

            if (apptToWrite.PatientId != actual.PatientId)
            {
                throw new InvalidConstraintException("Cannot change patient");
            }

            if (!apptToWrite.OriginalDetail.AppointmentDate.HasValue)
            { 
                throw new InvalidConstraintException("Existing appointment date required to edit");
            }

            // Compares only the UTC calendar date and the length, so a moved start time on the
            // same day passes. A stored appointment with no date never equals the snapshot date
            // and always throws.
            if (apptToWrite.OriginalDetail.AppointmentDate.Value.ToUniversalTime().Date != actual.AppointmentDate?.ToUniversalTime().Date ||
                apptToWrite.OriginalDetail.AppointmentLength != actual.AppointmentLength)
            {
                throw new InvalidConstraintException("Appointment Date has been modified since requested");
            }
        }

        /// <summary>
        /// Opens the connection passed in, and returns true only when one of the write helpers
        /// reports success; message carries the helper's text or the default failure text.
        /// </summary>
        public bool WriteData(IDbConnection conn, AppointmentDTO appt, out string message)
        {
            if (conn == null)
            {
                throw new InvalidOperationException("A connection is required to write patient data");
            }
            message = "Failed to write appointment";
            conn.Open();
            var success = false;
            if (appt != null)
            {
                var logId = string.Empty;
                var logXml = string.Empty;
                try
                {
                    // A null AppointmentId converts to 0 through Convert.ToInt32(object), so it
                    // takes the insert path.
                    if (Convert.ToInt32(appt.AppointmentId) != 0)
                    {
                        if (appt.OriginalDetail != null)
                        {

                            var param = new List<Tuple<string, object>>() { new Tuple<string, object>("apptid", appt.AppointmentId.Value) };
                            var apptFound = new List<DataObjectBase>();
                            // Re-reads the current row on the same connection so the snapshot
                            // check runs against stored data rather than the caller's copy.
                            var cmd = $"{GenerateBaseCommand()} WHERE appt.apptid = ?";
                            queryHelper.ExecuteSelect<Appointment>(this, apptFound, param, cmd, conn);
                            var existing = apptFound.FirstOrDefault();
                            if (existing == null)
                            {
                                throw new InvalidOperationException($"Appointment[{appt.AppointmentId}] no longer exist and cannot be updated/deleted");
                            }
                            var existingDto = existing.GetDto<AppointmentDTO>();
                            EnoughMatchingDataToUpdate(appt, existingDto);

                            if (GenerateXmlAndUpdate(queryHelper, conn, appt, existingDto, out message))
                            {
                                success = true;
                            }
                        }
                        else
                        {
                            throw new InvalidOperationException("Original Appointment state required for existing appointments");
                        }
                    }
                    else
                    {
                        // Validation throws before any insert runs, so invalid input never reaches
                        // the stored procedures.
                        EnsureDetailPresentForNewAppointment(queryHelper, conn, appt);
                        if (appt.NewPatientInfo != null)
                        {
                            if (GenerateXmlAndInsertNewPatientAppointment(queryHelper, conn, appt, out message))
                            {
                                success = true;
                            }
                        }
                        else
                        {
                            if (GenerateXmlAndInsertPatientAppointment(queryHelper, conn, appt, out message))
                            {
                                success = true;
                            }
                        }
                    }
                }
                catch (System.Data.Common.DbException e)
                {
                    message = $"Failed to write appointment[{logId}][{e.ErrorCode}]: {e.Message}{Environment.NewLine}Xml:{EncryptionHelper.ProtectString(logXml)}";
                }
            }
            return success;
        }

        /// <summary>
        /// A new patient must pass HasRequiredPatientInformation when no patient id is given;
        /// provider, length and reason are always checked.
        /// </summary>
        private void EnsureDetailPresentForNewAppointment(IQueryHelper queryHelper, IDbConnection conn, AppointmentDTO appt)
        {
            if (Convert.ToInt32(appt.PatientId) == 0) 
            {
                if (appt.NewPatientInfo == null || !appt.NewPatientInfo.HasRequiredPatientInformation())
                {
                    throw new InvalidConstraintException("Patient is required");
                }
            }
            ValidateProvider(appt);
            // Room and start time are checked only when a date is set, so an appointment with
            // DateTime.MinValue as its date may omit them.
            if (appt.AppointmentDate != DateTime.MinValue)
            {
                ValidateOperatory(appt);
                ValidateStartTime(appt);
            }
            ValidateLength(appt);
            ValidateReason(appt);
        }

        /// <summary>
        /// A reason text is required only when there are neither ADA codes nor treatment
        /// procedures.
        /// </summary>
        private static void ValidateReason(AppointmentDTO appt)
        {
            if ((appt.AdaCodes == null || appt.AdaCodes.Count == 0) && (appt.TxProcs == null || appt.TxProcs.Count == 0))
            {
                if (string.IsNullOrEmpty(appt.AppointmentReason))
                {
                    throw new InvalidConstraintException("Invalid Reason");
                }
            }
        }

        /// <summary>
        /// Length must be a positive multiple of 5: 45 passes, while 0, -5 and 42 throw.
        /// </summary>
        private static void ValidateLength(AppointmentDTO appt)
        {
            if (appt.AppointmentLength <= 0 || appt.AppointmentLength % 5 != 0)
            {
                throw new InvalidConstraintException("Invalid Length");
            }
        }

        /// <summary>
        /// A null start fails the check because the lifted comparison gives null, not true; 09:10
        /// passes and 09:07 throws.
        /// </summary>
        private static void ValidateStartTime(AppointmentDTO appt)
        {
            if (appt.AppointmentStart == DateTime.MinValue || !(appt.AppointmentStart?.Minute % 5 == 0))
            {
                throw new InvalidConstraintException("Invalid Start Time");
            }
        }

        /// <summary>
        /// The room id must be non-blank and exactly 4 characters long.
        /// </summary>
        private static void ValidateOperatory(AppointmentDTO appt)
        {
            if (string.IsNullOrWhiteSpace(appt.OperatoryId))
            {
                throw new InvalidConstraintException("Room is required");
            }
            if (appt.OperatoryId.Length != 4)
            {
                throw new InvalidConstraintException("Invalid Room");
            }
        }

        /// <summary>
        /// The provider id must be non-blank and exactly 4 characters long.
        /// </summary>
        private static void ValidateProvider(AppointmentDTO appt)
        {
            if (String.IsNullOrWhiteSpace(appt.ProviderId))
            {
                throw new InvalidConstraintException("Provider is required");
            }
            if (appt.ProviderId.Length != 4)
            {
                throw new InvalidConstraintException("Invalid Provider");
            }
        }

        /// <summary>
        /// Either deletes or edits the appointment, depending on the Deleted flag. It returns true
        /// once the stored procedure calls finish; on a database error it hands the exception to
        /// DentrixErrorConverter and returns false if that call returns.
        /// </summary>
        private bool GenerateXmlAndUpdate(IQueryHelper queryHelper, IDbConnection conn, AppointmentDTO writeMe, AppointmentDTO localAppt, out string message)
        {
            message = "Unknown error writing appointment";
            try
            {
                var procCodes = new List<DataObjectBase>();
                var procDao = new ProcedureCodeDao(config);
                // The procedure code list is loaded before the branch, so it is read even for a
                // delete, where it is not used.
                queryHelper.ExecuteSelect<DentrixProcedureCode>(procDao, procCodes, null, procDao.GenerateBaseCommand(), conn);
                if (writeMe.Deleted)
                {
                    // Deletion passes only the id, with a database null for the user id.
                    queryHelper.ExecuteScalarQuery(conn, "CALL admin.sp_deletepatientappointment(?,?)", new List<Tuple<string, object>>() {
                        new Tuple<string, object>("@apptId", writeMe.AppointmentId.Value),
                        new Tuple<string, object>("@userId", DBNull.Value),
                    });
                }
                else
                {
                    // The converter receives both the requested values and the stored ones, so the
                    // XML is built from the pair.
                    var apptXml = new AppointmentXmlConverter(procCodes.Cast<DentrixProcedureCode>().ToList()).Convert(writeMe, localAppt);
                    queryHelper.ExecuteScalarQuery(conn, "CALL admin.sp_editpatientappointment(?,?)", new List<Tuple<string, object>>() {
                        new Tuple<string, object>("@xml", apptXml),
                        new Tuple<string, object>("@note", DBNull.Value)
                    });

                    AppendNote(queryHelper, conn, writeMe);
                }
                return true;
            }
            catch (DbException ex)
            {
                DentrixErrorConverter.Convert(ex);
            }
            return false;
        }

        /// <summary>
        /// Runs a separate stored procedure after the main write and needs AppointmentId to hold a
        /// value, so it must come after any insert has assigned the id.
        /// </summary>
        private void AppendNote(IQueryHelper queryHelper, IDbConnection conn, AppointmentDTO writeMe)
        {
            if (!string.IsNullOrWhiteSpace(writeMe.AppendNote))
            {
                queryHelper.ExecuteScalarQuery(conn, "CALL admin.sp_addappointmentnote(?,?)", new List<Tuple<string, object>>() {
                        new Tuple<string, object>("@apptId", writeMe.AppointmentId.Value),
                        new Tuple<string, object>("@noteText", writeMe.AppendNote),
                    });
            }
        }

        /// <summary>
        /// Sends the new-patient XML and the appointment XML in one call, so the procedure creates
        /// both records together.
        /// </summary>
        private bool GenerateXmlAndInsertNewPatientAppointment(IQueryHelper queryHelper, IDbConnection conn, AppointmentDTO appt, out string message)
        {
            message = "Unknown error writting appointment";
            try
            {
                var converter = new AppointmentXmlConverter(GetProcedureCodes(queryHelper, conn).Cast<DentrixProcedureCode>().ToList());
                var newPatientXml = converter.ConvertNewPatientInfo(appt);
                var apptXml = converter.Convert(appt);
                // The scalar result of the procedure becomes the new appointment id, which
                // AppendNote then reads.
                appt.AppointmentId = Convert.ToInt32(queryHelper.ExecuteScalarQuery(conn, "CALL admin.sp_addnewpatientappointment(?,?,?)", new List<Tuple<string, object>>() {
                    new Tuple<string, object>("@newpatientinfo", newPatientXml),
                    new Tuple<string, object>("@xml", apptXml),
                    new Tuple<string, object>("@note",  DBNull.Value),
                }));

                AppendNote(queryHelper, conn, appt);

                return true;
            }
            catch (DbException ex)
            {
                 DentrixErrorConverter.Convert(ex);
            }
            return false;
        }

        /// <summary>
        /// Reads the full procedure code table on the given connection so the XML converter can
        /// resolve codes.
        /// </summary>
        private List<DataObjectBase> GetProcedureCodes(IQueryHelper queryHelper, IDbConnection conn)
        {
            var procCodes = new List<DataObjectBase>();
            var procDao = new ProcedureCodeDao(config);
            queryHelper.ExecuteSelect<DentrixProcedureCode>(procDao, procCodes, null, procDao.GenerateBaseCommand(), conn);
            return procCodes;
        }

        private bool GenerateXmlAndInsertPatientAppointment(IQueryHelper queryHelper, IDbConnection conn, AppointmentDTO appt, out string message)
        {
            // The XML is built outside the try, so a conversion error is not caught by the
            // database-error handler below.
            var converter = new AppointmentXmlConverter(GetProcedureCodes(queryHelper, conn).Cast<DentrixProcedureCode>().ToList());
            var apptXml = converter.Convert(appt);
            object newAppt = null;
            try
            {
                newAppt = queryHelper.ExecuteScalarQuery(conn, "CALL admin.sp_addpatientappointment(?,?)", new List<Tuple<string, object>>() {
                    new Tuple<string, object>("@xml", apptXml),
                    new Tuple<string, object>("@note",  DBNull.Value),
                });
            }
            catch (DbException ex)
            {
                DentrixErrorConverter.Convert(ex);
            }
           
            // The id is written back onto the DTO so the caller sees the created appointment's id
            // and AppendNote can use it.
            var apptId = Convert.ToInt32(newAppt);
            appt.AppointmentId = apptId;
            message = "Success";

            AppendNote(queryHelper, conn, appt);

            return true;
        }
    }
}
