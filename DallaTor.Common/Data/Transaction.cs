/*
 * Holds one transaction row, with its fee, tooth, surface, claim and insurance-estimate fields,
 * and maps it into a ProcedureDTO through GetDto. Most fields copy across one-to-one under
 * different names. The tooth text is the exception: it is parsed into a numeric start and end. Any
 * exception while mapping is logged, with the message at error level and the stack trace at debug
 * level, and is then rethrown, so callers still see the failure.
 */
using System;
using System.Linq;

using DallaTor.Common.DTO;
using DallaTor.Logging;

namespace DallaTor.Common.Data
{
    public class Transaction : DataObjectBase
    {
        /// <summary>
        /// A logger handle is created for every instance; it is typed as object and is only handed
        /// back to Logger.Log.
        /// </summary>
        private object logger = Logger.GetLogger(typeof(Transaction));
        public int TransID { get; set; }
        public int TransType { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime TransDate { get; set; }
        public DateTime PlannedDate { get; set; }
        public int Status { get; set; }
        public string StatusString { get; set; }
        public int PatientID { get; set; }
        public int ResponsiblePartyID { get; set; }
        public string ProviderID { get; set; }
        public decimal Amount { get; set; }
        public int ServiceCodeId { get; set; }
        public string ServiceCode { get; set; }
        public string Description { get; set; }
        public int PaytypeID { get; set; }
        public string PaytypeDescr { get; set; }
        public int Sequence { get; set; }
        public int CollectionsGoTo { get; set; }
        public int StatementNumber { get; set; }
        public string ToothRange { get; set; }
        public string Tooth { get; set; }
        public string Surface { get; set; }
        public string SurfaceBytes { get; set; }
        public decimal Fee { get; set; }
        public decimal DiscountSurcharge { get; set; }
        public decimal Tax { get; set; }
        public int Defective { get; set; }
        public int Impacts { get; set; }
        public int AdjustmentType { get; set; }
        public int ClaimID { get; set; }
        public decimal EstPrimary { get; set; }
        public decimal EstSecondary { get; set; }
        public decimal PaidPrimary { get; set; }
        public decimal PaidSecondary { get; set; }
        public DateTime AgingDate { get; set; }
        public decimal LabFee { get; set; }
        public decimal LabFee2 { get; set; }
        public string LabCode { get; set; }
        public string LabCode2 { get; set; }
        public decimal Balance { get; set; }
        public int ClaimPrimStatus { get; set; }
        public int ClaimSecStatus { get; set; }
        public int ClaimPreAuthId { get; set; }
        public decimal PrimPreAuthEst { get; set; }
        public decimal PrimSecAuthEst { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime CompletionDate { get; set; }
        public int TxCaseID { get; set; }
        public bool DoNotBillInsurance { get; set; }
        public bool History { get; set; }
        public string ClaimPrimStatusString { get; set; }
        public string ClaimSecStatusString { get; set; }
        public int RefId { get; set; }
        public byte RefType { get; set; }

        public override T GetDto<T>()
        {

            ProcedureDTO dxproc = new ProcedureDTO();
            try
            {
                dxproc.automodifiedtimestamp = automodifiedtimestamp;
                dxproc.procid = TransID;
                dxproc.chartstatus = Status;
                dxproc.chartstatusstring = StatusString;
                dxproc.procdate = TransDate;
                dxproc.createdate = CreateDate;
                dxproc.patid = PatientID;
                dxproc.guarid = ResponsiblePartyID;
                dxproc.provid = ProviderID;
                dxproc.amount = Amount;
                dxproc.adacode = ServiceCode;
                dxproc.adadescription = Description;
                // A single Tooth takes precedence over ToothRange. If both are blank, the DTO's
                // range fields keep their defaults.
                if (string.IsNullOrWhiteSpace(Tooth))
                {
                    if (!string.IsNullOrWhiteSpace(ToothRange))
                    {
                        // The range is split on '-' and its first and last pieces are parsed.
                        // "2-5" gives start 2 and end 5, and "7" with no dash gives 7 for both.
                        // Text such as "2-" or "UR" makes Convert.ToInt32 throw a FormatException,
                        // which reaches the catch below.
                        int tstart = Convert.ToInt32(ToothRange.Split('-')[0]);
                        int tend = Convert.ToInt32(ToothRange.Split('-').Last());
                        dxproc.toothrangestart = tstart;
                        dxproc.toothrangeend = tend;
                    }
                }
                else
                {
                    // A single tooth sets both ends to the same number, so "14" becomes the range
                    // 14 to 14; non-numeric text throws here as well.
                    int tooth = Convert.ToInt32(Tooth);
                    dxproc.toothrangestart = tooth;
                    dxproc.toothrangeend = tooth;
                }
                dxproc.surfacestring = Surface;
                dxproc.surfacebytes = SurfaceBytes;
                dxproc.claimid = ClaimID;
                // The primary and secondary pre-authorization estimates come from PrimPreAuthEst
                // and PrimSecAuthEst respectively.
                dxproc.amountpreauth = PrimPreAuthEst;
                dxproc.amountsecpreauth = PrimSecAuthEst;
                dxproc.amountpriminsest = EstPrimary;
                dxproc.amountsecinsest = EstSecondary;
                dxproc.amountpriminspaid = PaidPrimary;
                dxproc.amountsecinspaid = PaidSecondary;
                dxproc.startdate = StartDate;
                dxproc.completiondate = CompletionDate;
                dxproc.amountlab = LabFee;
                dxproc.labcode = LabCode;
                dxproc.preauthid = ClaimPreAuthId;
                // The primary and secondary claim statuses, and their string forms below, fill the
                // DTO's authorization status fields.
                dxproc.authstatus = ClaimPrimStatus;
                dxproc.secauthstatus = ClaimSecStatus;
                dxproc.txcaseid = TxCaseID;
                dxproc.donotbillinsurance = DoNotBillInsurance;
                dxproc.history = History;
                dxproc.proccodeid = ServiceCodeId;
                dxproc.authstatusstring = ClaimPrimStatusString;
                dxproc.secauthstatusstring = ClaimSecStatusString;
                dxproc.refid = RefId;
                dxproc.reftype = RefType;
                dxproc.PracticeID = PracticeID;
            }
            catch (Exception ex)
            {
                // Only the message is logged at error level; the stack trace goes to debug level,
                // so it shows up only when debug logging is on.
                Logger.Log(logger, $"Failed to construct DxProcedure object with error: {ex.Message}", Logger.ELogLevel.Error);
                Logger.Log(logger, $"Debug Stacktrace for populate dxprocedure err: {ex.StackTrace}", Logger.ELogLevel.Debug);
                // A bare throw rethrows the same exception with its original stack trace, and the
                // partly filled DTO is not returned.
                throw;
            }
            return dxproc as T;
        }

    }
}
