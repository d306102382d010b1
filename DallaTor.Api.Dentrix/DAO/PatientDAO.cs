/*
 * Reads patient rows joined to their address rows, and writes new or edited patients back through
 * stored procedures. GenerateBaseCommand supplies the shared SELECT. GetLastModDateSelect,
 * HandleAutoModifiedTimeFilter and GetMinMaxSelectQuery each append their own WHERE clause to it.
 * PopulateFromReader maps each row to a Patient, and Populate exposes that mapping through
 * IDataQueryable. WriteData decides between create and edit from the patient's id and GUID, and
 * sends the patient either as separate parameters or as XML built by GenerateUpdateXML and
 * MakeXmlString. Errors raised while writing come back as a false result plus a message, not as an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using DallaTor.Common.Data;
using DallaTor.Common.DTO;
using DallaTor.Common.Helpers;
using DallaTor.Common.Interfaces;
using DallaTor.Data;
using DallaTor.Dentrix.DataObject;
using DallaTor.Logging;

namespace DallaTor.Dentrix.DAO
{
   public class PatientDAO : BaseDAO<Patient>, IDataQueryable
   {
      private static Logger logger = new Logger(typeof(PatientDAO));

      public override string RowIdentifierColumnName
      {
         // Row key column for the base class; it matches the patid column selected in
         // GenerateBaseCommand.
         get { return "patid"; }
      }

      public override string TableName
      {
         get { return "admin.patient"; }
      }

      /// <summary>
      /// Two parameters are added because the WHERE clause has two positional ? markers, one for
      /// the patient timestamp and one for the address timestamp. Both get the same time, so a
      /// change in either table selects the patient. The list must be non-null, and its order must
      /// match the markers.
      /// </summary>
      public string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams)
      {
         queryParams.Add(new Tuple<string, object>("lastModTime1", lastModTime));
         queryParams.Add(new Tuple<string, object>("lastModTime2", lastModTime));
         // Rows are ordered by the patient timestamp only, so a row picked up by an address change
         // sorts by its older patient time.
         return string.Format("{0} WHERE(pat.automodifiedTimestamp > ? OR ad.automodifiedTimestamp > ?) ORDER BY pat.automodifiedTimestamp ASC", GenerateBaseCommand());
      }

      /// <summary>
      /// The query ends with no WHERE so each caller can append its own. The LEFT JOIN keeps
      /// patients with no address row; their address columns come back as DBNull.
      /// </summary>
      public override string GenerateBaseCommand()
      {
         // statusstring maps status codes 1 to 4 to text; any other code gives NULL. The pager
         // column is exposed as mobile.
         return @"
SELECT
   pat.automodifiedTimestamp as autotimestamp,
   firstname,
   lastname,
   mi,
   patid,
   patguid,
   guarid,
   isguar,
   gender,
   isinssubcriber,
   status,
   CASE
      status 
      WHEN
         1 
      THEN
         'patient'
      WHEN
         2
      THEN
         'nonpatient'
      WHEN
         3
      THEN
         'inactive'
      WHEN
         4
      THEN
         'archived'
   END
   AS statusstring,
   provid1 AS primprovid,
   provid2 AS secprovid,
   firstvisitdate,
   lastvisitdate,
   birthdate,
   pat.addrid,
   street1,
   street2,
   city,
   state,
   zipcode,
   phone,
   pager as mobile,
   emailaddr,
   workphone,
   workext,
   otherphone,
   fax,
   salutation,
   prefname 
FROM
   admin.patient pat
   LEFT JOIN
      admin.address ad
      ON pat.addrid = ad.addrid
";
      }

      public PatientDAO(IConfigurationLoader loader)
         : base(loader)
      {
      }

      /// <summary>
      /// Same filter as GetLastModDateSelect, but applied straight to a command with two DateTime
      /// parameters in marker order. It is added even when lastSyncTime is DateTime.MinValue.
      /// </summary>
      protected override void HandleAutoModifiedTimeFilter(IDbCommand command, DateTime lastSyncTime)
      {
         command.CommandText += " WHERE (pat.automodifiedTimestamp > ?  OR ad.automodifiedTimestamp > ?) ORDER BY pat.automodifiedTimestamp ASC";
         command.Parameters.Add(CreateParameter(lastSyncTime, DbType.DateTime, command));
         command.Parameters.Add(CreateParameter(lastSyncTime, DbType.DateTime, command));
      }

      /// <summary>
      /// Any conversion error, such as DBNull in patid, guarid, gender or autotimestamp, is logged
      /// and turned into a null result, so callers must expect null rows. Convert.ToString maps
      /// DBNull to an empty string, so the Trim calls on joined address columns do not fail.
      /// </summary>
      public override Patient PopulateFromReader(IDataReader dbReader)
      {
         try
         {
            Patient retv = new Patient();
            retv.automodifiedtimestamp = Convert.ToDateTime(dbReader["autotimestamp"]);
            retv.FirstName = Convert.ToString(dbReader["firstname"]).Trim();
            retv.LastName = Convert.ToString(dbReader["lastname"]).Trim();
            retv.MI = Convert.ToString(dbReader["mi"]).Trim();
            retv.PrefName = Convert.ToString(dbReader["prefname"]).Trim();
            retv.Salutation = Convert.ToString(dbReader["salutation"]).Trim();
            retv.PatientID = Convert.ToInt32(dbReader["patid"]);
            retv.PatientGUID = Convert.ToString(dbReader["patguid"]);
            retv.ResponsiblePartyID = Convert.ToInt32(dbReader["guarid"]);
            retv.Gender = Convert.ToByte(dbReader["gender"]);
            retv.IsInsuranceSubscriber = Convert.ToBoolean(dbReader["isinssubcriber"]);
            retv.Status = Convert.ToByte(dbReader["status"]);
            retv.DentistPreferred = Convert.ToString(dbReader["primprovid"]).Trim();
            retv.HygienistPreferred = Convert.ToString(dbReader["secprovid"]).Trim();
            // Null dates become DateTime.MinValue, which serves as a no-date marker.
            retv.FirstVisitDate = Convert.ToDateTime(Convert.IsDBNull(dbReader["firstvisitdate"]) ? DateTime.MinValue : dbReader["firstvisitdate"]);
            retv.LastVisitDate = Convert.ToDateTime(Convert.IsDBNull(dbReader["lastvisitdate"]) ? DateTime.MinValue : dbReader["lastvisitdate"]);
            retv.DOB = Convert.ToDateTime(Convert.IsDBNull(dbReader["birthdate"]) ? DateTime.MinValue : dbReader["birthdate"]);
            retv.AddressID = Convert.ToInt32(dbReader["addrid"]);
            retv.Address1 = Convert.ToString(dbReader["street1"]).Trim();
            retv.Address2 = Convert.ToString(dbReader["street2"]).Trim();
            retv.City = Convert.ToString(dbReader["city"]).Trim();
            retv.State = Convert.ToString(dbReader["state"]).Trim();
            retv.Zipcode = Convert.ToString(dbReader["zipcode"]).Trim();
            retv.HomePhone = Convert.ToString(dbReader["phone"]).Trim();
            retv.MobilePhone = Convert.ToString(dbReader["mobile"]).Trim();
            retv.Email = Convert.ToString(dbReader["emailaddr"]).Trim();
            retv.WorkPhone = Convert.ToString(dbReader["workphone"]).Trim();
            // The extension is appended with no separator, and only when a work phone exists. For
            // example, phone 12345 with extension 67 becomes 1234567.
            if (!string.IsNullOrWhiteSpace(retv.WorkPhone))
            {
               retv.WorkPhone += Convert.ToString(dbReader["workext"]).Trim();
            }
            retv.OtherPhone = Convert.ToString(dbReader["otherphone"]).Trim();
            retv.FaxPhone = Convert.ToString(dbReader["fax"]).Trim();
            return retv;
         }
         catch (Exception ex)
         {
            logger.LogMessage(string.Format("Failed to populate patient record from db: {0}", ex.Message), Logger.ELogLevel.Error);
            return null;
         }
      }

      /// <summary>
      /// A null conn throws. Otherwise the method opens the connection itself and closes it before
      /// returning. A null pat returns false with an empty failureMessage.
      /// </summary>
      public bool WriteData(IDbConnection conn, PatientDTO pat, out string failureMessage)
      {
         failureMessage = string.Empty;
         if (conn == null)
         {
            throw new InvalidOperationException("A connection is required to write patient data");
         }
         conn.Open();
         bool success = false;
         if (pat != null)
         {
            try
            {
               using (IDbCommand command = conn.CreateCommand())
               {
                  string providerId = pat.primprovid;
                  // The installed version is read once and decides the call form in both the
                  // create and edit branches.
                  int version = DentrixAPI.DentrixAPI.GetDentrixVersion();
                  // A patient is new when it has neither an id nor a GUID, or when its id is
                  // exactly 0. A patient with id 5 and no GUID takes the edit branch and fails the
                  // GUID check below.
                  if ((!pat.patid.HasValue && string.IsNullOrWhiteSpace(pat.patguid)) || pat.patid == 0)
                  {
                     // With no provider given, the first row from admin.rsc matching these filter
                     // values is used. The reader is disposed before the same command is reused.
                     if (string.IsNullOrWhiteSpace(providerId))
                     {
                        command.CommandText = "SELECT TOP 1 rscid FROM admin.rsc WHERE rsctype = 1 and rscclass = 0 and inactive = 0";
                        using (IDataReader rdr = command.ExecuteReader())
                        {
                           if (!rdr.Read())
                           {
                              throw new InvalidDataException("No active primary care providers could be located");
                           }
                           providerId = Convert.ToString(rdr["rscid"]);
                        }
                     }
                     if (string.IsNullOrWhiteSpace(providerId))
                     {
                        throw new InvalidOperationException("No valid provider could be found to associate with the patient");
                     }
                     // The chosen provider is written back onto the DTO, so both the caller and
                     // the generated XML carry it.
                     pat.primprovid = providerId;
                     // Below version 1630, the procedure takes four positional parameters in this
                     // order: first name, last name, provider, guarantor.
                     if (version < 1630)
                     {
                        command.CommandText = "CALL admin.sp_createpatient(?,?,?,?)";
                        SqlHelper.MakeParameter(command, "@fname", pat.firstname, ParameterDirection.Input, DbType.String);
                        SqlHelper.MakeParameter(command, "@lname", pat.lastname, ParameterDirection.Input, DbType.String);
                        SqlHelper.MakeParameter(command, "@provid", pat.primprovid, ParameterDirection.Input, DbType.String);
                        SqlHelper.MakeParameter(command, "@linktoid", pat.guarid, ParameterDirection.Input, DbType.Int32);
                     }
                     else
                     {
                        // From version 1630 on, the whole patient is passed as one XML string
                        // built with isUpdate false.
                        command.CommandText = "CALL admin.sp_createpatient(?)";
                        command.Prepare();
                        SqlHelper.MakeParameter(command, "@inputXML", GenerateUpdateXML(pat, false), ParameterDirection.Input, DbType.String);
                     }
                     // The procedure must return a row with patient_id, which is stored back on
                     // the DTO. If no row comes back, the exception is caught below and the method
                     // returns false.
                     using (IDataReader rdr = command.ExecuteReader())
                     {
                        if (!rdr.Read())
                        {
                           throw new Exception("No patient insert stored procedure response!");
                        }
                        pat.patid = Convert.ToInt32(rdr["patient_id"]);
                        success = true;
                     }
                  }
                  else
                  {
                     // Edits are refused below version 1630. This exception, like the GUID check,
                     // is caught by the generic handler and reported through failureMessage.
                     if (version < 1630)
                     {
                        throw new InvalidOperationException(string.Format("Installed verion of Dentrix[{0}] does not support patient update capability", version));
                     }
                     if (string.IsNullOrWhiteSpace(pat.patguid))
                     {
                        throw new InvalidDataException(string.Format("Patient Id: {0}, GUID missing.  All write must have a GUID for edit.", pat.patid));
                     }
                     // Success is set whenever the call does not throw; no affected-row count is
                     // checked.
                     command.CommandText = "CALL admin.sp_editpatient(?)";
                     SqlHelper.MakeParameter(command, "@inputXML", GenerateUpdateXML(pat, true), ParameterDirection.Input, DbType.String);
                     command.ExecuteNonQuery();
                     success = true;
                  }
               }
            }
            catch (OdbcException ex)
            {
               // The first ODBC error's native code and message are used when present, otherwise
               // the exception's ErrorCode and Message. The debug entry logs the patient as JSON
               // passed through EncryptionHelper.ProtectString.
               OdbcError error = ex.Errors.Count > 0 ? ex.Errors[0] : null;
               failureMessage = string.Format("Error was encountered writing patient: [{0}]{1}", error == null ? ex.ErrorCode : error.NativeError, error == null ? ex.Message : error.Message);
               logger.LogMessage(failureMessage, Logger.ELogLevel.Error);
               logger.LogMessage(string.Format("{0}: {1}", failureMessage, ex.StackTrace), Logger.ELogLevel.Debug);
               logger.LogMessage(string.Format("Dentrix Exception Code Encountered: {0}", EncryptionHelper.ProtectString(JsonHelper.ToJson(pat))), Logger.ELogLevel.Debug);
            }
            catch (Exception ex)
            {
               failureMessage = string.Format("Error was encountered writing patient: {0}", ex.Message);
               logger.LogMessage(failureMessage, Logger.ELogLevel.Error);
               logger.LogMessage(string.Format("{0}: {1}", failureMessage, ex.StackTrace), Logger.ELogLevel.Debug);
            }
         }
         // Reached after either catch, because both swallow the exception.
         conn.Close();
         return success;
      }

      private void AddCommandParameter(IDbCommand command, string paramName, DbType type, object value)
      {
         IDbDataParameter param = command.CreateParameter();
         param.DbType = type;
         param.ParameterName = paramName;
         param.Value = value;
         command.Parameters.Add(param);
      }

      /// <summary>
      /// Wraps the DTO in DentrixPatientXml with the create or update flag and serializes it.
      /// </summary>
      private string GenerateUpdateXML(PatientDTO pat, bool isUpdate)
      {
         DentrixPatientXml patientXml = new DentrixPatientXml(pat, isUpdate);
         return MakeXmlString(patientXml);
      }

      private string MakeContactXml(Phone.EPhoneType type, string homePhone)
      {
         return string.Format("<contact><contacttype>{0}</contacttype><contacttext>{1}</contacttext></contact>", type.ToString(), homePhone);
      }

      private string MakeEmailContactXml(string emailAddress)
      {
         return string.Format("<contact><contacttype>email</contacttype><contacttext>{0}</contacttext></contact>", emailAddress);
      }

      /// <summary>
      /// Serializes by the runtime type through an XmlWriter over a StringWriter, so the XML
      /// declaration reports utf-16. Errors are logged and rethrown, so WriteData's handler reports
      /// them.
      /// </summary>
      private string MakeXmlString(object input)
      {
         try
         {
            XmlSerializer serializer = new XmlSerializer(input.GetType());
            using (StringWriter stringWriter = new StringWriter())
            {
               using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter))
               {
                  serializer.Serialize(xmlWriter, input);
                  return stringWriter.ToString();
               }
            }
         }
         catch (Exception ex)
         {
            logger.LogMessage(string.Format("Failed to generate xml (error: {0}) for object of type {1}", ex.Message, 1), Logger.ELogLevel.Error);
            throw;
         }
      }

      /// <summary>
      /// BETWEEN is inclusive, and the integers are formatted into the SQL text, so no parameters
      /// are needed. For example, 1 and 500 produce "WHERE patid between 1 and 500".
      /// </summary>
      public string GetMinMaxSelectQuery(int min, int max)
      {
         return string.Format("{0} WHERE patid between {1} and {2}", GenerateBaseCommand(), min, max);
      }

      /// <summary>
      /// Passes through PopulateFromReader, so it can return null.
      /// </summary>
      public DataObjectBase Populate(IDataReader rdr)
      {
         return PopulateFromReader(rdr);
      }
   }
}
