using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using DallaTor.Common.DTO;
using DallaTor.Common.Enums;
using DallaTor.Common.Helpers;
using DallaTor.Common.Interfaces;
using DallaTor.Logging;

namespace DallaTor.Common.SyncHelper
{
    public class BatchSync
    {
        private DateTime? _dtmStartTime;
        private static readonly Object _logger = Logger.GetLogger(typeof(BatchSync));
        private readonly WebAssistant _webAssistant;
        private readonly IConfigurationLoader _configurationLoader;
        private Type _uploadType = null;

        public EDataTypes DataType { get; set; }

        public DateTime? StartTime { get { return _dtmStartTime; } set { _dtmStartTime = value; } }

        //determines if we need to wait for more items to get added to the upload queue, used to determine if a 'done' event is fired
        private bool _doneUploading = true;
        private bool _doneEventsAvailable = false;    //done events cannot fire if this flag is false, 'done' refers to done uploading, so we don't want to fire off an event if waiting for DB to run

        public bool Errors { get; set; }

        public event BatchUploadCompleteHandler UploadComplete;
        public event BatchUploadsDoneHandler Done;
        public delegate void BatchUploadCompleteHandler(BatchSync sender, BatchUploadCompleteEventArgs eventArgs);
        public delegate void BatchUploadsDoneHandler(BatchSync sender, BatchUploadsDoneEventArgs eventargs);


        //utilize a timer to separate the tasks of collecting items to sync from the sending
        //of items to clinicweb.  The timer is started when items are added, if it's not already running,
        //after the 'blackout' period occurs, after a batch is sent, the timer will start up again
        //if there's anything to send, a batch up to [batchSize] will be sent.
        private ConcurrentQueue<BaseDTO> _stuffToSync = new ConcurrentQueue<BaseDTO>();
        private Timer _timer = new Timer();
        private int batchSize = 10;


        public BatchSync(IConfigurationLoader configLoader, DateTime? syncStartTime)
        {
            Errors = false;
            _configurationLoader = configLoader;
            _timer.AutoReset = false;
            _timer.Interval = new Random().Next(500, 3500);
            _timer.Elapsed += Timer_Elapsed;
            if (int.TryParse(_configurationLoader.GetSetting("BatchSize"), out int configuredBatchSize)) batchSize = configuredBatchSize;
            _webAssistant = new WebAssistant(_configurationLoader);
            _dtmStartTime = syncStartTime;
        }


        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timer.Stop();
            SendItems();
            if (IsExecutionDone())
                ExecuteDone();
            else
                _timer.Start();
        }


        /// <summary>
        /// Checks whether or not there are any more sync requests to handle
        /// </summary>
        /// <returns></returns>
        public bool IsExecutionDone()
        {
            lock (_stuffToSync)
            {
                if (_doneEventsAvailable && !HasMoreToSync)
                    return true;
            }

            return false;
        }

        private void ExecuteDone()
        {
            Done?.Invoke(this, new BatchUploadsDoneEventArgs(_dtmStartTime, this.DataType, this.Errors));
        }


        /// <summary>
        /// Add an item DTO for sync with clinicweb
        /// </summary>
        /// <param name="addMe">The DTO to add for syncing with clinicweb</param>
        public void AddToSync(BaseDTO addMe)
        {
            if (addMe == null)
                return;

            lock (_stuffToSync)
            {
                //handle storing the type, for future adds
                if (_uploadType == null)
                    _uploadType = addMe.GetType();
                else if (addMe.GetType() != _uploadType)
                    throw new InvalidOperationException($"Initial upload type[{_uploadType.Name}] does not match current requested object[{addMe.GetType().Name}]");

                //no need to add dupes, it can cause timing/performance issues on the clinic-web side
                if (_stuffToSync.FirstOrDefault(dto => dto.Identifier == addMe.Identifier) == null)
                    _stuffToSync.Enqueue(addMe);


                //start the upload timer if it's not already running
                if (!_timer.Enabled)
                    _timer.Start();
            }
        }


        public bool HasMoreToSync { get { return !_doneEventsAvailable || _stuffToSync.Count > 0; } }

        public bool Finished { get { return _doneUploading; } set { _doneUploading = value; } }

        /// <summary>
        /// Suspends the done events so more items can make their way into the queue
        /// </summary>
        public void SuspendDoneEvents()
        {
            _doneEventsAvailable = false;
            _doneUploading = false;
        }

