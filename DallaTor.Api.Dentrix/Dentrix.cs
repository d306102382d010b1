using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Text;
using DallaTor.Common;
using DallaTor.Common.Data;
using DallaTor.Common.DTO;
using DallaTor.Common.Helpers;
using DallaTor.Common.Interfaces;
using DallaTor.Common.SyncHelper;
using DallaTor.Data;
using DallaTor.Data.Objects;
using DallaTor.Dentrix.Converters;
using DallaTor.Dentrix.DAO;
using DallaTor.Dentrix.DataObject;
using DallaTor.Dentrix.DentrixAPI;
using DallaTor.Logging;
using ConfigurationLoader = DallaTor.Common.ConfigurationLoader;

namespace DallaTor.Dentrix
{
  /// <summary>Provides access to methods for working with Dentrix practice data</summary>
  public class Dentrix
  {
    #region constants
    private const string ConnectionStringSettingKey = "ConnString";
    private static readonly object logger = Logger.GetLogger(typeof(Dentrix));
    #endregion

    #region private member vars

    private static SecureString connString { get; set; }=null;
    
    ///<summary>Provides access to interface for configuration loader</summary>
    private static IConfigurationLoader configuration;

    private IQueryHelper sqlHelper;

    /// <summary>Encapsulates access to the operations necessary for connecting with the Dentrix database</summary>
    private IDataAccessor accessor;
    #endregion
    /// <summary>Cleans the inbout arguments, removing common problems.</summary>
    /// <param name="args">The arguments.</param>
    /// <returns></returns>
    private string CleanArgs(string args)
    {
      return args?.ToUpper() ?? string.Empty;
    }

    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="Dentrix"/> class.
    /// </summary>
    public Dentrix()
    {
      sqlHelper = new SqlHelper();
      GetDataAccessor();
    }

    /// <summary>Constructor for test cases</summary>
    /// <param name="configuration"></param>
    /// <param name="accessor"></param>
    /// <param name="queryHelper"></param>
    public Dentrix(IConfigurationLoader configuration, IDataAccessor accessor, IQueryHelper queryHelper)
    {
      this.sqlHelper = queryHelper;
      Dentrix.configuration = configuration;
      this.accessor = accessor;
    }
    #endregion

    /// <summary>Gets the configuration instance.</summary>
    /// <returns></returns>
    protected virtual IConfigurationLoader GetConfiguration()
    {
      if (configuration == null)
        configuration = new ConfigurationLoader();
      return configuration;
    }

    /// <summary>Gets the dentrix data accessor.</summary>
    protected virtual void GetDataAccessor()
    {
      accessor = new DentrixDataAccessor(GetConfiguration());
    }

    /// <summary>
    /// Gets the machine-based encryption key
    /// </summary>
    /// <returns></returns>
    private byte[] GetEntropy()
    {
      return Encoding.ASCII.GetBytes(Process.GetCurrentProcess().MainModule.FileName);
    }

    /// <summary>Gets a Dentrix DB connection</summary>
    /// <returns>IDbConnection object</returns>
    public virtual IDbConnection GetDentrixDbConnection()
    {

      if (connString == null)
      {
        string encryptedString = GetConfiguration().GetSetting(ConnectionStringSettingKey);
        byte[] connBytes = Convert.FromBase64String(encryptedString);
        connString = Encoding.ASCII.GetString(EncryptionHelper.MachineDecryptData(connBytes, GetEntropy())).ToSecureString();
      }
      return new OdbcConnection(connString.UnpackString());
    }

    #region api functions
    /// <summary>Activates the Dentrix plugin with the Dentrix API</summary>
    /// <returns></returns>
    public string Activate()
    {
      ApiResponse replyItem = new ApiResponse();
      replyItem.Results = "1";

      if (!Environment.UserInteractive)
      {
        replyItem.Error = "Can only register with Dentrix in user interactive mode";
        return replyItem.ToJson();
      }
      int result = DentrixAPI.DentrixAPI.RegisterAccount(true);
      if (result != 0)
      {
        replyItem.Error = $"Failed to register with Dentrix: {result}";
        return replyItem.ToJson();
      }
      try
      {
        string dnxConnString = DentrixAPI.DentrixAPI.GetDentrixConnectionString();

        //we encrypt the connstring because we'll be accessing this from multiple
        //CPU apps, without requiring the user to input the path multiple times

        byte[] encryptedBytes = EncryptionHelper.MachineEncryptData(Encoding.ASCII.GetBytes(dnxConnString), GetEntropy());
        GetConfiguration().SaveSetting(ConnectionStringSettingKey, Convert.ToBase64String(encryptedBytes));
        replyItem.Error = "Dentrix: Successfully retrieved access credentials";
        replyItem.Results = "0";
      }
      catch (Exception ex)
      {
        Logger.Log($"Failed to get Dentrix Connection String: {ex.Message}", Logger.ELogLevel.Error);
        GetConfiguration().SaveSetting(ConnectionStringSettingKey, string.Empty);
        replyItem.Error = ex.Message;
      }
      return replyItem.ToJson();
    }


