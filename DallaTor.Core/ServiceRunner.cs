/*
 * Runs a periodic sync service: it loads a practice-management plugin assembly named in a settings
 * file, pulls records type by type through that plugin, skips records whose SHA-512 hash matches
 * the one stored locally, and queues the rest on one reusable BatchSync uploader per data type.
 * The constructor finds the settings file and loads the plugin. ProcessArguments handles the
 * activation and run-now command-line modes. Start arms a 5-second startup timer for the first
 * pass, and after that a one-shot main timer re-arms itself at the end of each pass. Each pass
 * first reconciles last-sync dates with the server, then applies pending server patient updates,
 * then syncs each data type. The State flag, the static configuration and the batchers dictionary
 * are shared across these steps, and a batcher's Done event releases the next pass for that type.
 */
using DallaTor.Common;
using DallaTor.Common.Data;
using DallaTor.Common.DTO;
using DallaTor.Common.Enums;
using DallaTor.Common.Helpers;
using DallaTor.Common.Interfaces;
using DallaTor.Common.Services;
using DallaTor.Common.SyncHelper;
using DallaTor.Common.SyncHelper.WebResults;
using DallaTor.Data;
using DallaTor.Data.Objects;
using DallaTor.Logging;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Timer = System.Timers.Timer;

namespace DallaTor.Core
{
    public class ServiceRunner
    {
        /// <summary>
        /// Logger handle shared by almost every Log call in this class, including the static ones.
        /// </summary>
        private static readonly object _log = Logger.GetLogger(typeof(ServiceRunner));
        /// <summary>
        /// Shared generator that supplies the random pause before each page request in
        /// DoFullTableSync.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Main sync timer. It has AutoReset off, so it fires once and Timer_Elapsed starts it
        /// again only after a pass has finished.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// One-shot timer that runs the first pass 5 seconds after Start instead of waiting a full
        /// interval.
        /// </summary>
        private Timer startupTimer;
        /// <summary>
        /// Stop sets this to Aborting. DoSync checks it between data types and Timer_Elapsed checks
        /// it before re-arming.
        /// </summary>
        private ESyncState State;
        #region Loaded Plugin Files
        /// <summary>
        /// Cached loader. Many members read this field directly rather than the GetConfiguration
        /// property, so they rely on the constructor having already triggered the load through
        /// PluginFilePath, which goes through PluginName and then GetConfiguration.
        /// </summary>
        private static ConfigurationLoader configuration = null;
        /// <summary>
        /// Full path of the first settings file found. It stays null until a scan succeeds, so a
        /// failed scan is repeated on the next access.
        /// </summary>
        private static string settingsString = null;
        /// <summary>
        /// Single SHA-512 instance reused by CalculateObjectHash for every record hash.
        /// </summary>
        private static SHA512 hasher = SHA512.Create();
        /// <summary>
        /// One BatchSync per data type, created on first use by BuildBatcher and kept for the life
        /// of the runner so that its Finished flag can gate the next pass.
        /// </summary>
        Dictionary<EDataTypes, BatchSync> batchers;

        private static String AppPath
        {
            // Path of the running executable. Its directory is where both the settings file and
            // the plugin DLL are looked up.
            get { return System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName; }
        }
        /// <summary>
        /// Set once by the constructor from PluginFilePath.
        /// </summary>
        private static Assembly pluginAssembly
        {
            get;
            set;
        }

        /// <summary>
        /// Every plugin call in this class goes through this wrapper. It is null until the
        /// constructor finds the plugin type.
        /// </summary>
        private IPluginWrapper pluginWrapper
        {
            get;
            set;
        }
        #endregion    

        #region Configuration Resolvers

        /// <summary>
        /// Created on first use by whichever of DownloadSyncDates, ProcessServerRequest or
        /// HandleServerResponse runs first, and then shared by all three.
        /// </summary>
        private DataPuller _dataPuller;

        private static IConfigurationLoader GetConfiguration
        {
            get
            {
                // Opens the settings file as a mapped exe configuration only once. Reading
                // SettingsFile can throw when no matching file exists, in which case nothing is
                // cached.
                if (configuration == null)
                {
                    configuration = new ConfigurationLoader(ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap() { ExeConfigFilename = SettingsFile }, ConfigurationUserLevel.None));
                }
                return configuration;
            }
        }

        private static String PluginName
        {
            // The same setting names both the DLL file and the type inside it that is searched for
            // by name.
            get { return GetConfiguration.GetSetting("Plugin"); }
        }

        private static String PluginFile
        {
            // For example, a Plugin setting of Foo gives the file name DallaTor.Api.Foo.dll.
            get { return string.Format("DallaTor.Api.{0}.dll", PluginName); }
        }

        private static String PluginFilePath
        {
            // The plugin must sit beside the executable, for example C:\App\DallaTor.Api.Foo.dll
            // when the executable runs from C:\App.
            get { return Path.Combine(Path.GetDirectoryName(AppPath), PluginFile); }
        }

        private static string SettingsFile
        {
            get
            {
                if (settingsString == null)
                {
                    // Lists only the executable's own directory, not subdirectories. The first
                    // matching name in the enumeration wins.
                    var files = Directory.GetFiles(Path.GetDirectoryName(AppPath));
                    foreach (var item in files)
                    {
                        var fileName = Path.GetFileName(item);
                        // Matches names that start with "settings" and end in "xml", ignoring
                        // case. For example, settings.xml and Settings.Site.xml match, while
                        // mysettings.xml does not.
                        if (Regex.IsMatch(fileName, @"^(settings.*?.xml)$", RegexOptions.IgnoreCase))
                        {
                            settingsString = item;
                            break;
                        }
                    }
                    // No match leaves settingsString null and throws, so GetConfiguration and
                    // everything that depends on it fails.
                    if (string.IsNullOrWhiteSpace(settingsString))
                    {
                        throw new InvalidOperationException(String.Format("Could not locate settings file in required path: {0}", Path.GetDirectoryName(AppPath)));
                    }
                    // Logged only on the first successful scan, because later calls return the
                    // cached path.
                    Logger.Log(_log, string.Format("Settings File:{0}", settingsString), Logger.ELogLevel.Debug);
                }
                return settingsString;
            }
        } 
        #endregion

