/*
 * Turns a DbException into a DentrixDataException whose message pairs a numeric code with readable
 * text. The code is the exception's ErrorCode, or for ODBC errors the first error's NativeError; a
 * switch over known 51xxx and 52xxx codes swaps in a fixed message, while unknown codes keep the
 * original message. Convert never returns normally: every path ends in a throw, with the original
 * exception kept as the inner exception.
 */
using System;

namespace DallaTor.Dentrix.DentrixAPI
{
    internal static class DentrixErrorConverter
    {
		/// <summary>
		/// Translates Database exceptions into something useful for the client.
		/// </summary>
		public static void Convert(System.Data.Common.DbException dbException)
		{
			// Starting from the provider's ErrorCode and message means a code absent from the
			// switch still yields a usable message.
			int returnCode = dbException.ErrorCode;
			string returnError = dbException.Message;

			// For ODBC the generic ErrorCode is replaced by the native error number from the first
			// entry in Errors, which is the number the cases below match.
			if(dbException as System.Data.Odbc.OdbcException != null)
				returnCode = (dbException as System.Data.Odbc.OdbcException).Errors[0].NativeError;

			// Only the text changes in the switch; returnCode keeps its value for the final
			// message. Example: NativeError 51001 gives "51001: Patient Not Found".
			switch (returnCode)
			{
				// 51001 to 51003 cover patient and referring-patient lookups.
				case 51001:
					returnError = "Patient Not Found";
					break;
				case 51002:
					returnError = "Patient Is Archived";
					break;
				case 51003:
					returnError = "Referring Patient is Archived";
					break;
				// 51101 to 51105 cover operatory, staff and provider checks; their case order does
				// not affect which case matches.
				case 51104:
					returnError = "Operatory not found.";
					break;
				case 51105:
					returnError = "EXCEPTION_INVALID_STAFFID";
					break;
				case 51101:
					returnError = "Provider Not Found";
					break;
				case 51102:
					returnError = "Provider Inactive";
					break;
				case 51103:
					returnError = "Secondary Provider Not Allowed";
					break;
				// 51201 to 51502 cover notes, prescriptions, referral sources and referrals,
				// contact types and journals.
				case 51201:
					returnError = "Note Not Found";
					break;
				case 51301:
					returnError = "RX Definition Not Found";
					break;
				case 51302:
					returnError = "Patient RX Not Found";
					break;
				case 51401:
					returnError = "Referral Source Not Found";
					break;
				case 51402:
					returnError = "Referral Speciality ID Not Found";
					break;
				case 51403:
					returnError = "Referral Not Found";
					break;
				case 51404:
					returnError = "Referral Last Name Required";
					break;
				case 51405:
					returnError = "Invalid Non-Person Flag";
					break;
				case 51501:
					returnError = "Invalid Contact Type";
					break;
				case 51502:
					returnError = "Journal Not Found";
					break;
				// 51601 to 51604 are appointment and note lookups, 51701 a locked database and
				// 51801 a missing claim.
				case 51601:
					returnError = "Appointment cannot be found";
					break;
				case 51602:
					returnError = "Invalid appointment status code.";
					break;
				case 51603:
					returnError = "Appointment Note Not Found";
					break;
				case 51604:
					returnError = "Appointment Day Note Not Found";
					break;
				case 51701:
					returnError = "Database Locked";
					break;
				case 51801:
					returnError = "Claim not found";
					break;
				// 52001 to 52013 cover archiving and family rules plus billing type, alert type,
				// name and guarantor checks; the limit of 18 in 52012 appears only in the message
				// text and nothing here checks it.
				case 52001:
					returnError = "Payment Plan still exist.";
					break;
				case 52002:
					returnError = "Future Due Payment Plan still exist.";
					break;
				case 52003:
					returnError = "The patient/guarantor must have a zero balance to be archived.";
					break;
				case 52004:
					returnError = "A guarantor cannot be archived without first archiving other family members.";
					break;
				case 52007:
					returnError = "Patients with appointments in the future cannot be archived.  Delete the Future Appointments before attempting to archive.";
					break;
				case 52008:
					returnError = "Patient does not hold insurance for the given insured record.";
					break;
				case 52009:
					returnError = "Invalid Billing Type.";
					break;
				case 52010:
					returnError = "Invalid Patient Alert Type.";
					break;
				case 52011:
					returnError = "Invalid Name.";
					break;
				case 52012:
					returnError = "Max Family Size Exceeded (18)";
					break;
				case 52013:
					returnError = "Patient is not a Guarantor";
					break;
				// 52100 is an employer lookup; 52200 to 52215 cover insurance, claim status,
				// procedure ranges, deductibles, co-pay and coverage tables.
				case 52100:
					returnError = "Unable to locate employer.";
					break;
				case 52200:
					returnError = "Unable to locate insurance.";
					break;
				case 52201:
					returnError = "Outstanding insurance claims.";
					break;
				case 52202:
					returnError = "Insured Record cannot be found.";
					break;
				case 52203:
					returnError = "Invalid claim status.";
					break;
				case 52204:
					returnError = "Cannot apply sent status unless the claim is SENT.";
					break;
				case 52205:
					returnError = "Invalid Insurance Table Name definition id.";
					break;
				case 52206:
					returnError = "Invalid procedure range.";
					break;
				case 52207:
					returnError = "Procedure range cannot overlap existing entries";
					break;
				case 52208:
					returnError = "Invalid Deductible Type ID.";
					break;
				case 52209:
					returnError = "Co-pay value must be greater or equal to 0 but less than 100,000.";
					break;
				case 52210:
					returnError = "Coverage Table Entry could not be found.";
					break;
				case 52211:
					returnError = "Invalid Ded Coverage Identifier.";
					break;
				case 52212:
					returnError = "Invalid Claim Deadline Interval Identifier.";
					break;
				case 52213:
					returnError = "Invalid Co-pay option.";
					break;
				case 52214:
					returnError = "Medical Insurance not supported.";
					break;
				case 52215:
					returnError = "Patient does not assigned to this insurance.";
					break;
				// 52300 to 52334 validate appointments: length, resource class and state,
				// operatory and provider conflicts, patient identifiers, reasons, time fields,
				// amounts, XML parsing and breaking rules.
				case 52300:
					returnError = "Appointment Length exceeds minute maximum.";
					break;
				case 52301:
					returnError = "Resource does not match class.";
					break;
				case 52302:
					returnError = "Resource does not match active/inactive state.";
					break;
				case 52303:
					returnError = "Operatory is already in use at requested time.";
					break;
				case 52304:
					returnError = "Provider is over booked at requested time.  Another scheduling is not permitted.";
					break;
				case 52305:
					returnError = "Appointment ID must be a valid scheduled appointment.";
					break;
				case 52306:
					returnError = "Invalid Appointment Flag";
					break;
				case 52307:
					returnError = "Invalid Initial Reason";
					break;
				case 52308:
					returnError = "Invalid Appointment Type";
					break;
				case 52309:
					returnError = "Invalid Appointment FollowUp";
					break;
				case 52310:
					returnError = "Procedure not assocated with Appointment Patient.";
					break;
				case 52311:
					returnError = "Too many patient identifiers provided.";
					break;
				case 52312:
					returnError = "Appointment Patient cannot be changed!";
					break;
				case 52313:
					returnError = "Insufficient Patient identifiers provided.";
					break;
				case 52314:
					returnError = "Insufficient reason info provided.";
					break;
				case 52315:
					returnError = "Invalid Appointment Reason Type Code";
					break;
				case 52316:
					returnError = "Invalid Appointment Reason Code";
					break;
				case 52317:
					returnError = "Appointment Patient Name Missing";
					break;
				case 52318:
					returnError = "Appointment Phone Number Invalid";
					break;
				case 52319:
					returnError = "Appointment Time Hour Invalid";
					break;
				case 52320:
					returnError = "Appointment Time Minute Invalid";
					break;
				case 52321:
					returnError = "Auto UpdateCC Invalid";
					break;
				case 52322:
					returnError = "Invalid Appointment Pattern";
					break;
				case 52323:
					returnError = "Invalid Referral Type";
					break;
				case 52324:
					returnError = "Invalid Amount Format";
					break;
				case 52325:
					returnError = "Invalid Amount";
					break;
				case 52326:
					returnError = "Invalid Appointment Broken Class";
					break;
				case 52327:
					returnError = "Invalid Pinboard Flag";
					break;
				case 52328:
					returnError = "Existing Procedures cannot be attached more than once to an appointment";
					break;
				case 52329:
					returnError = "Error inserting new appointment record";
					break;
				case 52330:
					returnError = "Invalid Appointment Set Amount";
					break;
				case 52331:
					returnError = "Error occurred attempting to parse Appointment XML";
					break;
				case 52332:
					returnError = "Operatory cannot be cleared when apptdate != null";
					break;
				case 52333:
					returnError = "Appointments must be broken using the sp_breakappointment function";
					break;
				case 52334:
					returnError = "Completed Appointments cannot be broken";
					break;
				// 52400 to 52402 concern lab cases; 52450 to 52457 reject invalid payment, chart
				// status, procedure, adjustment, tax and diagnostic definitions.
				case 52400:
					returnError = "LabCase not found";
					break;
				case 52401:
					returnError = "LabCase link type not valid for this operation";
					break;
				case 52402:
					returnError = "Attaching Lab Patient must match the Appointment Patient.";
					break;
				case 52450:
					returnError = "Invalid Payment Type definition specified.";
					break;
				case 52451:
					returnError = "Invalid ChartStatus definition specified.";
					break;
				case 52452:
					returnError = "Invalid Procedure Alternate Code specified.";
					break;
				case 52453:
					returnError = "Invalid Adjustment Type specified.";
					break;
				case 52454:
					returnError = "Invalid Procedure Code ID specified.";
					break;
				case 52455:
					returnError = "Invalid Tax Adj/Discount Code specified.";
					break;
				case 52456:
					returnError = "Invalid Diagnostic Code Category specified.";
					break;
				case 52457:
					returnError = "Invalid Procedure Code Type";
					break;
				// 52600 and 52601 concern provider specialty and provider totals.
				case 52600:
					returnError = "Invalid Provider Specialty ID";
					break;
				case 52601:
					returnError = "Provider Totals could not be read";
					break;
				// 52900 to 52915 are general field checks covering dates, definitions, fee
				// schedules, addresses, string content, state, email, zip codes, record creation,
				// continuing care, empty strings and percentages.
				case 52900:
					returnError = "Unable to parse DateTime string";
					break;
				case 52901:
					returnError = "Invalid Definition";
					break;
				case 52902:
					returnError = "Invalid Fee Schedule Name ID";
					break;
				case 52903:
					returnError = "Invalid AddressID";
					break;
				case 52904:
					returnError = "Malicious String";
					break;
				case 52905:
					returnError = "Invalid State";
					break;
				case 52906:
					returnError = "Invalid Email Address Length.";
					break;
				case 52907:
					returnError = "Invalid EmailAddress Pattern.";
					break;
				case 52908:
					returnError = "Invalid Zip Code.";
					break;
				case 52909:
					returnError = "Could not create Address rec.";
					break;
				case 52910:
					returnError = "Could not create Note rec.";
					break;
				case 52911:
					returnError = "Invalid Continuing Care Type ID.";
					break;
				case 52912:
					returnError = "Unable to insert rec";
					break;
				case 52913:
					returnError = "Invalid Date";
					break;
				case 52914:
					returnError = "Empty String Provided";
					break;
				case 52915:
					returnError = "Not a valid percent value. Value must be between 0-100.";
					break;
			}
			// The message is "{code}: {text}"; an OdbcException with NativeError 52303 becomes
			// "52303: Operatory is already in use at requested time.", and an unmapped code
			// carries the original exception message as its text.
			throw new DentrixDataException(string.Format("{0}: {1}", returnCode, returnError), dbException);
		}
	}
}