    /// <summary>
    ///  Gets the practice information from Dentrix
    /// </summary>
    /// <returns>JSON List of <see cref="List{DentixPractice}"/> objects </returns>
    public string GetPractice()
    {
      ApiResponse replyItem = new ApiResponse();
      try
      {
        List<DataObjectBase> results = sqlHelper.GetDataObjects<PracticeRecord>(
            GetDentrixDbConnection, new DentrixPractice());
        if (results == null)
          return replyItem.ToJson();

        replyItem.Count = results.Count;
        replyItem.Error = "OK";
        replyItem.Results = results.ToJson();
      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to read practice data from Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to read practice data from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read practice data from Dentrix: {ex.Message}";
      }
      return replyItem.ToJson();
    }


    /// <summary>
    ///  Gets the data range of IDs from Dentrix given the command type
    /// </summary>
    /// <param name="inputArgs">The input arguments with the data range type.</param>
    /// <returns></returns>
    public string GetDataRange(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();
      try
      {
        string args = CleanArgs(inputArgs);
        EDataRangeType? rangeType = null;
        foreach (EDataRangeType val in Enum.GetValues(typeof (EDataRangeType)))
        {
          if (args == val.ToString())
          {
            rangeType = val;
            break;
          }
        }
        if (rangeType == null)
          return replyItem.ToJson();

        List<Dictionary<string, object>> dataResult = sqlHelper.GetDataFromQuery(GetDentrixDbConnection, GetRangeCommandForDataType(rangeType.Value));
        if (dataResult == null || dataResult.Count <= 0)
          return replyItem.ToJson();

        int minval = 0, maxval = 0, step = 0;
        bool hasStep = false;
        if (DBNull.Value != dataResult[0]["minid"])
        {
          minval = Convert.ToInt32(dataResult[0]["minid"]);
          maxval = Convert.ToInt32(dataResult[0]["maxid"]);
        }
        if (dataResult[0].ContainsKey("step"))
        {
          hasStep = true;
          step = Convert.ToInt32(dataResult[0]["step"]);
        }
        replyItem.Error = "OK";
        replyItem.Results = $"{minval};{maxval}{(hasStep ? $";step={step}" : string.Empty)}";

      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to get range data from Dentrix[{inputArgs}]: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to get range data from Dentrix[{inputArgs}]: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read range data from Dentrix[{inputArgs}]: {ex.Message}";
      }

      return replyItem.ToJson();
    }

    /// <summary>
    ///  Checks which of the given ids no longer exist in Dentrix
    /// </summary>
    /// <param name="inputArgs">"[data range type]:[id],[id],..."</param>
    /// <returns>comma separated ids that are gone, null when none are</returns>
    public string ValidateRecords(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();
      try
      {
        string[] args = CleanArgs(inputArgs).Split(':');
        EDataRangeType rangeType = (EDataRangeType)Enum.Parse(typeof(EDataRangeType), args[0]);
        List<int> checkIds = args[1].Split(',').Select(id => Convert.ToInt32(id)).ToList();

        List<int> existing = null;
        switch (rangeType)
        {
          case EDataRangeType.PATIENTS:
            existing = GetExistingIds(new PatientDAO(GetConfiguration()));
            break;
          case EDataRangeType.APPOINTMENTS:
            existing = GetExistingIds(new AppointmentDAO(sqlHelper, GetConfiguration()));
            break;
          case EDataRangeType.PROVIDERS:
            existing = GetExistingIds(new ProviderDAO(GetConfiguration()));
            break;
          case EDataRangeType.STAFF:
            existing = GetExistingIds(new StaffDao(GetConfiguration()));
            break;
          case EDataRangeType.OPERATORIES:
            existing = GetExistingIds(new OperatoryDAO(GetConfiguration()));
            break;
          case EDataRangeType.PROCLOGS:
          case EDataRangeType.TRANSACTIONS:
            existing = GetExistingIds(new ProcedureDAO(GetConfiguration()));
            break;
          case EDataRangeType.ADJUSTMENTS:
            existing = GetExistingIds(new AdjustmentDao(GetConfiguration()));
            break;
          case EDataRangeType.CHARGES:
            existing = GetExistingIds(new ChargeDao(GetConfiguration()));
            break;
          case EDataRangeType.PATIENT_PAYMENTS:
            existing = GetExistingIds(new PatientPaymentDao(GetConfiguration()));
            break;
          case EDataRangeType.INSURANCE_PAYMENTS:
            existing = GetExistingIds(new InsurancePaymentDao(GetConfiguration()));
            break;
          case EDataRangeType.ACCOUNT_AGING:
            existing = GetExistingIds(new AccountAgingDao(GetConfiguration()));
            break;
        }

        //types without delete support report nothing as gone
        List<int> gone = existing == null ? new List<int>() : checkIds.Except(existing).ToList();
        replyItem.Count = gone.Count;
        replyItem.Results = gone.Count > 0 ? string.Join(",", gone) : null;
        replyItem.Error = "OK";
      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to validate records in Dentrix[{inputArgs}]: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to validate records in Dentrix[{inputArgs}]: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to validate records in Dentrix[{inputArgs}]: {ex.Message}";
      }

      return replyItem.ToJson();
    }

    private List<int> GetExistingIds<T>(IBaseDAO<T> dao) where T : DataObjectBase
    {
      return dao.SupportDeletes() ? dao.ExecuteIdentityOnlySelect(accessor) : null;
    }