        #region Service Methods
        public ServiceRunner()
            : base()
        {
            // Fresh dictionary per runner, so batchers are never shared between instances even
            // though the configuration and plugin assembly are static.
            batchers = new Dictionary<EDataTypes, BatchSync>();
            State = ESyncState.Stopped;
            pluginWrapper = null;
            Logger.Log(_log, "Service Runner Starting...", Logger.ELogLevel.Info);

            // Evaluating PluginFilePath here is the first use of the settings, so a missing
            // settings file surfaces as the InvalidOperationException from SettingsFile before
            // this check runs.
            if (!File.Exists(PluginFilePath))
            {
                throw new FileNotFoundException(String.Format("Plugin Cannot be located: {0}", PluginFilePath));
            }
            pluginAssembly = Assembly.LoadFile(PluginFilePath);

            if (pluginAssembly == null)
            {
                Logger.Log(_log, string.Format("Unable to load the plugin: {0}", PluginName), Logger.ELogLevel.Info);
                throw new FileLoadException(String.Format("Unable to load the plugin: {0}", PluginName));
            }
            Logger.Log(_log, "Assembly Loaded Succesfully", Logger.ELogLevel.Info);

            Type pluginType = null;
            // GetTypes loads every type in the assembly, so a plugin whose dependencies are
            // missing fails here with a ReflectionTypeLoadException.
            var types = pluginAssembly.GetTypes();
            foreach (var t in types)
            {
                // Compares only the simple type name, ignoring case and namespace, and takes the
                // first match. For example, a setting of foo selects a type named Foo.
                if (string.Compare(t.Name, PluginName, true) == 0)
                {
                    pluginType = t;
                    break;
                }
            }
            if (pluginType == null)
            {
                throw new TypeLoadException("Unable to find required plugin type");
            }

            // The wrapper constructs the plugin instance here, so every later wrapper call in this
            // class works against an already constructed plugin.
            pluginWrapper = new PluginExecutionWrapper(pluginType);
            pluginWrapper.Construct();
        }

		/// <summary>
		/// Looks up the installed Windows service by its exact hard-coded name and asks the service
		/// controller to start it. Nothing happens when it is not installed, and any failure, such
		/// as the service already running, is only logged.
		/// </summary>
		public static void StartService()
		{
			try
			{
				var services = ServiceController.GetServices();
				var ctrl = services.Where(p => p.ServiceName == "DallaTorService").FirstOrDefault();
				if (ctrl != null)
				{
					ctrl.Start();
				}
			}
			catch (Exception e)
			{
				Logger.Log(_log, string.Format("Failed to start the DallaTor Service: {0}", e.Message), Logger.ELogLevel.Error);
			}
		}

		/// <summary>
		/// Returns a process exit code: 0 for success or no action, -1 when activation fails, -2
		/// when practice data cannot be read, -3 when clinic mapping fails, or the plugin's own
		/// non-zero activation code.
		/// </summary>
		public Int32 ProcessArguments(String[] args)
        {
            if (args != null && args.Length > 0)
            {
                // Joins the arguments with single spaces. Aggregate needs a non-empty array, which
                // the length check above guarantees.
                Logger.Log(_log, string.Format("Processing Arguments: {0}", args.Aggregate((i, j) => i + " " + j)), Logger.ELogLevel.Debug);
                // "-u" is tested first and anywhere in the list, so it wins over any other flag
                // passed with it.
                if (args.Contains("-u"))
                {
                    return 0;
                }

                else if (args.Length == 1 && args.Contains("-a"))
                {
                    //setup the activation call.
                    var resp = pluginWrapper.Activate();
                    #region Check Response and Map Clinic ids
                    // A null response skips the whole block and returns -1. The Error text is
                    // logged at Info level even when activation succeeds.
                    if (resp != null)
                    {
                        Int32 result = -1;
                        Logger.Log(_log, resp.Error, Logger.ELogLevel.Info);
                        // Results must hold an integer code where 0 means activated. Non-numeric
                        // text falls through to -1, and any other number is returned unchanged.
                        if (Int32.TryParse(resp.Results, out result))
                        {


                            if (result != 0) return result; // not valid
                            //attempt to get practices, and map connector ids to clinic ids.
                            var details = pluginWrapper.GetPracticeData(null);
                            if (details.WasSuccessful)
                            {
                                var ls = JsonHelper.FromJson<List<PracticeRecord>>(details.Results);
                                // An empty practice list throws instead of returning a code, so
                                // the caller sees an exception rather than an exit value.
                                if (ls.Count == 0)
                                {
                                    throw new InvalidOperationException("Unable to find configured clinics in the Integrated Practice Management System");
                                }
                                // Uses the static configuration field, which the constructor has
                                // already loaded.
                                LoginService mapSvc = new LoginService(configuration);
                                if (!mapSvc.MapConnectorIdsToClinics(ls))
                                {
                                    Logger.Log(_log, "Mapping result indicates failure occured.", Logger.ELogLevel.Error);
                                    return -3;
                                }
                                // The message box is shown only when a desktop user is present, so
                                // running as a service never blocks on it.
                                if (Environment.UserInteractive)
                                {
                                    MessageBox.Show("RecordLink integrations successfully registered with system");
                                }
                                return 0;
                            }
                            else
                            {
                                Logger.Log(_log, string.Format("Failed to retrieve practice details from PMS: {0}", details.Results), Logger.ELogLevel.Fatal);
                                return -2;
                            }
                        }

                    }
                    #endregion
                    return -1; //activation failed
                }

                else if (args.Contains("-now"))
                {
                    // Starts the timers and then waits on an event that is never signaled. This
                    // keeps the process alive while the timers run passes on thread-pool threads,
                    // so this branch never returns.
                    this.Start(null);
                    new AutoResetEvent(false).WaitOne();                    
                }
            }
            return 0;
        }