        /// <summary>
        /// The method to invoke when it's determined that queuing up new items can stop and processing needs
        /// to start up again
        /// </summary>
        public void ActivateDoneEvents()
        {
            _doneEventsAvailable = true;

            //restart the timer if need be
            lock (_stuffToSync)
            {
                if (!_timer.Enabled)
                    _timer.Start();
            }
        }

        private void SendItems()
        {
            lock (_stuffToSync)
            {
                //go through a bunch of items, build it up to [batchSize] and send this batch
                List<BaseDTO> sendBatch = new List<BaseDTO>();
                while (_stuffToSync.Count > 0)
                {
                    BaseDTO dto;
                    if (_stuffToSync.TryDequeue(out dto))
                        sendBatch.Add(dto);

                    //batch size reached, exit the loop
                    if (sendBatch.Count == batchSize)
                        break;
                }

                //only upload if the batch is not empty
                if (sendBatch.Count > 0)
                {
                    Logger.Log(_logger, $"Sending batch of {DataType}", Logger.ELogLevel.Info);
                    try
                    {
                        //create web responses
                        WebResponseSet wrs = _webAssistant.SubmitPost<WebResponseSet>(EndpointHelper.GetEndpointKeyForType(this.DataType), null, sendBatch);
                        wrs.UploadObjects = sendBatch;
                        wrs.DataType = DataType;
                        FireUploadComplete(wrs, SetErrorsDelegate);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(_logger, $"Unhandled Exception occured sending items for type {_uploadType}: " +
                            $"{ex.Message} " +
                            $"{(ex.InnerException == null ? string.Empty : ex.InnerException.Message)}", Logger.ELogLevel.Error);

                        Logger.Log(_logger, ex.StackTrace, Logger.ELogLevel.Debug);
                        Errors = true;
                    }
                }
            }
        }

        public void SetErrorsDelegate()
        {
            this.Errors = true;
        }

        private static string DeletePatientDtoName = typeof(DeletePatientDTO).Name;
        private static string DeleteProcedureDtoName = typeof(DeleteProcedureDTO).Name;
        private static string DeleteOperatoryDtoName = typeof(DeleteOperatoryDTO).Name;
        private static string DeleteAppointmentDtoName = typeof(DeleteAppointmentDTO).Name;
        private static string DeleteProviderDtoName = typeof(DeleteProviderDTO).Name;


        /// <summary>
        /// Submits off delete requests to the server, son.
        /// </summary>
        /// <param name="sendUs">The items you wish to delete, must all be the same type of object</param>
        /// <returns>'true' if the submit was successful, 'false' otherwise</returns>
        public bool SubmitDeleteRequest(EDataTypes dataType, List<DeleteBaseDTO> sendUs)
        {
            if (sendUs != null && sendUs.Count > 0)
            {
                try
                {
                    return _webAssistant.SubmitPost<WebResponseSet>(GetDeleteEndpointKeyFromDataType(dataType), null, sendUs).IsSuccess;
                }
                catch (Exception ex)
                {
                    Logger.Log(_logger, $"Error encountered submitting delete data[{dataType.ToString()}]: {ex.Message}", Logger.ELogLevel.Error);
                }
            }
            return false;
        }

        private void FireUploadComplete(WebResponseSet wrs, Action errorCallback)
        {
            UploadComplete?.Invoke(this, new BatchUploadCompleteEventArgs(wrs, errorCallback));
        }

        public static string GetDeleteEndpointKeyFromDataType(EDataTypes dataType)
        {
            switch (dataType)
            {
                case EDataTypes.Patient:
                    return "DeletePatients";
                case EDataTypes.ServicesComplete:
                    return "DeleteProcedure";
                case EDataTypes.Operatory:
                    return "DeleteOperatory";
                case EDataTypes.Appointment:
                    return "DeleteAppointment";
                case EDataTypes.InsurancePayment:
                    return "DeleteInsurancePayment";
                case EDataTypes.PatientPayment:
                    return "DeletePayment";
                case EDataTypes.Adjustments:
                    return "DeleteAdjustment";
                case EDataTypes.Insurance:
                    return "DeleteInsuranceCarrier";
                case EDataTypes.Insured:
                    return "DeleteInsured";
                case EDataTypes.ClinicalNotes:
                    return "DeleteClinicalNotes";
                default:
                    return $"Unexpected_DeleteDTO_{dataType.ToString()}";
            }
        }

    }
}