    /// <summary>
    /// Gets the a Dentrix Query with the provided data range type.Gets the name of the data range.
    /// </summary>
    /// <param name="rangeType">Type of the range.</param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException">Invalid range type specified</exception>
    private static string GetRangeCommandForDataType(EDataRangeType rangeType)
    {
      switch (rangeType)
      {
        case EDataRangeType.PATIENTS:
          return "SELECT MIN(PATID) as minid, MAX(PATID) as maxid FROM admin.patient";
        case EDataRangeType.APPOINTMENTS:
          return "SELECT MIN(APPTID) as minid, MAX(APPTID) as maxid FROM admin.appt";
        case EDataRangeType.PROCLOGS:
        case EDataRangeType.ADJUSTMENTS:
        case EDataRangeType.CHARGES:
        case EDataRangeType.PAYMENTS:
        case EDataRangeType.PATIENT_PAYMENTS:
        case EDataRangeType.INSURANCE_PAYMENTS:
        case EDataRangeType.TRANSACTIONS:
          return "SELECT MIN(procid) as minid, MAX(procid) as maxid FROM admin.fullproclog";
        case EDataRangeType.PROVIDERS:
          return "SELECT MIN(idnum) as minid, MAX(idnum) as maxid FROM admin.rsc WHERE RSCTYPE = 1";
        case EDataRangeType.OPERATORIES:
          return "SELECT MIN(idnum) as minid, MAX(idnum) as maxid FROM admin.rsc WHERE RSCTYPE = 2";
        case EDataRangeType.STAFF:
          return "SELECT MIN(idnum) as minid, MAX(idnum) as maxid FROM admin.rsc WHERE RSCTYPE = 3";
        case EDataRangeType.INSURANCE_LINKS:
        case EDataRangeType.ACCOUNT_AGING:
          return "SELECT MIN(guarid) as minid, MAX(guarid) as maxid FROM admin.aging";
        case EDataRangeType.INSURANCE_CARRIERS:
          return "SELECT MIN(INSID) as minid, MAX(INSID) as maxid FROM admin.inscarrier";
        case EDataRangeType.INSURED:
          return "SELECT MIN(INSUREDID) as minid, MAX(insuredid) as maxid FROM admin.insured";
        case EDataRangeType.CLINICALNOTES:
          return "SELECT min(cnotesid) as minid, MAX(cnotesid) as maxid FROM admin.clinicalnote";
        case EDataRangeType.PROVIDER_SCHEDULE:
        case EDataRangeType.OPERATORY_SCHEDULE:
        case EDataRangeType.PRACTICE_SCHEDULE:
          return "SELECT 1 as minid, 1 as maxid";
        default:
          throw new InvalidOperationException("Invalid range type specified");
      }
    }

    /// <summary>Gets the appointments for the specified time frame</summary>
    /// <param name="inputArgs">
    ///  
    /// input string indicating "days": [integer] number of days to go back
    /// or
    /// three comma separated ID numbers representing (appointmentId, personId, sequence) for paging
    /// or empty value for all appointments
    /// </param>
    /// <returns>list of <see cref="Appointment"/> json objects</returns>
    public string GetAppointments(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();
      try
      {
        string args = CleanArgs(inputArgs);
        List<DataObjectBase> results = new List<DataObjectBase>();
        AppointmentDAO apptDao = new AppointmentDAO(sqlHelper, GetConfiguration());
        DateTime cutoff;
        var wasOk = sqlHelper.WasDateTimeArgs( args, out cutoff);
        if (!wasOk) cutoff = cutoff.AddDays(-30);
        int minval, maxval;
        
        if (sqlHelper.WasMinMaxArgs(args, out minval, out maxval))
        {
          results.AddRange(sqlHelper.GetDataObjects<Common.Data.Appointment>(
            GetDentrixDbConnection, apptDao, args));
        }
        else
        {
          results.AddRange(apptDao.ReadAllObjects(accessor, cutoff));
        }
        foreach (var result in results)
        {
          result.PracticeID = 1;
        }

        replyItem.Count = results.Count;
        replyItem.Error = "OK";
        replyItem.Results = results.ToJson();

      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to read appointment data from Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to read appointment data from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read appointment data from Dentrix: {ex.Message}";
      }

      return replyItem.ToJson();
    }

    /// <summary>
    /// Gets the patients for the specified time frame
    /// </summary>
    /// <param name="inputArgs">
    /// input string indicating "days": [integer] number of days to go back
    /// or
    /// three comma separated ID numbers representing (appointmentId, personId, sequence) for paging
    /// or empty value for all appointments
    /// </param>
    /// <returns>list of <see cref="Patient"/> json objects</returns>
    public string GetPatients(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();

      try
      {
        string args = CleanArgs(inputArgs);
        List<DataObjectBase> recs = new List<DataObjectBase>();
        PatientDAO ptDao = new PatientDAO(GetConfiguration());
        DateTime dateRange;
        var wasOk = sqlHelper.WasDateTimeArgs( args, out dateRange);
        if (!wasOk) dateRange = dateRange.AddDays(-30);
        int minval, maxval;
        if (sqlHelper.WasMinMaxArgs(args, out minval, out maxval))
        {
          recs.AddRange(sqlHelper.GetDataObjects<Common.Data.Patient>(
            GetDentrixDbConnection, ptDao, args));
        }
        else
        {
          recs.AddRange(ptDao.ReadAllObjects(accessor, dateRange));
        }
        foreach (var result in recs)
        {
          result.PracticeID = 1;
        }

        replyItem.Count = recs.Count;
        replyItem.Error = "OK";
        replyItem.Results = recs.ToJson();

      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to read patient data from Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to read patient data from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read patient data from Dentrix: {ex.Message}";
      }

      return replyItem.ToJson();
    }

