/*
 * Turns appointment DTOs into XML strings. One Convert overload builds a change set by comparing a
 * DTO with a known local state, the other builds a full appointment from a single DTO, and
 * ConvertNewPatientInfo builds new-patient details. Each path fills a DentrixAppointmentXml or
 * DentrixNewPatientInfoXml object, leaves fields unset where there is nothing to send, and passes
 * it to GenerateXmlForObject, which serializes it without namespaces or the XML declaration. ADA
 * codes are turned into procedure-code ids through the procCodes list given to the constructor,
 * while treatment procedure ids are attached as they are. Apart from that list, the converter
 * keeps no state between calls.
 */
using DallaTor.Common.DTO;
using DallaTor.Dentrix.DataObject;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace DallaTor.Dentrix.Converters
{
    public class AppointmentXmlConverter
    {
        /// <summary>
        /// Lookup table for ADA code to ProcedureCodeId, searched linearly with FirstOrDefault; an
        /// ADA code with no entry here is dropped from the output.
        /// </summary>
        private readonly List<DentrixProcedureCode> procCodes;

        public AppointmentXmlConverter(List<DentrixProcedureCode> procCodes)
        {
            this.procCodes = procCodes;
        }

        /// <summary>
        /// Builds a partial update. PatientId and AppointmentId are always written; every other
        /// field is written only when writeMe has a value that differs from localState, so
        /// unchanged fields stay unset. PatientId falls back to localState.PatientId.Value when
        /// writeMe has none, so both arguments must be non-null.
        /// </summary>
        public string Convert(AppointmentDTO writeMe, AppointmentDTO localState)
        {
            var xmlAppt = new DentrixAppointmentXml
            {
                PatientId = writeMe.PatientId ?? localState.PatientId.Value,
            };

            // Dates are compared as UTC calendar days formatted yyyy-MM-dd, so changing only the
            // time of day does not resend the date. A null local date always counts as a change.
            if (writeMe.AppointmentDate != null && (localState.AppointmentDate == null || writeMe.AppointmentDate.Value.ToUniversalTime().Date.ToString("yyyy-MM-dd") != localState.AppointmentDate.Value.ToUniversalTime().Date.ToString("yyyy-MM-dd")))
            {
                xmlAppt.AppointmentDate = writeMe.AppointmentDate.Value.ToUniversalTime();
            }

            // AppointmentId is required: Nullable .Value throws InvalidOperationException when
            // writeMe carries none.
            xmlAppt.AppointmentId = writeMe.AppointmentId.Value;

            // localState.AppointmentLength is read with .Value, so the local state must carry a
            // length whenever writeMe does.
            if (writeMe.AppointmentLength != null && writeMe.AppointmentLength.Value != localState.AppointmentLength.Value)
            {
                xmlAppt.AppointmentLength = writeMe.AppointmentLength.Value;
            }

            if (writeMe.OperatoryId != null && writeMe.OperatoryId != localState.OperatoryId)
            {
                xmlAppt.OperatoryId = writeMe.OperatoryId;
            }

            if (writeMe.AppointmentReason != null && writeMe.AppointmentReason != localState.AppointmentReason)
            {
                xmlAppt.AppointmentReason = writeMe.AppointmentReason;
            }

            // Only fills ProcCodeList, so running it between the scalar fields does not affect
            // them.
            ConvertApptReasonAttachments(writeMe, localState, xmlAppt);

            // Hour and minute are compared and written independently, so either can be sent
            // without the other; written values are taken from the UTC time.
            if (writeMe.AppointmentStart != null)
            {
                if (writeMe.AppointmentStart?.ToUniversalTime().Hour != localState.AppointmentStart?.Hour)
                {
                    xmlAppt.TimeHr = writeMe.AppointmentStart?.ToUniversalTime().Hour;
                }
                if (writeMe.AppointmentStart?.Minute != localState.AppointmentStart?.Minute)
                {
                    xmlAppt.TimeMin = writeMe.AppointmentStart?.ToUniversalTime().Minute;
                }
            }

            if (writeMe.ProviderId != null && writeMe.ProviderId != localState.ProviderId)
            {
                xmlAppt.ProviderId = writeMe.ProviderId;
            }

            if (writeMe.StaffId != null && writeMe.StaffId != localState.StaffId)
            {
                xmlAppt.StaffId = writeMe.StaffId;
            }

            if (writeMe.StatusId != null && writeMe.StatusId != localState.StatusId)
            {
                xmlAppt.Status = writeMe.StatusId;
            }

            return GenerateXmlForObject(xmlAppt);
        }

        /// <summary>
        /// Attaches procedures only when writeMe's list differs from localState's, meaning an entry
        /// is missing locally or the counts differ. When it differs, the whole writeMe list is
        /// attached, not just the new entries. Example: writeMe TxProcs [5, 7] against local [5, 7]
        /// adds nothing; against local [5] it adds both 5 and 7 as Type 1. A null or empty writeMe
        /// list adds nothing.
        /// </summary>
        private void ConvertApptReasonAttachments(AppointmentDTO writeMe, AppointmentDTO localState, DentrixAppointmentXml xmlAppt)
        {
            bool allTxProcMatch = true;
            if (writeMe.TxProcs?.Count > 0)
            {
                foreach (var reasonProcId in writeMe.TxProcs)
                {
                    if (!localState.TxProcs.Contains(reasonProcId))
                    {
                        allTxProcMatch = false;
                        break;
                    }
                }

                // The count check catches lists with no new entries: writeMe [5] against local [5,
                // 9] finds every entry, but 1 != 2, so [5] is sent.
                if (!allTxProcMatch || (writeMe.TxProcs?.Count != localState.TxProcs?.Count))
                {
                    foreach (var procid in writeMe.TxProcs)
                    {
                        if (xmlAppt.ProcCodeList == null)
                        {
                            xmlAppt.ProcCodeList = new List<AppointmentProcedureAttachmentXml>();
                        }
                        // Skips an id already attached, so a repeated id in writeMe produces one
                        // Type 1 entry.
                        if (xmlAppt.ProcCodeList?.FirstOrDefault(c => c.Type == 1 && c.Id == procid) == null)
                        {
                            xmlAppt.ProcCodeList.Add(new AppointmentProcedureAttachmentXml
                            {
                                Type = 1,
                                Id = procid
                            });
                        }
                    }
                }
            }

            // ADA codes follow the same changed-list rule, but each code is translated through
            // procCodes and attached as Type 0. Codes with no procCodes entry are skipped.
            if (writeMe.AdaCodes?.Count > 0)
            {
                bool allAdaCodesMatch = true;
                foreach (var adaCode in writeMe.AdaCodes)
                {
                    if (!localState.AdaCodes.Contains(adaCode))
                    {
                        allAdaCodesMatch = false;
                        break;
                    }
                }

                if (!allAdaCodesMatch || (writeMe.AdaCodes?.Count != localState.AdaCodes.Count))
                {
                    foreach (var adacode in writeMe.AdaCodes)
                    {
                        var proccode = procCodes.FirstOrDefault(p => p.AdaCode == adacode);
                        if (proccode != null)
                        {
                            if (xmlAppt.ProcCodeList == null)
                            {
                                xmlAppt.ProcCodeList = new List<AppointmentProcedureAttachmentXml>();
                            }
                            // The duplicate check uses the translated id, so two ADA codes that
                            // map to one procedure code give a single entry.
                            if (xmlAppt.ProcCodeList?.FirstOrDefault(c => c.Type == 0 && c.Id == proccode.ProcedureCodeId) == null)
                            {
                                xmlAppt.ProcCodeList.Add(new AppointmentProcedureAttachmentXml
                                {
                                    Type = 0,
                                    Id = proccode.ProcedureCodeId
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds XML for a patient not yet in the target system. Throws InvalidConstraintException
        /// when NewPatientInfo is null or the name yields fewer than two parts. Phones, address and
        /// email are optional, and only non-blank values are copied.
        /// </summary>
        public string ConvertNewPatientInfo(AppointmentDTO writeMe)
        {
            if (writeMe.NewPatientInfo != null)
            {
                var xmlNewPatientInfo = new DentrixNewPatientInfoXml();
                // Splitting on commas and spaces with empty parts removed reads last name, first
                // name, then middle initial. "Smith, John" gives LName Smith and FName John with
                // no MI.
                var nameSplit = writeMe.NewPatientInfo.PatientName?.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (nameSplit?.Length > 1 && !string.IsNullOrWhiteSpace(nameSplit.Last()) && !string.IsNullOrWhiteSpace(nameSplit.FirstOrDefault()))
                {
                    xmlNewPatientInfo.LName = nameSplit.FirstOrDefault();
                    xmlNewPatientInfo.FName = nameSplit[1];
                    // With three or more parts, the last one becomes MI and any parts between are
                    // appended to FName. "Smith, Mary Ann B" gives FName "Mary Ann" and MI B.
                    if (nameSplit.Length > 2)
                    {
                        xmlNewPatientInfo.MI = nameSplit.LastOrDefault();
                        for (var i= 2; i < nameSplit.Length - 1; i++)
                        {
                            xmlNewPatientInfo.FName += string.Format(" {0}", nameSplit[i]).TrimEnd();
                        }
                    }
                }
                else
                {
                    throw new InvalidConstraintException("New patient information is not present to convert, or name missing");
                }

                if (writeMe.NewPatientInfo?.PhoneNumbers?.Count > 0)
                {
                    // Keeps the first non-blank Home and the first non-blank Mobile number; later
                    // numbers of the same type and all other phone types are ignored.
                    foreach (var phone in writeMe.NewPatientInfo?.PhoneNumbers)
                    {
                        if (!string.IsNullOrWhiteSpace(phone.PhoneNumber))
                        { 
                            switch (phone.PhoneType)
                            {
                                case Phone.EPhoneType.Home:
                                    if (xmlNewPatientInfo.HPhone == null)
                                    {
                                        xmlNewPatientInfo.HPhone = phone.PhoneNumber;
                                    }
                                    break;

                                case Phone.EPhoneType.Mobile:
                                    if (xmlNewPatientInfo.MPhone == null)
                                    {
                                        xmlNewPatientInfo.MPhone = phone.PhoneNumber;
                                    }
                                    break;
                            }
                        }
                    }
                }

                if (writeMe.NewPatientInfo?.Addresses?.Count > 0)
                {
                    // Only the first address is used, and each of its parts is copied only when
                    // non-blank.
                    var address = writeMe.NewPatientInfo?.Addresses?.FirstOrDefault();
                    if (address != null)
                    {
                        if (!string.IsNullOrWhiteSpace(address.Street1))
                        {
                            xmlNewPatientInfo.Street1 = address.Street1;
                        }
                        if (!string.IsNullOrWhiteSpace(address.Street2))
                        {
                            xmlNewPatientInfo.Street2 = address.Street2;
                        }
                        if (!string.IsNullOrWhiteSpace(address.City))
                        {
                            xmlNewPatientInfo.City = address.City;
                        }
                        if (!string.IsNullOrWhiteSpace(address.State))
                        {
                            xmlNewPatientInfo.St = address.State;
                        }
                        if (!string.IsNullOrWhiteSpace(address.ZipCode))
                        {
                            xmlNewPatientInfo.Zip = address.ZipCode;
                        }
                    }
                }

                if (writeMe.NewPatientInfo?.EmailAdresses?.Count > 0)
                {
                    // Only the first email is considered; if it is blank, later entries are not
                    // tried.
                    var email = writeMe.NewPatientInfo?.EmailAdresses?.FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(email))
                    {
                        xmlNewPatientInfo.Email = email;
                    }
                }

                return GenerateXmlForObject(xmlNewPatientInfo);
            }

            throw new InvalidConstraintException("New patient information is not present to convert, or name missing");
        }

        /// <summary>
        /// Builds a complete appointment from one DTO with no comparison. Fields at their default
        /// value (DateTime.MinValue, zero, null or blank) are left unset, and a null writeMe
        /// returns an empty string instead of XML.
        /// </summary>
        public string Convert(AppointmentDTO writeMe)
        {
            if (writeMe != null)
            {
                var xmlAppt = new DentrixAppointmentXml();


                // A null date also passes this check, and the ?. then leaves AppointmentDate null.
                // Only the UTC date part is written.
                if (writeMe.AppointmentDate != DateTime.MinValue)
                {
                    xmlAppt.AppointmentDate = writeMe.AppointmentDate?.ToUniversalTime().Date;
                }

                if (!string.IsNullOrWhiteSpace(writeMe.OperatoryId))
                {
                    xmlAppt.OperatoryId = writeMe.OperatoryId;
                }

                if (!string.IsNullOrWhiteSpace(writeMe.ProviderId))
                {
                    xmlAppt.ProviderId = writeMe.ProviderId;
                }

                if (writeMe.Amount != 0.0M)
                {
                    xmlAppt.Amount = writeMe.Amount;
                }

                if(writeMe.AppointmentLength != 0)
                {
                    xmlAppt.AppointmentLength = writeMe.AppointmentLength;
                }

                // Both TimeHr and TimeMin come from the UTC time.
                if (writeMe.AppointmentStart != DateTime.MinValue)
                {
                    xmlAppt.TimeHr = writeMe.AppointmentStart?.ToUniversalTime().Hour;
                    xmlAppt.TimeMin = writeMe.AppointmentStart?.ToUniversalTime().Minute;
                }

                if (!string.IsNullOrEmpty(writeMe.AppointmentReason))
                {
                    xmlAppt.AppointmentReason = writeMe.AppointmentReason;
                }

                if (!string.IsNullOrWhiteSpace(writeMe.StaffId))
                {
                    xmlAppt.StaffId = writeMe.StaffId;
                }

                if (writeMe.PatientId != 0)
                {
                    xmlAppt.PatientId = System.Convert.ToInt32(writeMe.PatientId);
                }

                // Unknown ADA codes are skipped, and codes mapping to an already attached
                // ProcedureCodeId are added only once.
                if (writeMe.AdaCodes?.Count > 0)
                {
                    foreach (var adacode in writeMe.AdaCodes)
                    {
                        var proccode = procCodes.FirstOrDefault(p => p.AdaCode == adacode);
                        if (proccode != null)
                        {
                            if (xmlAppt.ProcCodeList == null)
                            {
                                xmlAppt.ProcCodeList = new List<AppointmentProcedureAttachmentXml>();
                            }
                            if (xmlAppt.ProcCodeList?.FirstOrDefault(c => c.Type == 0 && c.Id == proccode.ProcedureCodeId) == null)
                            {
                                xmlAppt.ProcCodeList.Add(new AppointmentProcedureAttachmentXml
                                {
                                    Type = 0,
                                    Id = proccode.ProcedureCodeId
                                });
                            }
                        }
                    }
                }

                // Treatment ids are appended as Type 1 after the ADA entries, with no duplicate
                // check, so a repeated id appears twice.
                if (writeMe.TxProcs?.Count > 0)
                {
                    foreach (var procid in writeMe.TxProcs)
                    {
                        if (xmlAppt.ProcCodeList == null)
                        {
                            xmlAppt.ProcCodeList = new List<AppointmentProcedureAttachmentXml>();
                        }
                        xmlAppt.ProcCodeList.Add(new AppointmentProcedureAttachmentXml
                        {
                            Type = 1,
                            Id = procid
                        });
                    }
                }
                return GenerateXmlForObject(xmlAppt);
            }
            return string.Empty;
        }

        /// <summary>
        /// Serializes obj with XmlSerializer for its runtime type, passing an empty namespace
        /// mapping so no xmlns attributes are written. StringWriter reports UTF-16, so the
        /// serializer writes the utf-16 declaration, which Replace strips together with the
        /// following newline. The result keeps the single leading space written before
        /// serialization, and a null obj gives an empty string.
        /// </summary>
        private static string GenerateXmlForObject(object obj)
        {
            if (obj == null)
                return "";

            XmlSerializer xs = new XmlSerializer(obj.GetType());
            using (var sww = new StringWriter())
            {
                var xmlns = new XmlSerializerNamespaces();
                xmlns.Add("", "");
                sww.Write(" ");
                xs.Serialize(sww, obj, xmlns);
                return sww.ToString().Replace(string.Format("<?xml version=\"1.0\" encoding=\"utf-16\"?>{0}", Environment.NewLine), string.Empty);//this replacement is to get rid of xml headers
            }
        }
    }
}
