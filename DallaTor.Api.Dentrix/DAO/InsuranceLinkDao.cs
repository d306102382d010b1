/*
 * Builds and reads a query that flattens each patient's up to four insurance slots (dental
 * primary, dental secondary, medical primary, medical secondary) into one row per filled slot.
 * Each row is joined to the insured record, the subscriber's patient row and the carrier.
 * GetLastModDateSelect and GetMinMaxSelectQuery fill the same four-branch SQL template with one
 * filter fragment per branch, so either filter applies to every slot. Populate then turns each
 * resulting row into an InsuranceLink whose single member is the row's patient and whose
 * subscriber is either that patient or a separate record. Failures while reading are logged and
 * rethrown.
 */
using DallaTor.Common.Data;
using DallaTor.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DallaTor.Dentrix.DAO
{
    public class InsuranceLinkDao : IDataQueryable
    {
        /// <summary>
        /// Shared by all instances and passed back into Logger.Log in the catch block of Populate.
        /// </summary>
        private static object logger = Logger.GetLogger(typeof(InsuranceLinkDao));
        /// <summary>
        /// Appends four parameters, one for each positional ? placeholder, in the same order as the
        /// UNION branches that receive them. The placeholders bind by position, so all four must be
        /// added even though they carry the same value. The filter is on
        /// insured.automodifiedtimestamp only, so a change that touches only the patient,
        /// subscriber or carrier row does not bring the row back.
        /// </summary>
        public string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams)
        {
            queryParams.Add(new Tuple<string, object>("lastmod1", lastModTime));
            queryParams.Add(new Tuple<string, object>("lastmod2", lastModTime));
            queryParams.Add(new Tuple<string, object>("lastmod3", lastModTime));
            queryParams.Add(new Tuple<string, object>("lastmod4", lastModTime));
            return string.Format(SelectInsuredBase,
                " AND insured.automodifiedtimestamp >= ?",
                " AND insured.automodifiedtimestamp >= ?",
                " AND insured.automodifiedtimestamp >= ?",
                " AND insured.automodifiedtimestamp >= ?");
        }

        /// <summary>
        /// Puts min and max straight into the text of each branch, each against that branch's own
        /// insured-id column. BETWEEN is inclusive, so min 10 and max 20 returns slots whose
        /// insured id is 10 through 20. A patient whose primary and secondary ids both fall in
        /// range yields two rows.
        /// </summary>
        public string GetMinMaxSelectQuery(int min, int max)
        {
            return string.Format(SelectInsuredBase,
                string.Format(" AND pat.priminsuredid BETWEEN {0} AND {1}", min, max),
                string.Format(" AND pat.secinsuredid BETWEEN {0} AND {1}", min, max),
                string.Format(" AND pat.primmedinsuredid BETWEEN {0} AND {1}", min, max),
                string.Format(" AND pat.secmedinsuredid BETWEEN {0} AND {1}", min, max));
        }

        /// <summary>
        /// Format template with one slot per UNION ALL branch: {0} dental primary, {1} dental
        /// secondary, {2} medical primary, {3} medical secondary. Every branch exports the same
        /// column names, so Populate reads any row the same way. InsuranceType 0/1 and
        /// InsurancePosition 1/2 tell which slot a row came from, and the medical branches return 0
        /// for the person deductibles and benefits. An insured id of 0 marks an empty slot and is
        /// filtered out, and any fragment passed in must start with AND because it follows that
        /// condition. A literal brace added to this SQL would have to be doubled for string.Format.
        /// </summary>
        private string SelectInsuredBase = @"

SELECT
   pat.automodifiedtimestamp pat_last_mod,
   insured.automodifiedtimestamp insured_last_mod,
   ins.automodifiedtimestamp ins_last_mod,
   sub.automodifiedtimestamp sub_last_mod,
   1 as CLINICID,
   pat.PATID,
   pat.FIRSTNAME,
   pat.LASTNAME,
   pat.MI,
   pat.GENDER,
   pat.BIRTHDATE,
   pat.priminsuredid as INSUREDID,
   pat.SSN SSN,
   0 as InsuranceType,
   1 as InsurancePosition,
   pat.priminsrel as RelationToInsured,
   pat.primstdded as dedstd,
   pat.primprvded as dedprv,
   pat.primotherded as dedoth,
   pat.primstddedlt as dedstdlt,
   pat.primprvdedlt as dedprvlt,
   pat.primotherdedlt as dedothlt,
   pat.primbenefits as BenefitsUsed,
   ins.INSID as CarrierId,
   ins.INSCONAME as CarrierName,
   ins.GROUPNAME,
   ins.GROUPNUM,
   insured.fambenefits, 
   insured.famstddedmet FAMDEDSTD, 
   insured.famprvdedmet FAMDEDPRV, 
   insured.famotherdedmet FAMDEDOTH, 
   replace(insured.IDNUM, '-','') as SubscriberId,
   sub.FIRSTNAME as SUB_FIRST, 
   sub.LASTNAME as SUB_LAST,
   sub.MI as SUB_MI,
   sub.PATID as SUB_PATID,
   sub.BIRTHDATE as SUB_DOB, 
   sub.SSN as SUB_SSN, 
   sub.GENDER as SUB_GENDER
FROM
   admin.patient pat
LEFT JOIN admin.insured insured ON insured.INSUREDID = pat.priminsuredid
LEFT JOIN admin.patient sub ON sub.PATID = insured.inspartyid
LEFT JOIN admin.inscarrier ins ON ins.INSID = insured.insplanid
WHERE pat.priminsuredid != 0 {0}
UNION ALL 

SELECT
   pat.automodifiedtimestamp pat_last_mod,
   insured.automodifiedtimestamp insured_last_mod,
   ins.automodifiedtimestamp ins_last_mod,
   sub.automodifiedtimestamp sub_last_mod,
   1 as CLINICID,
   pat.PATID,
   pat.FIRSTNAME,
   pat.LASTNAME,
   pat.MI,
   pat.GENDER,
   pat.BIRTHDATE,
   pat.secinsuredid as INSUREDID,
   pat.SSN SSN,
   0 as InsuranceType,
   2 as InsurancePosition,
   pat.secinsrel as RelationToInsured,
   pat.secstdded as dedstd,
   pat.secprvded as dedprv,
   pat.secotherded as dedoth,
   pat.secstddedlt as dedstdlt,
   pat.secprvdedlt as dedprvlt,
   pat.secotherdedlt as dedothlt,
   pat.secbenefits as BenefitsUsed,
   ins.INSID as CarrierId,
   ins.INSCONAME as CarrierName,
   ins.GROUPNAME,
   ins.GROUPNUM,
   insured.fambenefits, 
   insured.famstddedmet FAMDEDSTD, 
   insured.famprvdedmet FAMDEDPRV, 
   insured.famotherdedmet FAMDEDOTH, 
   replace(insured.IDNUM, '-','') as SubscriberId,
   sub.FIRSTNAME as SUB_FIRST, 
   sub.LASTNAME as SUB_LAST,
   sub.MI as SUB_MI,
   sub.PATID as SUB_PATID,
   sub.BIRTHDATE as SUB_DOB, 
   sub.SSN as SUB_SSN, 
   sub.GENDER as SUB_GENDER
FROM
   admin.patient pat
LEFT JOIN admin.insured insured ON insured.INSUREDID = pat.secinsuredid 
LEFT JOIN admin.patient sub ON sub.PATID = insured.inspartyid
LEFT JOIN admin.inscarrier ins ON ins.INSID = insured.insplanid
WHERE pat.secinsuredid != 0 {1}
UNION ALL 

SELECT
   pat.automodifiedtimestamp pat_last_mod,
   insured.automodifiedtimestamp insured_last_mod,
   ins.automodifiedtimestamp ins_last_mod,
   sub.automodifiedtimestamp sub_last_mod,
   1 as CLINICID,
   pat.PATID,
   pat.FIRSTNAME,
   pat.LASTNAME,
   pat.MI,
   pat.GENDER,
   pat.BIRTHDATE,
   pat.primmedinsuredid as INSUREDID,
   pat.SSN SSN,
   1 as InsuranceType,
   1 as InsurancePosition,
   pat.primmedinsrel as RelationToInsured,
   0 as dedstd,
   0 as dedprv,
   0 as dedoth,
   0 as dedstdlt,
   0 as dedprvlt,
   0 as dedothlt,
   0 as BenefitsUsed,
   ins.INSID as CarrierId,
   ins.INSCONAME as CarrierName,
   ins.GROUPNAME,
   ins.GROUPNUM,
   insured.fambenefits, 
   insured.famstddedmet FAMDEDSTD, 
   insured.famprvdedmet FAMDEDPRV, 
   insured.famotherdedmet FAMDEDOTH, 
   replace(insured.IDNUM, '-','') as SubscriberId,
   sub.FIRSTNAME as SUB_FIRST, 
   sub.LASTNAME as SUB_LAST,
   sub.MI as SUB_MI,
   sub.PATID as SUB_PATID,
   sub.BIRTHDATE as SUB_DOB, 
   sub.SSN as SUB_SSN, 
   sub.GENDER as SUB_GENDER
FROM
   admin.patient pat
LEFT JOIN admin.insured insured ON insured.INSUREDID = pat.primmedinsuredid 
LEFT JOIN admin.patient sub ON sub.PATID = insured.inspartyid
LEFT JOIN admin.inscarrier ins ON ins.INSID = insured.insplanid
WHERE pat.primmedinsuredid != 0 {2}

UNION ALL 

SELECT
   pat.automodifiedtimestamp pat_last_mod,
   insured.automodifiedtimestamp insured_last_mod,
   ins.automodifiedtimestamp ins_last_mod,
   sub.automodifiedtimestamp sub_last_mod,
   1 as CLINICID,
   pat.PATID,
   pat.FIRSTNAME,
   pat.LASTNAME,
   pat.MI,
   pat.GENDER,
   pat.BIRTHDATE,
   pat.secmedinsuredid as INSUREDID,
   pat.SSN SSN,
   1 as InsuranceType,
   2 as InsurancePosition,
   pat.secmedinsrel as RelationToInsured,
   0 as dedstd,
   0 as dedprv,
   0 as dedoth,
   0 as dedstdlt,
   0 as dedprvlt,
   0 as dedothlt,
   0 as BenefitsUsed,
   ins.INSID as CarrierId,
   ins.INSCONAME as CarrierName,
   ins.GROUPNAME,
   ins.GROUPNUM,
   insured.fambenefits, 
   insured.famstddedmet FAMDEDSTD, 
   insured.famprvdedmet FAMDEDPRV, 
   insured.famotherdedmet FAMDEDOTH, 
   replace(insured.IDNUM, '-','') as SubscriberId,
   sub.FIRSTNAME as SUB_FIRST, 
   sub.LASTNAME as SUB_LAST,
   sub.MI as SUB_MI,
   sub.PATID as SUB_PATID,
   sub.BIRTHDATE as SUB_DOB, 
   sub.SSN as SUB_SSN, 
   sub.GENDER as SUB_GENDER
FROM
   admin.patient pat
LEFT JOIN admin.insured insured ON insured.INSUREDID = pat.secmedinsuredid 
LEFT JOIN admin.patient sub ON sub.PATID = insured.inspartyid
LEFT JOIN admin.inscarrier ins ON ins.INSID = insured.insplanid
WHERE pat.secmedinsuredid != 0  {3}
";
        /// <summary>
        /// Maps one row of the template query into an InsuranceLink. A null reader, or a row whose
        /// insured or subscriber join found nothing, ends in InvalidOperationException.
        /// </summary>
        public DataObjectBase Populate(IDataReader rdr)
        {
            try
            {
                if (rdr == null)
                {
                    throw new InvalidOperationException("A valid reader is required for this operation.");
                }

                // Money columns are divided by 100, so a value of 12345 becomes 123.45. A null
                // BIRTHDATE becomes DateTime.MinValue instead of throwing. The person-level
                // wrapper leaves Family null, because family totals are set on the link below.
                var patient = new InsuredPatient
                {
                    automodifiedtimestamp = Convert.ToDateTime(rdr["PAT_LAST_MOD"]),
                    PracticeID = Convert.ToInt32(rdr["CLINICID"]),                    
                    PatientId = Convert.ToInt32(rdr["PATID"]),
                    FirstName = Convert.ToString(rdr["FIRSTNAME"]),
                    LastName = Convert.ToString(rdr["LASTNAME"]),
                    MiddleName = Convert.ToString(rdr["MI"]),
                    Gender = Convert.ToInt32(rdr["GENDER"]),
                    SSN = Convert.ToString(rdr["SSN"]),
                    BenefitsUsed = Convert.ToDouble(rdr["BenefitsUsed"]) / 100,
                    BirthDate = rdr.IsDBNull(rdr.GetOrdinal("BIRTHDATE")) ? DateTime.MinValue : Convert.ToDateTime(rdr["BIRTHDATE"]),
                    InsurancePosition = Convert.ToInt32(rdr["InsurancePosition"]),
                    InsuranceType = Convert.ToInt32(rdr["InsuranceType"]),
                    RelationToInsured = Convert.ToInt32(rdr["RelationToInsured"]),
                    DeductibleInfo = new InsuranceDeductibleWrapper()
                    {
                        Person = new InsuranceDeductibleInfo()
                        {
                            Standard = Convert.ToDouble(rdr["dedstd"]) / 100,
                            Preventive = Convert.ToDouble(rdr["dedprv"]) / 100,
                            Other = Convert.ToDouble(rdr["dedoth"]) / 100
                        },
                        Family = null,
                        Lifetime = new InsuranceDeductibleInfo()
                        {
                            Standard = Convert.ToDouble(rdr["dedstdlt"]) / 100,
                            Preventive = Convert.ToDouble(rdr["dedprvlt"]) / 100,
                            Other = Convert.ToDouble(rdr["dedothlt"]) / 100
                        }
                    }
                };

                // Make sure the client included the person in the query.
                if (rdr.IsDBNull(rdr.GetOrdinal("sub_last_mod")))
                {
                    // sub_last_mod is null when the LEFT JOIN to the subscriber's patient row
                    // matched nothing. Checking it here keeps the Convert.ToInt32 on SUB_PATID
                    // below from failing with a less telling cast error on DBNull.
                    throw new InvalidOperationException(string.Format("Patient[{0}] Insurance bound to invalid insured party", patient.PatientId));
                }

                // Attempt to differenciate SELF/OTHER

                var subscriberId = Convert.ToInt32(rdr["SUB_PATID"]);
                // When the subscriber id equals the patient id, the patient is their own
                // subscriber and the same object is reused. Otherwise a second InsuredPatient is
                // built from the SUB_ columns, without the insurance-slot fields.
                var subscriber = patient;
                if(subscriberId != patient.PatientId)
                {
                    subscriber = new InsuredPatient
                    {
                        automodifiedtimestamp = rdr.IsDBNull(rdr.GetOrdinal("sub_last_mod")) ? DateTime.MinValue : Convert.ToDateTime(rdr["sub_last_mod"]),
                        PatientId = subscriberId,
                        FirstName = Convert.ToString(rdr["SUB_FIRST"]),
                        LastName = Convert.ToString(rdr["SUB_LAST"]),
                        MiddleName = Convert.ToString(rdr["SUB_MI"]),
                        BirthDate = rdr.IsDBNull(rdr.GetOrdinal("SUB_DOB")) ? DateTime.MinValue : Convert.ToDateTime(rdr["SUB_DOB"]),
                        Gender = Convert.ToInt32(rdr["SUB_GENDER"]),
                        SSN = Convert.ToString(rdr["SUB_SSN"])
                    };
                }

                // Make sure the client included the insurance party in the query.
                if(rdr.IsDBNull(rdr.GetOrdinal("insured_last_mod")))
                {
                    // insured_last_mod is null when the patient's slot points at an insured id
                    // that has no row in admin.insured.
                    throw new InvalidOperationException(string.Format("Patient[{0}] has invalid insured record link.  Run Dentrix utilities to clean up.", patient.PatientId));
                }

                // Each row produces a link with exactly one member, the row's patient.
                // BenefitsUsed is scaled by 100 as on the patient. The family deductibles come
                // from the insured record and are copied as read.
                return new InsuranceLink
                {
                    automodifiedtimestamp = rdr.IsDBNull(rdr.GetOrdinal("insured_last_mod")) ? DateTime.MinValue : Convert.ToDateTime(rdr["insured_last_mod"]),
                    InsuredId = Convert.ToInt32(rdr["INSUREDID"]),
                    SubscriberID = Convert.ToString(rdr["SubscriberId"]),
                    CarrierId = Convert.ToInt32(rdr["CarrierId"]),
                    CarrierName = Convert.ToString(rdr["CarrierName"]),
                    GroupName = Convert.ToString(rdr["GROUPNAME"]),
                    GroupNumber = Convert.ToString(rdr["GROUPNUM"]),
                    BenefitsUsed = Convert.ToDouble(rdr["BenefitsUsed"]) / 100,
                    DeductibleUsed = new InsuranceDeductibleWrapper() // Prim/Sec are at the person level.  No notion of this on a plan.
                    {
                        Person = null,
                        Lifetime = null,
                        Family = new InsuranceDeductibleInfo()
                        {
                            Standard = Convert.ToDouble(rdr["FAMDEDSTD"]),
                            Preventive = Convert.ToDouble(rdr["FAMDEDPRV"]),
                            Other = Convert.ToDouble(rdr["FAMDEDOTH"])
                        }
                    },
                    InsuredMembers = new List<InsuredPatient>() { patient },
                    PracticeID = Convert.ToInt32(rdr["CLINICID"]),
                    SubscriberDetail = subscriber
                };
            }
            catch (Exception e)
            {
                // Logs the message at Fatal and the stack trace only at Debug. It then rethrows
                // with throw;, so the caller sees the original exception and stack.
                Logger.Log(logger, string.Format("An exception occured populating object: {0}", e.Message), Logger.ELogLevel.Fatal);
                Logger.Log(logger, string.Format("Failed to populate insurance link object: {0}", e.StackTrace), Logger.ELogLevel.Debug);
                throw;
            }
        }
    }
}