    /// <summary>
    /// Gets the providers
    /// </summary>
    /// <param name="inputArgs">input string indicating "days": [integer] number of days to go back 
    /// or
    /// three comma separated ID numbers representing (appointmentId, personId, sequence) for paging
    /// or empty value for all appointments</param>
    /// <returns>
    /// list of <see cref="Provider"/> json objects
    /// </returns>
    public string GetProviders(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();

      try
      {
        string args = CleanArgs(inputArgs);
        ProviderDAO provDao = new ProviderDAO(GetConfiguration());
        List<DataObjectBase> recs = new List<DataObjectBase>();
        DateTime dateRange;
        var wasOk = sqlHelper.WasDateTimeArgs( args, out dateRange);
        if (!wasOk) dateRange = dateRange.AddDays(-30);
        int minval, maxval;
        if (sqlHelper.WasMinMaxArgs(args, out minval, out maxval))
        {
          recs.AddRange(sqlHelper.GetDataObjects<Common.Data.Provider>(
            GetDentrixDbConnection, provDao, args));
        }
        else
        {
          recs.AddRange(provDao.ReadAllObjects(accessor,dateRange));
        }
        foreach (var result in recs)
        {
          result.PracticeID = 1;
        }

        replyItem.Count = recs.Count;
        replyItem.Error = "OK";
        replyItem.Results = recs.ToJson();

      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to read provider data from Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to read provider data from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read provider data from Dentrix: {ex.Message}";
      }

      return replyItem.ToJson();
    }

    /// <summary>
    /// Gets the staff
    /// </summary>
    /// <param name="inputArgs">input string indicating "days": [integer] number of days to go back 
    /// or
    /// three comma separated ID numbers representing (appointmentId, personId, sequence) for paging
    /// or empty value for all appointments</param>
    /// <returns>
    /// list of <see cref="Provider"/> json objects
    /// </returns>
    public string GetStaff(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();

      try
      {
        string args = CleanArgs(inputArgs);
        StaffDao staffDao = new StaffDao(GetConfiguration());
        List<DataObjectBase> recs = new List<DataObjectBase>();
        DateTime dateRange;
        var wasOk = sqlHelper.WasDateTimeArgs( args, out dateRange);
        if (!wasOk) dateRange = dateRange.AddDays(-30);
        int minval, maxval;
        if (sqlHelper.WasMinMaxArgs(args, out minval, out maxval))
        {
          recs.AddRange(sqlHelper.GetDataObjects<Common.Data.Provider>(
            GetDentrixDbConnection, staffDao, args));
        }
        else
        {
          recs.AddRange(staffDao.ReadAllObjects(accessor,dateRange));
        }
        foreach (var result in recs)
        {
          result.PracticeID = 1;
        }

        replyItem.Count = recs.Count;
        replyItem.Error = "OK";
        replyItem.Results = recs.ToJson();

      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to read provider data from Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to read provider data from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read provider data from Dentrix: {ex.Message}";
      }

      return replyItem.ToJson();
    }

    /// <summary>
    /// Gets the operatories
    /// </summary>
    /// <param name="inputArgs">input string indicating "days": [integer] number of days to go back 
    /// or
    /// three comma separated ID numbers representing (appointmentId, personId, sequence) for paging
    /// or empty value for all appointments</param>
    /// <returns>
    /// list of <see cref="Room"/> json objects
    /// </returns>
    public string GetRooms(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();

      try
      {
        string args = CleanArgs(inputArgs);
        OperatoryDAO opDao = new OperatoryDAO(GetConfiguration());
        List<DataObjectBase> recs = new List<DataObjectBase>();
        DateTime dateRange;
        var wasOk = sqlHelper.WasDateTimeArgs( args, out dateRange);
        if (!wasOk) dateRange = dateRange.AddDays(-30);
        int minval, maxval;
        if (sqlHelper.WasMinMaxArgs(args, out minval, out maxval))
        {
          recs.AddRange(sqlHelper.GetDataObjects<Common.Data.Room>(
            GetDentrixDbConnection, opDao, args));
        }
        else
        {
          recs.AddRange(opDao.ReadAllObjects(accessor, dateRange));
        }
        foreach (var result in recs)
        {
          result.PracticeID = 1;
        }

        replyItem.Count = recs.Count;
        replyItem.Error = "OK";
        replyItem.Results = recs.ToJson();

      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to read room data from Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to read room data from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read room data from Dentrix: {ex.Message}";
      }

      return replyItem.ToJson();
    }