        public void Start(String[] args)
        {
            // Arguments are logged only when more than one is passed.
            if (args != null && args.Length > 1)
            {
                Logger.Log(_log, string.Format("Starting with arguments: {0}", args.Aggregate((i, j) => i + " " + j)), Logger.ELogLevel.Debug);

            }
            {
                InitTimer();
                // ClinicsRegistered comes from the loaded settings. Activation with -a is what
                // maps connector ids to clinics.
                if (!configuration.ClinicsRegistered)
                {
                    throw new InvalidOperationException("Clinic Id Setup Incomplete - Run again no args");
                }

				// Logs the main timer interval in milliseconds.
				Logger.Log(_log, string.Format("Dentrix Sync Client Started: {0}", timer.Interval), Logger.ELogLevel.Info);
			}
        }

        public void Stop(String[] args)
        {
            // A pass that is running finishes its current data type, then DoSync stops and
            // Timer_Elapsed does not re-arm the timer.
            State = ESyncState.Aborting;
            // Stopping the timer cancels a pending wait but does not interrupt a pass already in
            // progress.
            timer.Stop();
        }
        #endregion

        /// <summary>
        /// Lets code outside the class write to this class's log at Info level.
        /// </summary>
        public static void Log(string logText)
        {
            Logger.Log(_log, logText, Logger.ELogLevel.Info);
        }

        private void InitTimer()
        {
            // Default of 1,800,000 ms, which is 30 minutes, used when SyncInterval is missing or
            // blank.
            Int32 delay = 1800000;
            string delayString = null;

            if (configuration != null)
            {
                delayString = configuration.GetSetting("SyncInterval");
            }

            if (!String.IsNullOrWhiteSpace(delayString))
            {
                // SyncInterval is in milliseconds. A value that fails to parse makes TryParse set
                // delay to 0, which the floor below raises to 300,000. For example, "abc" becomes
                // 300,000 rather than the 30-minute default.
                Int32.TryParse(delayString, out delay);
            }
            // Floor of 5 minutes. For example, 600000 stays 10 minutes while 60000 is raised to
            // 300000.
            if (delay < 300000) delay = 300000; //at least 5 minutes

            Logger.Log(_log, String.Format("Initializing startup timer with interval of {0}ms", delay), Logger.ELogLevel.Info);

            // The main timer is configured here but not started. Timer_Elapsed starts it for the
            // first time at the end of the first pass.
            timer = new Timer();
            timer.AutoReset = false;
            timer.Interval = delay;
            timer.Elapsed += Timer_Elapsed;

            startupTimer = new Timer();
            startupTimer.AutoReset = false;
            startupTimer.Interval = 5000; //wait 5 seconds
            startupTimer.Elapsed += this.StartupTimer_Elapsed;
            startupTimer.Start();

            // State is Sleeping until the startup timer fires the first pass.
            State = ESyncState.Sleeping;
        }

