-- A small practice for runs and tests of the Dentrix database stand-in.
SET search_path = admin;

INSERT INTO rsc (idnum, rscid, rsctype, rscclass, practicename, title, lastname, firstname, mi, street1, city, state, zipcode, phone, specialty, email, automodifiedtimestamp) VALUES
 (1, 'PRAC', 0, 0, 'Maple Street Dental', 'Main Office', '', '', '', '12 Maple Street', 'Springfield', 'IL', '62701', '2175550100', 0, '', '2026-01-05 09:00'),
 (2, 'DDS1', 1, 0, '', 'DDS', 'Okafor', 'Grace', 'A', '12 Maple Street', 'Springfield', 'IL', '62701', '2175550101', 1, 'grace@maple.example', '2026-01-05 09:00'),
 (3, 'HYG1', 1, 1, '', 'RDH', 'Lindqvist', 'Erik', '', '12 Maple Street', 'Springfield', 'IL', '62701', '2175550102', 2, '', '2026-01-05 09:00'),
 (4, 'STF1', 2, 0, '', 'Front Desk', 'Moreau', 'Claire', '', '', '', '', '', '2175550103', 0, '', '2026-01-05 09:00'),
 (5, 'OP01', 3, 0, '', 'Operatory 1', '', '', '', '', '', '', '', '', 0, '', '2026-01-05 09:00'),
 (6, 'OP02', 3, 0, '', 'Operatory 2', '', '', '', '', '', '', '', '', 0, '', '2026-01-05 09:00');
SELECT setval('rsc_idnum_seq', 6);

INSERT INTO fulldef (defid, deftype, descript, automodifiedtimestamp) VALUES
 (1, 25, 'General Dentistry', '2026-01-05 09:00'), (2, 25, 'Hygiene', '2026-01-05 09:00'),
 (1, 6, 'Check Payment', '2026-01-05 09:00'), (2, 6, 'Credit Card Payment', '2026-01-05 09:00'),
 (1, 9, 'Professional Courtesy', '2026-01-05 09:00');

INSERT INTO erxprovinfo (providerid) VALUES ('DDS1');

INSERT INTO address (addrid, street1, street2, city, state, zipcode, phone, automodifiedtimestamp) VALUES
 (1, '48 Oak Avenue', 'Apt 2', 'Springfield', 'IL', '62702', '2175550111', '2026-02-01 10:00'),
 (2, '7 Birch Lane', '', 'Chatham', 'IL', '62629', '2175550122', '2026-02-01 10:00');
SELECT setval('address_addrid_seq', 2);

INSERT INTO patient (patid, patguid, firstname, lastname, mi, prefname, guarid, isguar, gender, isinssubcriber, status, provid1, provid2,
                     firstvisitdate, lastvisitdate, birthdate, addrid, pager, emailaddr, workphone, workext, ssn, priminsuredid, priminsrel,
                     primstdded, primbenefits, automodifiedtimestamp) VALUES
 (1, '6f1c9a52-3c57-4a11-9d0e-1c2b3a4d5e01', 'Daniel', 'Hartley', 'J', 'Dan', 1, 1, 1, 1, 1, 'DDS1', 'HYG1',
  '2019-04-12', '2026-01-20', '1978-06-30', 1, '2175550112', 'dan.hartley@mail.example', '2175550113', '12', '111-22-3333', 1, 0, 5000, 12000, '2026-02-01 10:00'),
 (2, '6f1c9a52-3c57-4a11-9d0e-1c2b3a4d5e02', 'Nora', 'Hartley', '', '', 1, 0, 2, 0, 1, 'DDS1', 'HYG1',
  '2019-04-12', '2026-01-20', '2012-09-14', 1, '', '', '', '', '', 1, 2, 0, 3000, '2026-02-01 10:00'),
 (3, '6f1c9a52-3c57-4a11-9d0e-1c2b3a4d5e03', 'Samuel', 'Ibarra', '', 'Sam', 3, 1, 1, 0, 1, 'DDS1', '',
  '2023-08-02', '2025-11-03', '1990-01-17', 2, '', 'sam.ibarra@mail.example', '', '', '', 0, 0, 0, 0, '2026-02-01 10:00');
SELECT setval('patient_patid_seq', 3);
-- Nora's medical insurance is on her father's plan too
UPDATE patient SET primmedinsuredid = 1, primmedinsrel = 2 WHERE patid = 2;

INSERT INTO inscarrier (insid, instype, insconame, groupname, groupnum, instableid, renewmon, feesched, payerid, maxcovperson, maxcovfam,
                        stddedperperson, stddedperfam, street1, city, state, zipcode, phone, phoneext, automodifiedtimestamp) VALUES
 (1, 0, 'Prairie Dental Mutual', 'Springfield Schools', 'G-1042', 1, 1, NULL, '60054', 150000, 400000, 50, 150,
  'PO Box 900', 'Chicago', 'IL', '60601', '8005550190', '', '2026-01-10 08:00');
SELECT setval('inscarrier_insid_seq', 1);

INSERT INTO insured (insuredid, inspartyid, insplanid, idnum, fambenefits, famstddedmet, automodifiedtimestamp) VALUES
 (1, 1, 1, 'PDM-884-21', 15000, 50, '2026-01-10 08:00');
SELECT setval('insured_insuredid_seq', 1);