    /// <summary>
    /// Gets the services/procedure codes
    /// </summary>
    /// <param name="inputArgs">input string indicating "days": [integer] number of days to go back 
    /// or
    /// three comma separated ID numbers representing (appointmentId, personId, sequence) for paging
    /// or empty value for all appointments</param>
    /// <returns>
    /// list of <see cref="DentrixProcedureCode"/> json objects
    /// </returns>
    public string GetServices(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();

      try
      {
        ProcedureCodeDao procCodeDao = new ProcedureCodeDao(GetConfiguration());
        List<DentrixProcedureCode> recs = procCodeDao.ReadAllObjects(accessor, new DateTime(1900, 1, 1));

        foreach (var rec in recs)
          rec.PracticeID = 1;

        replyItem.Count = recs.Count;
        replyItem.Error = "OK";
        replyItem.Results = recs.ToJson();

      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to read service data from Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to read service data from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read service data from Dentrix: {ex.Message}";
      }

      return replyItem.ToJson();
    }

    /// <summary>
    /// Gets the transaction/procedures
    /// </summary>
    /// <param name="inputArgs">input string indicating "days": [integer] number of days to go back 
    /// or
    /// three comma separated ID numbers representing (appointmentId, personId, sequence) for paging
    /// or empty value for all appointments</param>
    /// <returns>
    /// list of <see cref="Transaction"/> json objects
    /// </returns>
    public string GetTransactions(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();

      try
      {
        string args = CleanArgs(inputArgs);
        ProcedureDAO procDao = new ProcedureDAO(GetConfiguration());
        List<DataObjectBase> recs = new List<DataObjectBase>();
        DateTime dateRange;
        var wasOk = sqlHelper.WasDateTimeArgs( args, out dateRange);
        if (!wasOk) dateRange = dateRange.AddDays(-30);
        int minval, maxval;
        if (sqlHelper.WasMinMaxArgs(args, out minval, out maxval))
        {
          recs.AddRange(sqlHelper.GetDataObjects<Common.Data.Transaction>(
            GetDentrixDbConnection, procDao, args));
        }
        else
        {
          recs.AddRange(procDao.ReadAllObjects(accessor,dateRange));
        }
        foreach (var result in recs)
        {
          result.PracticeID = 1;
        }

        replyItem.Count = recs.Count;
        replyItem.Error = "OK";
        replyItem.Results = recs.ToJson();

      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to read transaction data from Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to read transaction data from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read transaction data from Dentrix: {ex.Message}";
      }

      return replyItem.ToJson();
    }

    /// <summary>
    /// Gets the patient payments
    /// </summary>
    /// <param name="inputArgs">input string indicating "days": [integer] number of days to go back 
    /// or
    /// three comma separated ID numbers representing (appointmentId, personId, sequence) for paging
    /// or empty value for all appointments</param>
    /// <returns>
    /// list of <see cref="PatientPayment"/> json objects
    /// </returns>
    public string GetPatientPayments(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();
      try
      {
        string args = CleanArgs(inputArgs);
        PatientPaymentDao payDao = new PatientPaymentDao(GetConfiguration());
        List<DataObjectBase> recs = new List<DataObjectBase>();
        DateTime dateRange;
        var wasOk = sqlHelper.WasDateTimeArgs( args, out dateRange);
        if (!wasOk) dateRange = dateRange.AddDays(-30);
        int minval, maxval;
        if (sqlHelper.WasMinMaxArgs(args, out minval, out maxval))
        {
          recs.AddRange(sqlHelper.GetDataObjects<Common.Data.PatientPayment>(
            GetDentrixDbConnection, payDao, args));
        }
        else
        {
          recs.AddRange(payDao.ReadAllObjects(accessor,dateRange));
        }
        foreach (var result in recs)
        {
          result.PracticeID = 1;
        }

        replyItem.Count = recs.Count;
        replyItem.Error = "OK";
        replyItem.Results = recs.ToJson();
      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to read payment data from Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to read payment data from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read payment data from Dentrix: {ex.Message}";
      }

      return replyItem.ToJson();
    }

    /// <summary>
    /// Gets the patient charges
    /// </summary>
    /// <param name="inputArgs">input string indicating "days": [integer] number of days to go back 
    /// or
    /// three comma separated ID numbers representing (appointmentId, personId, sequence) for paging
    /// or empty value for all appointments</param>
    /// <returns>
    /// list of <see cref="Charge"/> json objects
    /// </returns>
    public string GetPatientCharges(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();

      try
      {
        string args = CleanArgs(inputArgs);
        ChargeDao chrgDao = new ChargeDao(GetConfiguration());
        List<DataObjectBase> recs = new List<DataObjectBase>();
        DateTime dateRange;
        var wasOk = sqlHelper.WasDateTimeArgs( args, out dateRange);
        if (!wasOk) dateRange = dateRange.AddDays(-30);
        int minval, maxval;
        if (sqlHelper.WasMinMaxArgs(args, out minval, out maxval))
        {
          recs.AddRange(sqlHelper.GetDataObjects<Common.Data.Charge>(
            GetDentrixDbConnection, chrgDao, args));
        }
        else
        {
          recs.AddRange(chrgDao.ReadAllObjects(accessor,dateRange));
        }
        foreach (var result in recs)
        {
          result.PracticeID = 1;
        }

        replyItem.Count = recs.Count;
        replyItem.Error = "OK";
        replyItem.Results = recs.ToJson();

      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to read charge data from Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to read charge data from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read charge data from Dentrix: {ex.Message}";
      }

      return replyItem.ToJson();
    }