        private void StartupTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping the one-shot timer explicitly ensures it cannot fire a second time.
            startupTimer.Stop();
            // Reuses the regular pass handler. The sender and event arguments are not read there,
            // so passing null is harmless.
            Timer_Elapsed(this.startupTimer, null);
        }

        /// <summary>
        /// Stops the timer before the pass and re-arms it afterwards, so passes never overlap and
        /// the interval counts from the end of a pass. For example, with a 30-minute interval and a
        /// 10-minute pass, passes start 40 minutes apart.
        /// </summary>
        void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Logger.Log(_log, "Timer Elapsed", Logger.ELogLevel.Debug);
            timer.Stop();
            try
            {
                State = ESyncState.Active;
                DoSync();

            }
            catch (Exception ex)
            {
                // Any exception from a pass is logged, and the timer is still re-armed unless a
                // stop was requested.
                Logger.Log(_log, String.Format("Error Syncing Data {0}", ex.Message), Logger.ELogLevel.Fatal);
                Logger.Log(_log, String.Format("Error Syncing {0}", ex.StackTrace), Logger.ELogLevel.Warn);
            }
            // Stop during the pass set Aborting, so the pass settles to Stopped and the timer is
            // left off.
            if (State == ESyncState.Aborting)
            {
                State = ESyncState.Stopped;
                return;
            }

            timer.Start();
            State = ESyncState.Sleeping;
        }

        /// <summary>
        /// Callback given to DataPuller.GetAllPending. Only PatientUpdateResponse is handled. Each
        /// patient is saved through the plugin and one result per patient is sent back to the
        /// server as a batch response.
        /// </summary>
        public void HandleServerResponse(WebUpdatesResponseBase response)
        {
            
            if (response is PatientUpdateResponse)
            {
                var updateResponse = new UpdateBatchResponseDTO();
                updateResponse.PMSConnectorId = response.ConnectorId;
                updateResponse.RequestID = response.RequestId;
                var patientResponse = response as PatientUpdateResponse;
                try
                {
                    // An exception ends the loop early, but results collected before it are still
                    // submitted below.
                    foreach (PatientDTO patient in patientResponse.Result)
                    {
                        var patResp = pluginWrapper.SavePatients(JsonHelper.ToJson(patient));
                        // The plugin reports success with the exact text "OK" in Error. On
                        // success, Results carries the saved patient as JSON, whose Identifier is
                        // the practice system's id.
                        if (patResp.Error == "OK")
                        {
                            var savedPatient = JsonHelper.FromJson<PatientDTO>(patResp.Results);
                            updateResponse.Result.Add(new UpdateResponseDTO() { IsSuccess = true, Message = patResp.Error, RL_ID = patient.rl_id, PMSId = savedPatient.Identifier });
                        }
                        else
                        {
                            // On failure, the incoming patient's own Identifier is reported,
                            // alongside the server's rl_id.
                            updateResponse.Result.Add(new UpdateResponseDTO() { IsSuccess = false, Message = patResp.Error, RL_ID = patient.rl_id, PMSId = patient.Identifier });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(String.Format("Failed to process Update Web Response({0} - {1}) result: {2} ", response.EndPointKey, response.RequestId, ex.Message), Logger.ELogLevel.Error);
                    Logger.Log(String.Format("{0}", ex.StackTrace), Logger.ELogLevel.Warn);
                }
                // Nothing is sent when no patient produced a result, for example when the list was
                // empty or the first save threw.
                if (updateResponse.Result.Count > 0)
                {
                    if (_dataPuller == null)
                    {
                        _dataPuller = new DataPuller(configuration);
                    }
                    _dataPuller.SubmitBatchResponse(typeof(PatientDTO), updateResponse);
                }
            }
        }

        /// <summary>
        /// Pulls every pending server request for patients and runs HandleServerResponse on each.
        /// Errors are logged, so the table sync that follows still runs.
        /// </summary>
        private void ProcessServerRequest()
        {
            Logger.Log(_log, "Processing server request messages", Logger.ELogLevel.Info);
            try
            {
                if (_dataPuller == null)
                {
                    _dataPuller = new DataPuller(configuration);
                }
                
                _dataPuller.GetAllPending<PatientUpdateResponse>(typeof(PatientDTO), new DataPuller.HandlePullResponse(HandleServerResponse));

            }
            catch(Exception ex)
            {
                Logger.Log(_log,String.Format("An exception occured pulling server patient request: {0}", ex.Message), Logger.ELogLevel.Error);
            }
        }

        /// <summary>
        /// Reconciles local last-sync dates with the server's. A server date earlier than the local
        /// one moves the local date back, and a later one is ignored. A missing server date clears
        /// the local one, which sends that type down the first-sync path in DoDataSync. A missing
        /// local date is left alone.
        /// </summary>
        private void DownloadSyncDates()
        {
            try
            {
                if (_dataPuller == null)
                {
                    _dataPuller = new DataPuller(configuration);
                }
                var result = _dataPuller.GetServerSideLastSyncDates();
                if (result != null)
                {
                    LocalDbManager localDbManager = new LocalDbManager();

                    foreach (var eType in result.Keys)
                    {
                        var local = localDbManager.GetLastSyncDate(eType);
                        var serverDate = result[eType];
                        if (serverDate.HasValue && local.HasValue)
                        {
                            // For example, local 10:00 and server 08:00 sets local to 08:00, while
                            // server 12:00 leaves local at 10:00.
                            if (result[eType].Value < local.Value)
                                localDbManager.SetLastSyncDate(eType, result[eType].Value);
                        }
                        else if (local.HasValue)
                        {
                            localDbManager.SetLastSyncDate(eType, null);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // A failure here only warns. The pass continues with the unreconciled local dates.
                Logger.Log(_log,String.Format("An exception occured pulling Server Sync Dates: {0}{1}{2}", e.Message , Environment.NewLine, e.StackTrace), Logger.ELogLevel.Warn);
            }
        }

        private void DoSync()
        {
	        // Dates are reconciled first so DoDataSync reads the adjusted values. Server patient
	        // updates run before any data is pulled from the plugin.
	        DownloadSyncDates();
	        if (this.pluginWrapper.SupportsPatientSave)
	        {
		        ProcessServerRequest();
	        }

	        // SyncDataTypes is a comma-separated list of integer enum values, such as "1,3".
	        // int.Parse accepts surrounding spaces but throws on any other text, which ends the
	        // pass.
	        var dataTypeString = configuration.GetSetting("SyncDataTypes");
	        if (string.IsNullOrWhiteSpace(dataTypeString))
	        {
		        // With no setting, every enum value except Invalid is synced in declaration order.
		        foreach (var e in Enum.GetValues(typeof(EDataTypes)))
		        {
			        var dtype = (EDataTypes)e;
			        if (dtype == EDataTypes.Invalid)
				        continue;
			        this.DoTableSync(dtype);
			        // Checked after each type, so a Stop request takes effect between types rather
			        // than inside one.
			        if (this.State == ESyncState.Aborting) return;
		        }
	        }
	        else
	        {
		        var ptypes = dataTypeString.Split(',');
		        foreach (var p in ptypes)
		        {
			        // Numbers that are not enum members are still cast, and DoTableSync then
			        // ignores them.
			        var dType = (EDataTypes) int.Parse(p);
			        if (dType == EDataTypes.Invalid)
				        continue;
			        this.DoTableSync(dType);
			        if (this.State == ESyncState.Aborting) break;
		        }
	        }
        }

        private void BuildBatcher(EDataTypes dataType)
        {
            // Creates the batcher and subscribes its events only once per type. Later passes reuse
            // it so its Finished flag carries over.
            if (!this.batchers.ContainsKey(dataType))
            {
                var batcher = new BatchSync(configuration, null);
                batcher.DataType = dataType;
                batcher.Done += this.BatchSync_Done;
                batcher.UploadComplete += this.BatchSync_UploadComplete;
                this.batchers.Add(dataType, batcher);
            }
        }
        private void DoTableSync(EDataTypes dataType)
        {
            // Only the listed types are synced. Invalid, other enum values and undefined numbers
            // fall to the default case and are ignored.
            switch (dataType)
            {
                case EDataTypes.Patient:
                case EDataTypes.ServicesComplete:
                case EDataTypes.Provider:
                case EDataTypes.Operatory:
                case EDataTypes.Appointment:
                case EDataTypes.Adjustments:
                case EDataTypes.ChargeRecords:
                case EDataTypes.AccountAging:
                case EDataTypes.Insurance:
                case EDataTypes.Insured:
                case EDataTypes.InsurancePayment:
                case EDataTypes.PatientPayment:
					case EDataTypes.Staff:
	                case EDataTypes.ClinicalNotes:
		                DoDataSync(dataType);
		                break;
	                default:
                    break;
            }

        }

        /// <summary>
        /// Syncs one data type. It waits for the batcher's previous run, records the start time,
        /// resends ids that failed earlier, then chooses between a modified-since pull, a plain
        /// pull and a full paged sync. In each case a delete check runs first when one is due.
        /// </summary>
        private void DoDataSync(EDataTypes dataType)
        {
	        if (dataType == EDataTypes.Invalid) return;
	        Logger.Log(_log, string.Format("Processing data for type[{0}]", dataType), Logger.ELogLevel.Info);

            this.BuildBatcher(dataType);

            BatchSync batcher = this.batchers[dataType];
            
            // Blocks without a timeout until BatchSync_Done has marked the previous run for this
            // type as finished.
            SpinWait.SpinUntil(() => batcher.Finished);
            Thread.Sleep(new Random().Next(5000)); // give the log writer time to flush to file on previous sync.

            try
            {

                DateTime current = DateTime.Now;
                // Paired with ActivateDoneEvents in the finally block, so done events stay
                // suspended for the whole gathering phase even when it throws.
                batcher.SuspendDoneEvents();
                //done event will set this time if all requests complete without error.
                batcher.StartTime = current;

                LocalDbManager localDbManager = new LocalDbManager();
                DateTime? lastSync = localDbManager.GetLastSyncDate(dataType);

                bool isNewDay = true;
                if (lastSync.HasValue)
                {
                    // A new day means the last sync was on an earlier calendar date. For example,
                    // last sync 23:50 and now 00:10 the next day gives true. The flag limits
                    // delete checks to the first pass of each day.
                    isNewDay = lastSync.Value.Date != current.Date;
                }
               
                 //There are several ranges of data that might have changed and we need to specifically
                 //get that information again since the value history is not tracked by the 
                 //PMS.  We'll make one batch request for these items.
                 foreach (var failedSyncId in localDbManager.GetFailedIdsForResync(dataType, false))
                 {
                     // Each failed id is fetched as a one-id range, so id 42 becomes "42;42".
                     var resp = this.GetDataByType(dataType, MakeRangeCommandForIndividual(failedSyncId));
                     ProcessResultByType(dataType, batcher, resp);
                 }

                // Plugins with automatic modified timestamps pull only what changed since the last
                // sync. With no last sync, they check deletions for ids synced in the past 30 days
                // and then run a full paged sync.
                if (this.pluginWrapper.AutoModifiedTimestampSupported)
                {
                    if (!lastSync.HasValue)
                    {
                        var retries = localDbManager.GetSyncedIds(dataType, current.AddDays(-30));
                        this.HandleDeleteCheck(dataType, batcher, localDbManager, retries);
                        this.DoFullTableSync(dataType, batcher);
                    }
                    else
                    {
                        ApiResponse response = null;
                        if (isNewDay)
                        {
                            List<int> idList = new List<int>();

                            //month or day post sunday
                            if (lastSync.Value.DayOfWeek == DayOfWeek.Sunday)
                            {
                                // For example, a last sync on a Sunday checks ids synced since now
                                // minus 30 days, while a last sync on any other day checks since
                                // now minus 2 days.
                                idList.AddRange(localDbManager.GetSyncedIds(dataType, current.AddDays(-30)));
                            }
                            else
                            {
                                idList.AddRange(localDbManager.GetSyncedIds(dataType, current.AddDays(-2)));
                            }
                            this.HandleDeleteCheck(dataType, batcher, localDbManager, idList);

                        }
                        // The since-time is passed as a round-trip ISO 8601 string.
                        response = this.GetDataByType(dataType, lastSync.Value.ToString("o"));
                        this.ProcessResultByType(dataType, batcher, response);
                    }
                }
                else
                {
                    bool forceFullSync = false;
                    // A full sync is forced with no last sync, with a last sync more than 30 days
                    // old, or with one more than 7 days old during hour 23 or hours 0 to 4. For
                    // example, a last sync 10 days ago forces a full sync at 23:30 but not at
                    // 14:00.
                    if (!lastSync.HasValue ||
                        lastSync.Value.Date < DateTime.Today.AddDays(-30) ||
                        (lastSync.Value.Date < DateTime.Today.AddDays(-7) && (DateTime.Now.Hour > 22 || DateTime.Now.Hour < 5)))
                    {
                        forceFullSync = true;
                    }

                    if (!forceFullSync)
                    {
                        ApiResponse response = null;
                        if (isNewDay)
                        {
                            var idList = localDbManager.GetSyncedIds(dataType, current.AddDays(-2));
                            this.HandleDeleteCheck(dataType, batcher, localDbManager, idList);
                        }
                        // Without timestamp support, the normal pull passes an empty argument
                        // string instead of a since-time.
                        response = this.GetDataByType(dataType, String.Empty);
                        this.ProcessResultByType(dataType, batcher, response);
                    }
                    else
                    {
                        //does not support auto-modified timestamps... must do a recursive pull.
                        var idList = localDbManager.GetSyncedIds(dataType, current.AddDays(-30)); // full 30 day sweep
                        this.HandleDeleteCheck(dataType, batcher, localDbManager, idList);
                        this.DoFullTableSync(dataType, batcher);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(_log, String.Format("Sync of datatype[{0}] failed with unrecoverable error: {1}", dataType, ex.Message), Logger.ELogLevel.Fatal);
                Logger.Log(_log, String.Format("Stack Trace:{0}{1}", Environment.NewLine, ex.StackTrace), Logger.ELogLevel.Warn);
                // Marking errors makes BatchSync_Done skip saving the new last-sync date, so the
                // next pass starts again from the old one.
                batcher.Errors = true;
            }
            finally
            {
                // Always re-enables done events, so Done can fire and set Finished even after a
                // failure. Otherwise the next pass would wait forever at SpinUntil.
                batcher.ActivateDoneEvents();
            }
        }

        private string MakeRangeCommandForIndividual(Int32 id)
        {
            // Produces the same inclusive "start;end" range format that DoFullTableSync sends.
            return String.Format("{0};{1}", id, id);
        }

        private void DoFullTableSync(EDataTypes dataType, BatchSync batcher)
        {
            try
            {
                // The plugin reports the id range of the whole table as "min;max".
                ApiResponse response = this.pluginWrapper.GetDataRange(this.GetRangeIdentifierForType(dataType));
                if (response.WasSuccessful)
                {
                    // QuerySize is the page width in ids. A missing or unparsable value becomes 0
                    // and is raised to 1000.
                    var qrySizeString = configuration.GetSetting("QuerySize");
                    int querySize;
                    int.TryParse(qrySizeString, out querySize);
                    if (querySize < 1000) querySize = 1000;

                    // Takes the first and last parts, so a single value such as "5" gives the
                    // range 5 to 5. Non-numeric text throws a FormatException.
                    int rngId = int.Parse(response.Results.Split(';').FirstOrDefault());
                    int maxId = int.Parse(response.Results.Split(';').LastOrDefault());
                    do
                    {
                        // Pauses 100 to 999 ms before each page request.
                        Thread.Sleep(random.Next(100, 1000));

	                    // For example, with "1;2500" and a size of 1000, the requests are 1;1000,
	                    // 1001;2000 and 2001;3000, and then rngId 3001 exceeds 2500 and the loop
	                    // ends.
	                    ApiResponse resp = this.GetDataByType(dataType, string.Format("{0};{1}", rngId, rngId + querySize - 1));

	                    ProcessResultByType(dataType, batcher, resp);
	                    rngId += querySize;
	                    if (rngId > maxId)
		                    break;
                    } while (rngId <= maxId);
                }
                else
                {
                    //notify of failure.
                    throw new Exception(string.Format("{0}: {1}", response.Error, response.Results));
                }
            }
            catch (Exception e)
            {
                Logger.Log(_log, string.Format("DoFullTableSync[{0}] failed with unrecoverable error: {1}", dataType, e.Message), Logger.ELogLevel.Fatal);
                Logger.Log(_log, string.Format("DoFullTableSync Stack Trace:{0}{1}", Environment.NewLine, e.StackTrace), Logger.ELogLevel.Warn);
                // Rethrows after logging so DoDataSync marks the batcher as failed.
                throw;
            }
        }

        /// <summary>
        /// Asks the plugin which of the given ids no longer exist, sends delete requests for them
        /// to every clinic, and removes their local sync records only if the submission succeeds.
        /// An empty id list makes no plugin call.
        /// </summary>
        private void HandleDeleteCheck(EDataTypes dataType, BatchSync batcher, LocalDbManager dbManager, List<Int32> idList)
        {
            if (idList.Count > 0)
            {
                // The check string is the range identifier and the ids, for example
                // "PATIENTS:12,15,20".
                var checkStr = string.Join(",", idList.Select(n => n.ToString()).ToArray());
                ApiResponse deleteResult = this.pluginWrapper.ValidateRecords(string.Format("{0}:{1}", this.GetRangeIdentifierForType(dataType), checkStr));
                if (deleteResult.WasSuccessful)
                {
                    List<int> invalidIdList = new List<int>();
                    // The plugin returns the missing ids comma-separated. Null Results means none
                    // are missing, so nothing is submitted.
                    if (deleteResult.Results != null)
                    {
                        deleteResult.Results.Split(',').ToList().ForEach(i => invalidIdList.Add(Convert.ToInt32(i)));
                    }

                    var delList = this.MakeDeleteList(dataType, invalidIdList);

                    foreach (DeleteBaseDTO dto in delList)
                    {
                        // A clinic without a connector id throws here, which aborts the whole data
                        // type for this pass.
                        MapClinicData<DeleteBaseDTO>(dto);
                    }
                   
                    // The count check comes first, so no empty delete request is ever submitted.
                    if (invalidIdList.Count > 0 && batcher.SubmitDeleteRequest(dataType, delList))
                    {

                        dbManager.RemoveLocalSyncRecords(dataType, invalidIdList);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one delete DTO per id for every configured clinic. For example, 2 clinics and 3
        /// ids give 6 DTOs. Types without a case here, such as Provider, Operatory, Staff and
        /// AccountAging, return an empty list.
        /// </summary>
        private List<DeleteBaseDTO> MakeDeleteList(EDataTypes dataType, List<int> existingIdsList)
        {
            var retv = new List<DeleteBaseDTO>();
            foreach (int clinic in GetConfiguration.GetClinicKeys())
            {
                switch (dataType)
                {
                    case EDataTypes.Patient:
                        existingIdsList.ForEach(i => retv.Add(new DeletePatientDTO(i) { PracticeID = clinic }));
                        break;
                    case EDataTypes.ServicesComplete:
                        existingIdsList.ForEach(i => retv.Add(new DeleteProcedureDTO(i) { PracticeID = clinic }));
                        break;
                    case EDataTypes.Appointment:
                        existingIdsList.ForEach(i => retv.Add(new DeleteAppointmentDTO(i) { PracticeID = clinic }));
                        break;
                    case EDataTypes.InsurancePayment:
                        existingIdsList.ForEach(i => retv.Add(new DeleteInsurancePaymentDTO(i) { PracticeID = clinic }));
                        break;
                    case EDataTypes.PatientPayment:
                        existingIdsList.ForEach(i => retv.Add(new DeletePaymentDTO(i) { PracticeID = clinic }));
                        break;
                    case EDataTypes.Adjustments:
                        existingIdsList.ForEach(i => retv.Add(new DeleteAdjustmentDTO(i) { PracticeID = clinic }));
                        break;
                    case EDataTypes.ChargeRecords:
                        existingIdsList.ForEach(i => retv.Add(new DeleteChargeDTO(i) { PracticeID = clinic }));
                        break;
                    case EDataTypes.Insurance:
                        existingIdsList.ForEach(i => retv.Add(new DeleteInsuranceDTO(i) { PracticeID = clinic }));
                        break;
                    case EDataTypes.Insured:
                        existingIdsList.ForEach(i => retv.Add(new DeleteInsuredDTO(i) { PracticeID = clinic }));
                        break;
                    case EDataTypes.ClinicalNotes:
                        existingIdsList.ForEach(i => retv.Add(new DeleteNoteDto(i, ENoteType.Fail) { PracticeID = clinic })); // note type will default to clinical post web turn around.
                        break;
                }
            }
            return retv;
        }
        private string GetRangeIdentifierForType(EDataTypes dataType)
        {
            // Maps each data type to the range name the plugin expects. Types without a case fall
            // back to the enum's own name.
            switch (dataType)
            {
                case EDataTypes.Patient:
                    return EDataRangeType.PATIENTS.ToString();
                case EDataTypes.Staff:
                    return EDataRangeType.STAFF.ToString();
                case EDataTypes.ClinicalNotes:
                    return EDataRangeType.CLINICALNOTES.ToString();
                case EDataTypes.Appointment:
                    return EDataRangeType.APPOINTMENTS.ToString();
                case EDataTypes.Operatory:			//treatment rooms
                    return EDataRangeType.OPERATORIES.ToString();
                case EDataTypes.Provider:           //doctors
                    return EDataRangeType.PROVIDERS.ToString();
                case EDataTypes.ServicesComplete:          //Procedures
                    return EDataRangeType.PROCLOGS.ToString();
                case EDataTypes.Adjustments:
                    return EDataRangeType.ADJUSTMENTS.ToString();
                case EDataTypes.AccountAging:
                    return EDataRangeType.ACCOUNT_AGING.ToString();
                case EDataTypes.ChargeRecords:
                    return EDataRangeType.CHARGES.ToString();
                case EDataTypes.Insurance:   //Carriers
                    return EDataRangeType.INSURANCE_CARRIERS.ToString();
                case EDataTypes.Insured:    //InsuredLink
                    return EDataRangeType.INSURED.ToString();
                case EDataTypes.PatientPayment:
                    return EDataRangeType.PATIENT_PAYMENTS.ToString();
                case EDataTypes.InsurancePayment:
                    return EDataRangeType.INSURANCE_PAYMENTS.ToString();
            }
            return dataType.ToString();
        }

        private void ProcessResultByType(EDataTypes dataType, BatchSync batchSync, ApiResponse response)
        {

            // Pairs each data type with the plugin data class that its JSON is deserialized to and
            // the DTO that is uploaded. Staff reuses the provider types.
            switch (dataType)
            {
                case EDataTypes.InsurancePayment:
                    this.ProcessResult<InsurancePaymentDto, InsurancePayment>(dataType, batchSync, response);
                    break;
                case EDataTypes.Patient:
                    this.ProcessResult<PatientDTO, Patient>(dataType, batchSync, response);
                    break;
                case EDataTypes.Provider:
                    this.ProcessResult<ProviderDTO, Provider>(dataType, batchSync, response);
                    break;
                case EDataTypes.Staff:
                    this.ProcessResult<ProviderDTO, Provider>(dataType, batchSync, response);
                    break;
                case EDataTypes.Operatory:
                    this.ProcessResult<OperatoryDTO, Room>(dataType, batchSync, response);
                    break;
                case EDataTypes.Appointment:
                    this.ProcessResult<AppointmentDTO, Appointment>(dataType, batchSync, response);
                    break;
                case EDataTypes.ServicesComplete:
                    this.ProcessResult<ProcedureDTO, Transaction>(dataType, batchSync, response);
                    break;
                case EDataTypes.Insurance:
                    this.ProcessResult<InsuranceCarrierDto, InsuranceCarrier>(dataType, batchSync, response);
                    break;
                case EDataTypes.Insured:
                    this.ProcessResult<InsuredLinkDto, InsuranceLink>(dataType, batchSync, response);
                    break;
                case EDataTypes.Adjustments:
                    this.ProcessResult<PatientAdjustmentDto, Adjustment>(dataType, batchSync, response);
                    break;
                case EDataTypes.AccountAging:
                    this.ProcessResult<AccountAgingDto, AccountAging>(dataType, batchSync, response);
                    break;
                case EDataTypes.ChargeRecords:
                    this.ProcessResult<ChargeDto, Charge>(dataType, batchSync, response);
                    break;
                case EDataTypes.PatientPayment:
                    this.ProcessResult<PatientPaymentDto, PatientPayment>(dataType, batchSync, response);
                    break;
                case EDataTypes.ClinicalNotes:
                    this.ProcessResult<NoteDto, Note>(dataType, batchSync, response);
                    break;
                default:
                    Logger.Log(_log, string.Format("Unknown Process Result Type: {0}", dataType), Logger.ELogLevel.Error);
                    break;
            }

        }

        private ApiResponse GetDataByType(EDataTypes dataType, string args)
        {
            // Returned only for types with no case below. It carries an error message naming the
            // type and arguments.
            ApiResponse resp = new ApiResponse();
            resp.Error = string.Format("Unsupported data type: {0}, args: {1}", dataType, args);
            switch (dataType)
            {
                case EDataTypes.Patient:
                    return this.pluginWrapper.GetPatients(args);
                case EDataTypes.Provider:
                    return this.pluginWrapper.GetProviders(args);
                case EDataTypes.Operatory:
                    return this.pluginWrapper.GetRooms(args);
                case EDataTypes.Appointment:
                    return this.pluginWrapper.GetAppointments(args);
                case EDataTypes.ServicesComplete:
                    return this.pluginWrapper.GetTransactions(args);
                case EDataTypes.Staff:
                    return pluginWrapper.GetStaff(args);
                case EDataTypes.Insurance:
                    return pluginWrapper.GetInsurance(args);
                case EDataTypes.Insured:
                    return pluginWrapper.GetInsured(args);
                case EDataTypes.Adjustments:
                    return pluginWrapper.GetAdjustments(args);
                case EDataTypes.PatientPayment:
                    return pluginWrapper.GetPatientPayments(args);
                case EDataTypes.ChargeRecords:
                    return pluginWrapper.GetPatientCharges(args);
                case EDataTypes.AccountAging:
                    return pluginWrapper.GetAccountAging(args);
                case EDataTypes.InsurancePayment:
                    return pluginWrapper.GetInsurancePayments(args);
	            case EDataTypes.ClinicalNotes:
		            return pluginWrapper.GetClinicalNotes(args);
            }
            return resp;
        }

        /// <summary>
        /// When plugin does not support the auto-modified date, we will need to compare a
        /// range or a day's worth of data to see what is out of synch or just resync one 
        /// day exclusively.
        /// </summary>
        private byte[] CalculateObjectHash<T>(T p)
            where T : BaseDTO
        {
            // The comparison with the stored hash is byte for byte, so any difference in the JSON
            // text counts as a change and the record is uploaded again.
            string objectString = JsonHelper.ToJson(p);
            return hasher.ComputeHash(Encoding.UTF8.GetBytes(objectString));
        }

        /// <summary>
        /// Converts a successful plugin response into DTOs and queues only new or changed ones. A
        /// failed response is logged and thrown, so the data type's pass fails. A successful
        /// response with Count 0 does nothing.
        /// </summary>
        private void ProcessResult<T, Y>(EDataTypes dataType, BatchSync batcher, ApiResponse result)
            where T : BaseDTO
            where Y : DataObjectBase
        {


            if (result.WasSuccessful)
            {
                if (result.Count > 0)
                {
                    LocalDbManager localDb = new LocalDbManager();
                    var dtoResult = new List<T>();

                    // The plugin returns a JSON list of its own data objects, and each is
                    // converted with GetDto.
                    List<Y> dataList = JsonHelper.FromJson<List<Y>>(result.Results);
                    dataList.ForEach(o => dtoResult.Add(o.GetDto<T>()));

                    int i = 0;
                    int batchSize;
                    // BatchSize controls how many records are handled per loop round. A missing or
                    // unparsable value becomes 0 and is raised to 500.
                    int.TryParse(configuration.GetSetting("BatchSize"), out batchSize);
                    if (batchSize < 500) batchSize = 500;

                    do
                    {
                        // For example, 1200 records with a batch size of 500 are handled as 0 to
                        // 499, then 500 to 999, then 1000 to 1199, and the loop ends because 1200
                        // is not more than 1500.
                        dtoResult
                            .Skip(batchSize * i)
                            .Take(batchSize)
                            .ToList()
                            .ForEach(p =>
                            {
                                // Connector ids are set before hashing, so they are part of the
                                // hash that is compared.
                                MapClinicData<T>(p);
                                var hash = localDb.GetHashForSavedObject<T>(dataType, p);

                                // No stored hash means the record was never saved, so it is always
                                // queued.
                                if (hash != null)
                                {
                                    var compareto = this.CalculateObjectHash<T>(p);
                                    // This return leaves only the lambda, skipping just this
                                    // unchanged record.
                                    if (hash.SequenceEqual(compareto))
                                        return;
                                }
                                batcher.AddToSync(p);
                            });
                        if (dtoResult.Count <= batchSize * (i + 1))
                            break;

                        i++;


                    } while (true);
                }
            }
            else
            {
                Logger.Log(_log, string.Format("ProcessResult<{0}> Request failed with error: {1}", typeof(T).Name, result.Error), Logger.ELogLevel.Error);
                throw new Exception(result.Error);
            }
        }
        

        private static void MapClinicData<T>(T dto) where T : BaseDTO
        {
            // Each practice id has its own setting key, so PracticeID 3 reads ClinicID3. A missing
            // or blank value throws.
            dto.ConnectorID = configuration.GetSetting(String.Concat("ClinicID", dto.PracticeID));
            if (String.IsNullOrWhiteSpace(dto.ConnectorID))
            {
                throw new InvalidOperationException(String.Format("A new clinic was introduced but has no connector id value[{0}].  Run setup again before preceeding to ensure clinic mappings are correct.", dto.PracticeID));
            }
        }

        private void BatchSync_UploadComplete(BatchSync sender, BatchUploadCompleteEventArgs eventArgs)
        {
            LocalDbManager localDb = new LocalDbManager();

            // Records the upload results locally. If that fails, the batcher's own error callback
            // is invoked.
            if (!localDb.AddSyncResults(eventArgs.WebResponseSet))
            {
                eventArgs.ErrorCallback();
            }    
        }

        private void BatchSync_Done(BatchSync sender, BatchUploadsDoneEventArgs eventargs)
        {
            // Finished is set only when both the sender and the event arguments are present. It
            // releases SpinUntil in the next DoDataSync call for this type.
            if (sender != null && eventargs != null)
            {
                if (eventargs.StartTime != null)
                {
                    var ut = eventargs.UploadType;
                    Logger.Log(_log, String.Format("Sync Completed for type {0}{1}", ut, eventargs.Errors ? " with errors" : String.Empty), Logger.ELogLevel.Info);

                    if (eventargs.StartTime != null && !eventargs.Errors)
                    {

                        var localDb = new LocalDbManager();

                        // Only a run with no errors advances the last-sync date, and it uses the
                        // start time captured in DoDataSync.
                        localDb.SetLastSyncDate(ut, eventargs.StartTime.Value);
                    }
                }
                sender.Finished = true;
            }

        }

        private String GetLastSyncKeyForDataType(EDataTypes type)
        {
            // Maps each data type to a settings key name. Types without a case, such as Staff,
            // leave the name empty and throw.
            var dataConfig = string.Empty;
            switch (type)
            {
                case EDataTypes.Patient:
                    dataConfig = "LastPatientSync";
                    break;
                case EDataTypes.ServicesComplete:
                    dataConfig = "LastProcedureSync";
                    break;
                case EDataTypes.Appointment:
                    dataConfig = "LastAppointmentSync";
                    break;
                case EDataTypes.Provider:
                    dataConfig = "LastProviderSync";
                    break;
                case EDataTypes.Operatory:
                    dataConfig = "LastProviderSync";
                    break;
                case EDataTypes.Insurance:
                    dataConfig = "LastInsuranceCarrierSyncTime";
                    break;
                case EDataTypes.Insured:
                    dataConfig = "LastInsuredSyncTime";
                    break;
                case EDataTypes.AccountAging:
                    dataConfig = "LastAccountAgingSyncTime";
                    break;
                case EDataTypes.Adjustments:
                    dataConfig = "LastAdjustmentSyncTime";
                    break;
                case EDataTypes.ChargeRecords:
                    dataConfig = "LastChargeSyncTime";
                    break;
                case EDataTypes.InsurancePayment:
                    dataConfig = "LastInsPaySyncTime";
                    break;
                case EDataTypes.PatientPayment:
                    dataConfig = "LastPatientPaySyncTime";
                    break;
	            case EDataTypes.ClinicalNotes:
		            dataConfig = "LastClinicalNotesSyncTime";
		            break;
            }
            if (string.IsNullOrWhiteSpace(dataConfig))
            {
                throw new InvalidOperationException("GetLastSyncTime, Invalid Data Type was specified");
            }
            return dataConfig;
        }

    }
}