INSERT INTO proccode (proccodeid, adacode, descript, automodifiedtimestamp) VALUES
 (1, 'D0120', 'Periodic oral evaluation', '2026-01-05 09:00'),
 (2, 'D1110', 'Prophylaxis - adult', '2026-01-05 09:00'),
 (3, 'D2391', 'Resin composite - one surface, posterior', '2026-01-05 09:00');
INSERT INTO proccode (proccodeid, adacode, descript, multicode, multinumofcodes, multicode1id, multicode2id, automodifiedtimestamp) VALUES
 (4, 'XRECALL', 'Recall visit', 1, 2, 1, 2, '2026-01-05 09:00');
SELECT setval('proccode_proccodeid_seq', 4);

INSERT INTO fullproclog (procid, createdate, procdate, patid, guarid, provid, chartstatus, proclogclass, proclogorder, proccodeid, claimid,
                         amt, toothrangestart, toothrangeend, surfo, surfacestring, automodifiedtimestamp, startdate, completiondate) VALUES
 (1, '2026-01-20 09:10', '2026-01-20', 1, 1, 'DDS1', 102, 0, 0, 1, 0, 65.00, 0, 0, 0, '\x00', '2026-01-20 12:00', '2026-01-20', '2026-01-20'),
 (2, '2026-01-20 09:40', '2026-01-20', 1, 1, 'HYG1', 102, 0, 0, 2, 0, 110.00, 0, 0, 0, '\x00', '2026-01-20 12:00', '2026-01-20', '2026-01-20'),
 (3, '2026-01-20 10:00', '2026-01-20', 2, 1, 'DDS1', 105, 0, 0, 3, 0, 180.00, 30, 30, 1, '\x02', '2026-01-20 12:00', NULL, NULL),
 (4, '2026-01-20 10:30', '2026-01-20', 0, 1, 'DDS1', 90, 1, 1, 1, 0, -50.00, 0, 0, 0, '\x00', '2026-01-20 12:00', NULL, NULL),
 (5, '2026-01-21 08:00', '2026-01-21', 0, 1, 'DDS1', 90, 2, 1, 2, 0, -10.00, 0, 0, 0, '\x00', '2026-01-21 12:00', NULL, NULL),
 (6, '2026-01-25 08:00', '2026-01-25', 1, 1, 'DDS1', 90, 3, 0, 0, 7, -120.00, 0, 0, 0, '\x00', '2026-01-25 12:00', NULL, NULL),
 (7, '2026-01-31 08:00', '2026-01-31', 0, 3, 'DDS1', 90, 4, 0, 3, 0, 2.50, 0, 0, 0, '\x00', '2026-01-31 12:00', NULL, NULL);
SELECT setval('fullproclog_procid_seq', 7);

INSERT INTO aging (guarid, aging0to30, aging31to60, aging61to90, aging91plus, agingdate, lastpaydate, billingtype, automodifiedtimestamp) VALUES
 (1, 125.00, 0, 0, 0, '2026-02-01', '2026-01-20', 1, '2026-02-01 06:00'),
 (3, 0, 2.50, 0, 0, '2026-02-01', NULL, 1, '2026-02-01 06:00');

INSERT INTO appt (apptid, apptdate, timehr, timemin, apptlen, opid, provid, staffid, amt, patid, apptreason, codetype1, codeid1, automodifiedtimestamp) VALUES
 (1, '2026-03-02', 9, 0, 60, 'OP01', 'DDS1', 'STF1', 180.00, 2, 'Filling', 1, 3, '2026-02-10 11:00'),
 (2, '2026-03-02', 10, 30, 30, 'OP02', 'HYG1', '', 110.00, 1, 'Cleaning', 0, 0, '2026-02-10 11:00');
SELECT setval('appt_apptid_seq', 2);

INSERT INTO clinicalnote (cnotesid, patid, provid, createdatetime, entrydatetime, lockeddate, notetext, automodifiedtimestamp) VALUES
 (1, 1, 'DDS1', '2026-01-20 09:30', '2026-01-20 09:30', '2026-01-21 08:00', 'Periodic exam, no findings.', '2026-01-21 08:00'),
 (2, 2, 'DDS1', '2026-01-20 10:05', '2026-01-20 10:05', NULL, 'Occlusal caries on #30, composite planned.', '2026-01-20 10:05');

-- weekly defaults for the practice, one provider and one operatory, and one week with an exception
INSERT INTO rscuse (rscid, rsctype, rscdate, automodifiedtimestamp) VALUES
 ('PRAC', 0, NULL, '2026-01-05 09:00'), ('DDS1', 1, NULL, '2026-01-05 09:00'), ('OP01', 3, NULL, '2026-01-05 09:00'),
 ('DDS1', 1, '2026-03-01', '2026-02-15 09:00');
INSERT INTO rscsched (rscid, rsctype, schedday, start1, end1, start2, end2, automodifiedtimestamp)
SELECT r.rscid, r.rsctype, d, '08:00', '12:00', '13:00', '17:00', '2026-01-05 09:00'
  FROM (VALUES ('PRAC', 0), ('DDS1', 1), ('OP01', 3)) r(rscid, rsctype), generate_series(1, 5) d;
INSERT INTO rscsched (rscid, rsctype, schedexceptiondate, closedflag, start1, end1, automodifiedtimestamp) VALUES
 ('DDS1', 1, '2026-03-04', 1, NULL, NULL, '2026-02-15 09:00');