    /// <summary>
    /// Gets the account aging
    /// </summary>
    /// <param name="inputArgs">input string indicating "days": [integer] number of days to go back 
    /// or
    /// three comma separated ID numbers representing (appointmentId, personId, sequence) for paging
    /// or empty value for all appointments</param>
    /// <returns>
    /// list of <see cref="AccountAging"/> json objects
    /// </returns>
    public string GetAccountAging(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();

      try
      {
        string args = CleanArgs(inputArgs);
        List<DataObjectBase> recs = new List<DataObjectBase>();
        AccountAgingDao agingDao = new AccountAgingDao(GetConfiguration());
        DateTime dateRange;
        var wasOk = sqlHelper.WasDateTimeArgs( args, out dateRange);
        if (!wasOk) dateRange = dateRange.AddDays(-30);
        int minval, maxval;
        if (sqlHelper.WasMinMaxArgs(args, out minval, out maxval))
        {
          recs.AddRange(sqlHelper.GetDataObjects<Common.Data.AccountAging>(
            GetDentrixDbConnection, agingDao, args));
        }
        else
        {
          recs.AddRange(agingDao.ReadAllObjects(accessor,dateRange));
        }
        foreach (var result in recs)
        {
          result.PracticeID = 1;
        }

        replyItem.Count = recs.Count;
        replyItem.Error = "OK";
        replyItem.Results = recs.ToJson();

      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to read account aging data from Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to read account aging data from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read account aging data from Dentrix: {ex.Message}";
      }

      return replyItem.ToJson();
    }

    /// <summary>
    /// Gets the insurance payments
    /// </summary>
    /// <param name="inputArgs">input string indicating "days": [integer] number of days to go back 
    /// or
    /// three comma separated ID numbers representing (appointmentId, personId, sequence) for paging
    /// or empty value for all appointments</param>
    /// <returns>
    /// list of <see cref="InsurancePayment"/> json objects
    /// </returns>
    public string GetInsurancePayments(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();

      try
      {
        string args = CleanArgs(inputArgs);
        InsurancePaymentDao insPayDao = new InsurancePaymentDao(GetConfiguration());
        List<DataObjectBase> recs = new List<DataObjectBase>();
        DateTime dateRange;
        var wasOk = sqlHelper.WasDateTimeArgs( args, out dateRange);
        if (!wasOk) dateRange = dateRange.AddDays(-30);
        int minval, maxval;
        if (sqlHelper.WasMinMaxArgs(args, out minval, out maxval))
        {
          recs.AddRange(sqlHelper.GetDataObjects<Common.Data.InsurancePayment>(
            GetDentrixDbConnection, insPayDao, args));
        }
        else
        {
          recs.AddRange(insPayDao.ReadAllObjects(accessor,dateRange));
        }
        foreach (var result in recs)
        {
          result.PracticeID = 1;
        }

        replyItem.Count = recs.Count;
        replyItem.Error = "OK";
        replyItem.Results = recs.ToJson();

      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to read insurance payment data from Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to read insurance payment data from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read insurance payment data from Dentrix: {ex.Message}";
      }

      return replyItem.ToJson();
    }

    /// <summary>
    /// Saves the appointments to Dentrix.
    /// </summary>
    /// <param name="inputArgs">JSON appointment object to save to Dentrix</param>
    /// <returns></returns>
    public string SaveAppointments(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse(){Error = "Invalid Input json"};

      try
      {
        if (inputArgs != null)
        {
          AppointmentDAO apptDao = new AppointmentDAO(sqlHelper, GetConfiguration());
          AppointmentDTO apptToSave = inputArgs.FromJson<AppointmentDTO>();
          if (apptToSave != null)
          {
            string error;
            if (!apptDao.WriteData(GetDentrixDbConnection(), apptToSave, out error))
            {
              replyItem.Error = error;
              return replyItem.ToJson();
            }

            replyItem.Count = 1;
            replyItem.Results = apptToSave.ToJson();
            replyItem.Error = "OK";
          }
        }

      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to save appointment data to Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to save appointment data to Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to save appointment data to Dentrix: {ex.Message}";
      }

      return replyItem.ToJson();
    }

    public string SavePatients(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();

      try
      {
        PatientDTO patToSave = inputArgs.FromJson<PatientDTO>();
        PatientDAO ptDao = new PatientDAO(GetConfiguration());

        string error;
        if (!ptDao.WriteData(GetDentrixDbConnection(), patToSave, out error))
        {
          replyItem.Error = error;
          return replyItem.ToJson();
        }


        replyItem.Results = patToSave.ToJson();
        replyItem.Error = "OK";

      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to save patient data to Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to save patient data to Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to save patient data to Dentrix: {ex.Message}";
      }

      return replyItem.ToJson();
    }

