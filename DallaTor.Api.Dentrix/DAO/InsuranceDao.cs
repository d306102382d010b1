/*
 * Reads insurance carriers from admin.inscarrier, skipping INSID 0, and maps each row to an
 * InsuranceCarrier with nested maximum-benefit and deductible objects. The base query ends in an
 * open WHERE clause, so both query builders add their filter with AND. It also selects a constant
 * 1 as INSDB, which becomes PracticeID. Populate logs any mapping failure and returns null instead
 * of throwing, so callers must skip null results.
 */
using DallaTor.Common.Data;
using DallaTor.Common.Enums;
using DallaTor.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;

namespace DallaTor.Dentrix.DAO
{
    public class InsuranceDao : IDataQueryable
    {
        /// <summary>
        /// The aliases here must match the names Populate reads, such as renewmon read as
        /// renewalmonth and PHONEEXT read as ext. Populate writes these names in lower case and
        /// relies on the reader matching names without regard to case. The suffix 2 marks
        /// preventive deductibles, 3 other deductibles and LT lifetime deductibles, as the inline
        /// notes say.
        /// </summary>
        const string GetInsuranceCarrierBaseQuery =
@"SELECT
   ins.automodifiedtimestamp,
   ins.INSID,
   1 as INSDB,
   ins.INSTYPE,
   ins.INSCONAME,
   ins.GROUPNAME,
   ins.GROUPNUM,
   ins.INSTABLEID,
   ins.renewmon as RenewalMonth,
   ISNULL(FEESCHED, 0) FEESCHEDID,
   ins.PAYERID as PayorID,
   ins.MAXCOVPERSON,
   ins.MAXCOVFAM,
   ins.stddedperperson as DEDPERPERSON, --standard 
   ins.prvdedperperson as DEDPERPERSON2,   --preventive
   ins.otherdedperperson as DEDPERPERSON3,   --other
   ins.stddedperfam as DEDPERFAMILY,   --standard
   ins.prvdedperfam as DEDPERFAMILY2,   --preventive
   ins.otherdedperfam as DEDPERFAMILY3,   --other
   ins.stddedperpersonlt as DEDPERPERSONLT,   --standard
   ins.prvdedperpersonlt DEDPERPERSON2LT,   --preventive
   ins.otherdedperpersonlt DEDPERPERSON3LT,   --other
   ins.STREET1,
   ins.STREET2,
   ins.CITY,
   ins.STATE,
   ins.ZIPCODE,
   ins.PHONE,
   ins.PHONEEXT as ext,
   '' as EMAIL 
FROM
   admin.inscarrier ins 
WHERE
   ins.INSID != 0 ";

        public string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams)
        {
            // Binds the timestamp to the single ? marker in the returned SQL.
            queryParams.Add(new Tuple<string, object>("lastModTime", lastModTime));
            return $"{GetInsuranceCarrierBaseQuery} AND ins.automodifiedtimestamp >= ?";
        }

        public string GetMinMaxSelectQuery(int min, int max)
        {
            // The range is inclusive but still filtered by INSID != 0, so min 0 and max 50 returns
            // carriers 1 through 50.
            return $"{GetInsuranceCarrierBaseQuery} AND ins.INSID BETWEEN {min} AND {max}";
        }

        public DataObjectBase Populate(IDataReader rdr)
        {
            try
            {
                // Maximum coverage amounts are divided by 100.0, so a stored 150000 becomes
                // 1500.0. Deductibles are copied without scaling, and the lifetime maximum is
                // fixed at 0.
                return new InsuranceCarrier
                {
                    automodifiedtimestamp = Convert.ToDateTime(rdr["automodifiedtimestamp"]),
                    CarrierID = Convert.ToInt32(rdr["insid"]),
                    PracticeID = Convert.ToInt32(rdr["insdb"]),
                    InsuranceType = Convert.ToInt32(rdr["instype"]),
                    CarrierName = Convert.ToString(rdr["insconame"]),
                    GroupName = Convert.ToString(rdr["groupname"]),
                    GroupNumber = Convert.ToString(rdr["groupnum"]),
                    CoverageTableId = Convert.ToInt32(rdr["instableid"]),
                    RenewalMonth = Convert.ToInt32(rdr["renewalmonth"]),
                    PayorId = Convert.ToString(rdr["payorid"]),
                    Address1 = Convert.ToString(rdr["street1"]),
                    Address2 = Convert.ToString(rdr["street2"]),
                    City = Convert.ToString(rdr["city"]),
                    State = Convert.ToString(rdr["state"]),
                    Zipcode = Convert.ToString(rdr["zipcode"]),
                    WorkPhone = Convert.ToString(rdr["phone"]),
                    WorkExt = Convert.ToString(rdr["ext"]),
                    MaxBenfits = new InsuranceBenefitData
                    {
                        Family = Convert.ToDouble(rdr["MAXCOVFAM"]) / 100.0,
                        Person = Convert.ToDouble(rdr["MAXCOVPERSON"]) / 100.0,
                        Lifetime = 0
                    },
                    DeductibleInfo = new InsuranceDeductibleWrapper
                    {
                        Person = new InsuranceDeductibleInfo
                        {
                            //Preventive and Other are DENTRIX specific concepts
                            Standard = Convert.ToDouble(rdr["DEDPERPERSON"]),
                            Preventive = Convert.ToDouble(rdr["DEDPERPERSON2"]),
                            Other = Convert.ToDouble(rdr["DEDPERPERSON3"])
                        },
                        Family = new InsuranceDeductibleInfo
                        {
                            Standard = Convert.ToDouble(rdr["DEDPERFAMILY"]),
                            Preventive = Convert.ToDouble(rdr["DEDPERFAMILY2"]),
                            Other = Convert.ToDouble(rdr["DEDPERFAMILY3"])
                        },
                        Lifetime = new InsuranceDeductibleInfo
                        {
                            Standard = Convert.ToDouble(rdr["DEDPERPERSONLT"]),
                            Preventive = Convert.ToDouble(rdr["DEDPERPERSON2LT"]),
                            Other = Convert.ToDouble(rdr["DEDPERPERSON3LT"])
                        }
                    }
                };
            }
            catch (Exception ex)
            {
                // The message is logged at Info and the stack trace at Debug, and execution then
                // falls through to the null return below.
                Logger.Log(logger, $"Failed to populate Insurance Carrier object from Dentrix: {ex.Message}", Logger.ELogLevel.Info);
                Logger.Log(logger, $"Failed to populate Insurance Carrier object from Dentrix: {ex.StackTrace}", Logger.ELogLevel.Debug);
            }

            // Reached only when mapping failed, since a successful build returns inside the try.
            return null;
        }

        /// <summary>
        /// One logger is shared by all instances through this static field.
        /// </summary>
        private static object logger = Logger.GetLogger(typeof(InsuranceDao));
    }
}