    public string GetInsurance(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();

      try
      {
        string args = CleanArgs(inputArgs);
        List<DataObjectBase> results = sqlHelper.GetDataObjects<Common.Data.InsuranceCarrier>(GetDentrixDbConnection, new InsuranceDao(), args);
        foreach (var result in results)
        {
          result.PracticeID = 1;
        }

        replyItem.Count = results.Count;
        replyItem.Error = "OK";
        replyItem.Results = results.ToJson();

      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to read insurance payment data from Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to read insurance payment data from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read insurance data from Dentrix with args: {inputArgs} : {ex.Message}";
      }

      return replyItem.ToJson();
    }

    public string GetInsured(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();
      try
      {
        string args = CleanArgs(inputArgs);
        List<DataObjectBase> results = sqlHelper.GetDataObjects<Common.Data.InsuranceLink>(GetDentrixDbConnection, new InsuranceLinkDao(), args);
        List<DataObjectBase> insuredResults = new List<DataObjectBase>();
        
        foreach (Common.Data.InsuranceLink insured in results.Cast<Common.Data.InsuranceLink>().Where(i=> i.SubscriberPatId == i.FirstInsuredPatientId))
        {
          foreach (var subscriber in results.Cast<Common.Data.InsuranceLink>().Where(i=>i.InsuredId == insured.InsuredId))
          {
            if (subscriber == insured) continue;
            insured.InsuredMembers.AddRange(subscriber.InsuredMembers);
          }
          insuredResults.Add(insured);
        }
    

        replyItem.Count = insuredResults.Count;
        replyItem.Results = insuredResults.ToJson();
        replyItem.Error = "OK";

      }
      catch (Exception ex)
      {
        string inner = ex.InnerException==null ? string.Empty : $"Inner Exception: {ex.InnerException}";
        replyItem.Error = $"Exception encountered executing GetInsured with args: {inputArgs} : {ex.Message} {inner}{Environment.NewLine}{ex.StackTrace}".Trim();
        Logger.Log(logger, replyItem.Error, Logger.ELogLevel.Error);
      }

      return replyItem.ToJson();
    }

    public string GetPatientAdjustments(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();

      try
      {
        string args = CleanArgs(inputArgs);
        AdjustmentDao adjDao = new AdjustmentDao(GetConfiguration());
        List<DataObjectBase> recs = new List<DataObjectBase>();
        DateTime dateRange;
        var wasOk = sqlHelper.WasDateTimeArgs( args, out dateRange);
        if (!wasOk) dateRange = dateRange.AddDays(-30);
        int minval, maxval;
        if (sqlHelper.WasMinMaxArgs(args, out minval, out maxval))
        {
          recs.AddRange(sqlHelper.GetDataObjects<Common.Data.Adjustment>(
            GetDentrixDbConnection, adjDao, args));
        }
        else
        {
          recs.AddRange(adjDao.ReadAllObjects(accessor,dateRange));
        }
        foreach (var result in recs)
        {
          result.PracticeID = 1;
        }

        replyItem.Count = recs.Count;
        replyItem.Error = "OK";
        replyItem.Results = recs.ToJson();

      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to read adjustment data from Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to read adjustment data from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read adjustment from Dentrix with args: {inputArgs} : {ex.Message}";
      }

      return replyItem.ToJson();
    }

    public string GetClinicalNotes(string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();
      try
      {
        string args = CleanArgs(inputArgs);
        List<DataObjectBase> results = sqlHelper.GetDataObjects<Common.Data.InsuranceLink>(GetDentrixDbConnection, new ClinicalNoteDao(), args);
        foreach (var result in results)
        {
          result.PracticeID = 1;
        }

        replyItem.Count = results.Count;
        replyItem.Error = "OK";
        replyItem.Results = results.ToJson();
      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to read clinical note data from Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to read clinical note data from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read clinical note data from Dentrix with args: {inputArgs} : {ex.Message}";
      }

      return replyItem.ToJson();
    }
    /// <summary>Gets the practice schedule data</summary>
    /// <param name="inputArgs">
    /// input string indicating "days": [integer] number of days to go back 
    /// or
    /// three comma separated ID numbers representing (appointmentId, personId, sequence) for paging
    /// or empty value for all appointments
    /// </param>
    /// <returns>list of <see cref="ScheduleData"/> json objects</returns>
    public string GetPracticeSchedule(string inputArgs)
    {
      return GetScheduleData(EScheduleType.Practice, inputArgs);
    }

    /// <summary>Gets the provider schedule data</summary>
    /// <param name="inputArgs">
    /// input string indicating "days": [integer] number of days to go back 
    /// or
    /// three comma separated ID numbers representing (appointmentId, personId, sequence) for paging
    /// or empty value for all appointments
    /// </param>
    /// <returns>list of <see cref="ScheduleData"/> json objects</returns>
    public string GetProviderSchedule(string inputArgs)
    {
      return GetScheduleData(EScheduleType.Provider, inputArgs);
    }

    /// <summary>Gets the operatory schedule data</summary>
    /// <param name="inputArgs">
    /// input string indicating "days": [integer] number of days to go back 
    /// or
    /// three comma separated ID numbers representing (appointmentId, personId, sequence) for paging
    /// or empty value for all appointments
    /// </param>
    /// <returns>list of <see cref="ScheduleData"/> json objects</returns>
    public string GetRoomSchedule(string inputArgs)
    {
      return GetScheduleData(EScheduleType.Room, inputArgs);
    }

    private string GetScheduleData(EScheduleType type, string inputArgs)
    {
      ApiResponse replyItem = new ApiResponse();
      try
      {
        string args = CleanArgs(inputArgs);
        List<DataObjectBase> recs = new List<DataObjectBase>();

        List<DataObjectBase> resources = new List<DataObjectBase>();
        ResourceDataConverter dataConverter = CreateConverter(type);
        DentrixResourceScheduleHelper schedHelper = new DentrixResourceScheduleHelper(type, dataConverter);

        if (args == "1;1001")
        {
          //Handle the all case
          using (IDbConnection conn = GetDentrixDbConnection())
          {
            conn.Open();
            sqlHelper.ExecuteSelect<DentrixResourceSchedule>(schedHelper, resources, null, schedHelper.GetAllRecordsQuery(), conn);
          }
        }
        else
        {
          resources.AddRange(sqlHelper.GetDataObjects<DentrixResourceSchedule>(
            GetDentrixDbConnection, schedHelper, args));
        }

        for (int i = resources.Count-1; i >=0; i--)
        {
          var schedule = resources[i] as DentrixResourceSchedule;
          if (schedule != null && schedule.Date != DateTime.MinValue && schedule.Date < ResourceDataConverter.EpochDate)
          {
            resources.RemoveAt(i);
          } 
        }

        ResourceScheduleDao schedDao = new ResourceScheduleDao(type, false, dataConverter);
        ResourceScheduleDao defaultDao = new ResourceScheduleDao(type, true, dataConverter); 

        foreach (var dataObject in resources)
        {
          var resourceDao = ((DentrixResourceSchedule)dataObject).Date == DateTime.MinValue ? defaultDao : schedDao;
          resourceDao.ResourceId = ((DentrixResourceSchedule) dataObject).ResourceId;
          recs.AddRange(sqlHelper.GetDataObjects<Common.Data.ScheduleData>(
            GetDentrixDbConnection, resourceDao, ((DentrixResourceSchedule)dataObject).Date.ToString("o")));
        }
        for (int i = recs.Count-1; i >=0; i--)
        {
          var rec = recs[i];
          rec.PracticeID = 1;

          DentrixDefaultScheduleRecord defaultSchedRecord = rec as DentrixDefaultScheduleRecord;
          if(defaultSchedRecord !=null)
          {
            recs.RemoveAt(i);
            recs.AddRange(defaultSchedRecord.Expand(type, dataConverter));
          }
        }
        replyItem.Count = recs.Count;
        replyItem.Error = "OK";
        replyItem.Results = recs.ToJson();

      }
      catch (Exception ex)
      {
        Logger.Log(logger, $"Failed to read {type} Schedule data from Dentrix: {ex.Message}", Logger.ELogLevel.Error);
        Logger.Log(logger, $"Failed to read {type} Schedule  data from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Fatal);
        replyItem.Error = $"Failed to read {type} Schedule data from Dentrix with args: {inputArgs} : {ex.Message}";
      }

      return replyItem.ToJson();
    }

    private Dictionary<EScheduleType, Tuple<ResourceDataConverter, DateTime> > converterDictionary = new Dictionary<EScheduleType, Tuple<ResourceDataConverter, DateTime>>();
    /// <summary>
    /// Creates the converter for the given type - which is 
    /// cached for 30 minutes
    /// </summary>
    /// <param name="type">type of resource provider or room</param>
    /// <returns></returns>
    private ResourceDataConverter CreateConverter(EScheduleType type)
    {
      ResourceDataConverter converter=null;
      if (converterDictionary.ContainsKey(type))
      {
        if ((DateTime.Now - converterDictionary[type].Item2).TotalMinutes < 30)
          converter = converterDictionary[type].Item1;
      }

      if (converter == null)
      {
        Dictionary<string, int> lookupDict = new Dictionary<string, int>();
        if (type == EScheduleType.Provider)
        {
          var provDao = new ProviderDAO(GetConfiguration());
          List<Common.Data.Provider> providers = provDao.ReadAllObjects(accessor, DateTime.MinValue);
          foreach (Common.Data.Provider provider in providers)
          {
            lookupDict.Add(provider.ProviderID, provider.IdNumber);
          }
        }
        else if (type == EScheduleType.Room)
        {
          var opDao = new OperatoryDAO(GetConfiguration());
          List<Common.Data.Room> ops = opDao.ReadAllObjects(accessor, DateTime.MinValue);
          foreach (Common.Data.Room op in ops)
          {
            lookupDict.Add(op.RoomId, op.IdNumber);
          }
        }

        converter = new ResourceDataConverter(lookupDict);
        converterDictionary[type] = new Tuple<ResourceDataConverter, DateTime>(converter, DateTime.Now);
      }

      return converter;
    }

    /// <summary>
    /// Gets the plugin attributes list.
    /// </summary>
    /// <returns></returns>
    public string GetPluginAttributes()
    {
      Dictionary<string, string> attribs = new Dictionary<string, string>()
      {
        {"ModifiedTimeStampSupport",true.ToString()},
        {"SavePatientSupport",true.ToString()},
        {"AppointmentWrite",true.ToString()},
      };
      ApiResponse response = new ApiResponse() {Error = "OK", Results = attribs.ToJson()};
      return response.ToJson();
    }

    #endregion

  }
}
