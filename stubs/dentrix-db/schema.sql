-- Stand-in for Dentrix's practice database (schema admin) on PostgreSQL: the tables and columns the
SET client_min_messages = warning;
-- plug-in's queries read and write, and the stored procedures it calls, doing that work on these
-- tables. Reached through unixODBC and Debian's odbc-postgresql driver.
DROP SCHEMA IF EXISTS admin CASCADE;
CREATE SCHEMA admin;

-- the SQL Server function the plug-in's queries use
CREATE OR REPLACE FUNCTION public.isnull(value anyelement, fallback anyelement) RETURNS anyelement
    LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE(value, fallback)';

-- resources: 0 practice, 1 provider, 2 staff, 3 operatory
CREATE TABLE admin.rsc (
    idnum serial PRIMARY KEY, rscid varchar(4) NOT NULL, rsctype smallint NOT NULL, rscclass smallint NOT NULL DEFAULT 0,
    practicename varchar(60) NOT NULL DEFAULT '', title varchar(40) NOT NULL DEFAULT '',
    lastname varchar(40) NOT NULL DEFAULT '', firstname varchar(40) NOT NULL DEFAULT '', mi varchar(2) NOT NULL DEFAULT '',
    street1 varchar(60) NOT NULL DEFAULT '', street2 varchar(60) NOT NULL DEFAULT '', city varchar(40) NOT NULL DEFAULT '',
    state varchar(2) NOT NULL DEFAULT '', zipcode varchar(10) NOT NULL DEFAULT '', country varchar(20) NOT NULL DEFAULT '',
    phone varchar(20) NOT NULL DEFAULT '', phoneext varchar(6) NOT NULL DEFAULT '', ssn varchar(11) NOT NULL DEFAULT '',
    specialty int NOT NULL DEFAULT 0, isnonperson smallint NOT NULL DEFAULT 0, inactive smallint NOT NULL DEFAULT 0,
    provnum varchar(20) NOT NULL DEFAULT '', email varchar(60) NOT NULL DEFAULT '',
    automodifiedtimestamp timestamp NOT NULL DEFAULT now());

CREATE TABLE admin.fulldef (defid int NOT NULL, deftype int NOT NULL, descript varchar(60) NOT NULL,
    automodifiedtimestamp timestamp NOT NULL DEFAULT now(), PRIMARY KEY (deftype, defid));

CREATE TABLE admin.erxprovinfo (providerid varchar(4) PRIMARY KEY);

CREATE TABLE admin.address (
    addrid serial PRIMARY KEY, street1 varchar(60) NOT NULL DEFAULT '', street2 varchar(60) NOT NULL DEFAULT '',
    city varchar(40) NOT NULL DEFAULT '', state varchar(2) NOT NULL DEFAULT '', zipcode varchar(10) NOT NULL DEFAULT '',
    phone varchar(20) NOT NULL DEFAULT '', automodifiedtimestamp timestamp NOT NULL DEFAULT now());

CREATE TABLE admin.patient (
    patid serial PRIMARY KEY, patguid varchar(36) NOT NULL DEFAULT gen_random_uuid()::text,
    firstname varchar(40) NOT NULL DEFAULT '', lastname varchar(40) NOT NULL DEFAULT '', mi varchar(2) NOT NULL DEFAULT '',
    prefname varchar(40) NOT NULL DEFAULT '', salutation varchar(20) NOT NULL DEFAULT '',
    guarid int NOT NULL DEFAULT 0, isguar smallint NOT NULL DEFAULT 0, gender smallint NOT NULL DEFAULT 0,
    isinssubcriber smallint NOT NULL DEFAULT 0, status smallint NOT NULL DEFAULT 1,
    provid1 varchar(4) NOT NULL DEFAULT '', provid2 varchar(4) NOT NULL DEFAULT '',
    firstvisitdate date, lastvisitdate date, birthdate date, addrid int NOT NULL DEFAULT 0,
    pager varchar(20) NOT NULL DEFAULT '', emailaddr varchar(60) NOT NULL DEFAULT '', workphone varchar(20) NOT NULL DEFAULT '',
    workext varchar(6) NOT NULL DEFAULT '', otherphone varchar(20) NOT NULL DEFAULT '', fax varchar(20) NOT NULL DEFAULT '',
    ssn varchar(11) NOT NULL DEFAULT '',
    priminsuredid int NOT NULL DEFAULT 0, secinsuredid int NOT NULL DEFAULT 0,
    primmedinsuredid int NOT NULL DEFAULT 0, secmedinsuredid int NOT NULL DEFAULT 0,
    priminsrel int NOT NULL DEFAULT 0, secinsrel int NOT NULL DEFAULT 0, primmedinsrel int NOT NULL DEFAULT 0, secmedinsrel int NOT NULL DEFAULT 0,
    primstdded int NOT NULL DEFAULT 0, primprvded int NOT NULL DEFAULT 0, primotherded int NOT NULL DEFAULT 0,
    primstddedlt int NOT NULL DEFAULT 0, primprvdedlt int NOT NULL DEFAULT 0, primotherdedlt int NOT NULL DEFAULT 0,
    primbenefits int NOT NULL DEFAULT 0,
    secstdded int NOT NULL DEFAULT 0, secprvded int NOT NULL DEFAULT 0, secotherded int NOT NULL DEFAULT 0,
    secstddedlt int NOT NULL DEFAULT 0, secprvdedlt int NOT NULL DEFAULT 0, secotherdedlt int NOT NULL DEFAULT 0,
    secbenefits int NOT NULL DEFAULT 0,
    automodifiedtimestamp timestamp NOT NULL DEFAULT now());

-- notes; type 116 holds a new patient's phone and e-mail, keyed by the new patient's address id
CREATE TABLE admin.fullnotes (noteid int NOT NULL, notetype int NOT NULL, notetext text NOT NULL DEFAULT '',
    automodifiedtimestamp timestamp NOT NULL DEFAULT now(), PRIMARY KEY (notetype, noteid));

CREATE TABLE admin.appt (
    apptid serial PRIMARY KEY, apptdate date, timehr int NOT NULL DEFAULT 0, timemin int NOT NULL DEFAULT 0,
    apptlen int NOT NULL DEFAULT 0, opid varchar(4) NOT NULL DEFAULT '', provid varchar(4) NOT NULL DEFAULT '',
    staffid varchar(4) NOT NULL DEFAULT '', setamt smallint NOT NULL DEFAULT 0, amt numeric(10,2) NOT NULL DEFAULT 0,
    patid int NOT NULL DEFAULT 0, apptreason varchar(60) NOT NULL DEFAULT '', patname varchar(60) NOT NULL DEFAULT '',
    refbytype int NOT NULL DEFAULT 0, refid int NOT NULL DEFAULT 0, newpataddrid int, phone varchar(20),
    status int NOT NULL DEFAULT 0, apptnote text NOT NULL DEFAULT '',
    codetype1 int NOT NULL DEFAULT 0, codetype2 int NOT NULL DEFAULT 0, codetype3 int NOT NULL DEFAULT 0, codetype4 int NOT NULL DEFAULT 0,
    codetype5 int NOT NULL DEFAULT 0, codetype6 int NOT NULL DEFAULT 0, codetype7 int NOT NULL DEFAULT 0, codetype8 int NOT NULL DEFAULT 0,
    codetype9 int NOT NULL DEFAULT 0, codetype10 int NOT NULL DEFAULT 0, codetype11 int NOT NULL DEFAULT 0, codetype12 int NOT NULL DEFAULT 0,
    codetype13 int NOT NULL DEFAULT 0, codetype14 int NOT NULL DEFAULT 0, codetype15 int NOT NULL DEFAULT 0, codetype16 int NOT NULL DEFAULT 0,
    codetype17 int NOT NULL DEFAULT 0, codetype18 int NOT NULL DEFAULT 0, codetype19 int NOT NULL DEFAULT 0, codetype20 int NOT NULL DEFAULT 0,
    codeid1 int NOT NULL DEFAULT 0, codeid2 int NOT NULL DEFAULT 0, codeid3 int NOT NULL DEFAULT 0, codeid4 int NOT NULL DEFAULT 0,
    codeid5 int NOT NULL DEFAULT 0, codeid6 int NOT NULL DEFAULT 0, codeid7 int NOT NULL DEFAULT 0, codeid8 int NOT NULL DEFAULT 0,
    codeid9 int NOT NULL DEFAULT 0, codeid10 int NOT NULL DEFAULT 0, codeid11 int NOT NULL DEFAULT 0, codeid12 int NOT NULL DEFAULT 0,
    codeid13 int NOT NULL DEFAULT 0, codeid14 int NOT NULL DEFAULT 0, codeid15 int NOT NULL DEFAULT 0, codeid16 int NOT NULL DEFAULT 0,
    codeid17 int NOT NULL DEFAULT 0, codeid18 int NOT NULL DEFAULT 0, codeid19 int NOT NULL DEFAULT 0, codeid20 int NOT NULL DEFAULT 0,
    automodifiedtimestamp timestamp NOT NULL DEFAULT now());

CREATE TABLE admin.proccode (
    proccodeid serial PRIMARY KEY, adacode varchar(10) NOT NULL, descript varchar(60) NOT NULL DEFAULT '',
    multicode smallint NOT NULL DEFAULT 0, multinumofcodes int NOT NULL DEFAULT 0,
    multicode1id int NOT NULL DEFAULT 0, multicode2id int NOT NULL DEFAULT 0, multicode3id int NOT NULL DEFAULT 0, multicode4id int NOT NULL DEFAULT 0,
    multicode5id int NOT NULL DEFAULT 0, multicode6id int NOT NULL DEFAULT 0, multicode7id int NOT NULL DEFAULT 0, multicode8id int NOT NULL DEFAULT 0,
    automodifiedtimestamp timestamp NOT NULL DEFAULT now());

-- the ledger: procedures (chartstatus 100-112) and, with chartstatus 90, payments (class 1),
-- adjustments (2), insurance payments (3) and charges (4, 8); proccodeid holds the patient on those
CREATE TABLE admin.fullproclog (
    procid serial PRIMARY KEY, createdate timestamp NOT NULL DEFAULT now(), procdate date NOT NULL DEFAULT current_date,
    patid int NOT NULL DEFAULT 0, guarid int NOT NULL DEFAULT 0, provid varchar(4) NOT NULL DEFAULT '',
    history smallint NOT NULL DEFAULT 0, txcaseid int NOT NULL DEFAULT 0, paintflag smallint NOT NULL DEFAULT 0,
    chartstatus int NOT NULL, proclogclass int NOT NULL DEFAULT 0, proclogorder int NOT NULL DEFAULT 0,
    preauthid int NOT NULL DEFAULT 0, amtpreauth numeric(10,2) NOT NULL DEFAULT 0, authstatus int NOT NULL DEFAULT 0,
    amtsecpreauthdollar numeric(10,2) NOT NULL DEFAULT 0, amtsecpreauthcents numeric(10,2) NOT NULL DEFAULT 0, authstatus2 int NOT NULL DEFAULT 0,
    proccodeid int NOT NULL DEFAULT 0, claimid int NOT NULL DEFAULT 0, medproctype int NOT NULL DEFAULT 0,
    donotbillinsflag smallint NOT NULL DEFAULT 0, diag varchar(10) NOT NULL DEFAULT '', amt numeric(10,2) NOT NULL DEFAULT 0,
    amtpriminspaid numeric(10,2) NOT NULL DEFAULT 0, amtsecinspaid numeric(10,2) NOT NULL DEFAULT 0,
    materialcost numeric(10,2) NOT NULL DEFAULT 0, labexpense numeric(10,2) NOT NULL DEFAULT 0, labfee2 numeric(10,2) NOT NULL DEFAULT 0,
    toothrangestart int NOT NULL DEFAULT 0, toothrangeend int NOT NULL DEFAULT 0,
    surfm smallint NOT NULL DEFAULT 0, surfo smallint NOT NULL DEFAULT 0, surfd smallint NOT NULL DEFAULT 0,
    surfl smallint NOT NULL DEFAULT 0, surff smallint NOT NULL DEFAULT 0, surf5 smallint NOT NULL DEFAULT 0,
    surfacestring bytea NOT NULL DEFAULT '\x00', srflag int NOT NULL DEFAULT 0, srflagex int NOT NULL DEFAULT 0,
    invalidasofflagstpdate date, refid int NOT NULL DEFAULT 0, reftype smallint NOT NULL DEFAULT 0,
    startdate date, completiondate date, appliedtopa smallint NOT NULL DEFAULT 0,
    automodifiedtimestamp timestamp NOT NULL DEFAULT now());

CREATE TABLE admin.aging (
    guarid int PRIMARY KEY, aging0to30 numeric(10,2) NOT NULL DEFAULT 0, aging31to60 numeric(10,2) NOT NULL DEFAULT 0,
    aging61to90 numeric(10,2) NOT NULL DEFAULT 0, aging91plus numeric(10,2) NOT NULL DEFAULT 0, agingdate date NOT NULL DEFAULT current_date,
    lastpaydate date, lastinspaydate date, lastbillingdate date, billingtype int NOT NULL DEFAULT 0,
    automodifiedtimestamp timestamp NOT NULL DEFAULT now());

CREATE TABLE admin.inscarrier (
    insid serial PRIMARY KEY, instype int NOT NULL DEFAULT 0, insconame varchar(60) NOT NULL DEFAULT '',
    groupname varchar(60) NOT NULL DEFAULT '', groupnum varchar(20) NOT NULL DEFAULT '', instableid int NOT NULL DEFAULT 0,
    renewmon int NOT NULL DEFAULT 1, feesched int, payerid varchar(10) NOT NULL DEFAULT '',
    maxcovperson int NOT NULL DEFAULT 0, maxcovfam int NOT NULL DEFAULT 0,
    stddedperperson int NOT NULL DEFAULT 0, prvdedperperson int NOT NULL DEFAULT 0, otherdedperperson int NOT NULL DEFAULT 0,
    stddedperfam int NOT NULL DEFAULT 0, prvdedperfam int NOT NULL DEFAULT 0, otherdedperfam int NOT NULL DEFAULT 0,
    stddedperpersonlt int NOT NULL DEFAULT 0, prvdedperpersonlt int NOT NULL DEFAULT 0, otherdedperpersonlt int NOT NULL DEFAULT 0,
    street1 varchar(60) NOT NULL DEFAULT '', street2 varchar(60) NOT NULL DEFAULT '', city varchar(40) NOT NULL DEFAULT '',
    state varchar(2) NOT NULL DEFAULT '', zipcode varchar(10) NOT NULL DEFAULT '', phone varchar(20) NOT NULL DEFAULT '',
    phoneext varchar(6) NOT NULL DEFAULT '', automodifiedtimestamp timestamp NOT NULL DEFAULT now());

CREATE TABLE admin.insured (
    insuredid serial PRIMARY KEY, inspartyid int NOT NULL, insplanid int NOT NULL, idnum varchar(20) NOT NULL DEFAULT '',
    fambenefits int NOT NULL DEFAULT 0, famstddedmet int NOT NULL DEFAULT 0, famprvdedmet int NOT NULL DEFAULT 0,
    famotherdedmet int NOT NULL DEFAULT 0, automodifiedtimestamp timestamp NOT NULL DEFAULT now());

CREATE TABLE admin.clinicalnote (
    cnotesid serial PRIMARY KEY, patid int NOT NULL, provid varchar(4) NOT NULL DEFAULT '',
    createdatetime timestamp NOT NULL DEFAULT now(), entrydatetime timestamp NOT NULL DEFAULT now(), lockeddate timestamp,
    notetext text NOT NULL DEFAULT '', automodifiedtimestamp timestamp NOT NULL DEFAULT now());

-- which resources have schedules: rscdate null for the weekly default, else the first day of a
-- week with exceptions
CREATE TABLE admin.rscuse (rscid varchar(4) NOT NULL, rsctype smallint NOT NULL, rscdate date,
    automodifiedtimestamp timestamp NOT NULL DEFAULT now());

-- the schedules behind the schedule procedures: a weekly default (schedday 0 = Sunday .. 6) or an
-- exception on schedexceptiondate (closed/vacation flag); up to three open periods
CREATE TABLE admin.rscsched (
    rscid varchar(4) NOT NULL, rsctype smallint NOT NULL, schedday smallint, schedexceptiondate date,
    closedflag smallint NOT NULL DEFAULT 0,
    start1 time, end1 time, start2 time, end2 time, start3 time, end3 time,
    automodifiedtimestamp timestamp NOT NULL DEFAULT now());

-- ---------------------------------------------------------------------------------------------
-- patients
-- ---------------------------------------------------------------------------------------------

-- the text of an element of the plug-in's XML, null when it is absent
CREATE FUNCTION admin.xmltext(doc xml, path text) RETURNS text LANGUAGE sql IMMUTABLE AS
$$ SELECT (xpath(path || '/text()', doc))[1]::text $$;

-- the plug-in's XML as PostgreSQL takes it: without the declaration
CREATE FUNCTION admin.toxml(input text) RETURNS xml LANGUAGE sql IMMUTABLE AS
$$ SELECT xmlparse(document regexp_replace(input, '^\s*<\?xml[^>]*\?>', '')) $$;

-- writes a patient's fields, address and contacts from <patient> XML
CREATE PROCEDURE admin.sp_writepatient(target int, doc xml) LANGUAGE plpgsql AS $$
DECLARE
    address_id int;
    contact xml;
    contact_type text;
    contact_text text;
BEGIN
    UPDATE admin.patient SET
        firstname = COALESCE(admin.xmltext(doc, '/patient/firstname'), firstname),
        lastname = COALESCE(admin.xmltext(doc, '/patient/lastname'), lastname),
        mi = COALESCE(admin.xmltext(doc, '/patient/mi'), mi),
        prefname = COALESCE(admin.xmltext(doc, '/patient/prefname'), prefname),
        salutation = COALESCE(admin.xmltext(doc, '/patient/salutation'), salutation),
        provid1 = COALESCE(admin.xmltext(doc, '/patient/provid1'), provid1),
        status = COALESCE(admin.xmltext(doc, '/patient/status')::smallint, status),
        gender = COALESCE(admin.xmltext(doc, '/patient/gender')::smallint, gender),
        birthdate = COALESCE(admin.xmltext(doc, '/patient/birthdate')::date, birthdate),
        lastvisitdate = COALESCE(admin.xmltext(doc, '/patient/lastvisitdate')::date, lastvisitdate),
        automodifiedtimestamp = now()
    WHERE patid = target;

    IF xpath_exists('/patient/address', doc) THEN
        SELECT addrid INTO address_id FROM admin.patient WHERE patid = target;
        IF address_id = 0 THEN
            INSERT INTO admin.address DEFAULT VALUES RETURNING addrid INTO address_id;
            UPDATE admin.patient SET addrid = address_id WHERE patid = target;
        END IF;
        UPDATE admin.address SET
            street1 = COALESCE(admin.xmltext(doc, '/patient/address/street1'), street1),
            street2 = COALESCE(admin.xmltext(doc, '/patient/address/street2'), street2),
            city = COALESCE(admin.xmltext(doc, '/patient/address/city'), city),
            state = COALESCE(admin.xmltext(doc, '/patient/address/state'), state),
            zipcode = COALESCE(admin.xmltext(doc, '/patient/address/zipcode'), zipcode),
            automodifiedtimestamp = now()
        WHERE addrid = address_id;
    END IF;

    FOREACH contact IN ARRAY xpath('/patient/contacts/contact', doc) LOOP
        contact_type := admin.xmltext(contact, '/contact/contacttype');
        contact_text := COALESCE(admin.xmltext(contact, '/contact/contacttext'), '');
        CASE contact_type
            WHEN 'home' THEN
                UPDATE admin.address SET phone = contact_text, automodifiedtimestamp = now()
                WHERE addrid = (SELECT addrid FROM admin.patient WHERE patid = target);
            WHEN 'mobile' THEN UPDATE admin.patient SET pager = contact_text WHERE patid = target;
            WHEN 'work' THEN UPDATE admin.patient SET workphone = contact_text WHERE patid = target;
            WHEN 'other' THEN UPDATE admin.patient SET otherphone = contact_text WHERE patid = target;
            WHEN 'fax' THEN UPDATE admin.patient SET fax = contact_text WHERE patid = target;
            WHEN 'email' THEN UPDATE admin.patient SET emailaddr = contact_text WHERE patid = target;
            ELSE NULL;
        END CASE;
    END LOOP;
END $$;

-- Dentrix 16.3 and later: a patient from <patient> XML; a guarantor id of 0 makes the patient its own guarantor
CREATE PROCEDURE admin.sp_createpatient(inputxml text, INOUT patient_id int DEFAULT NULL) LANGUAGE plpgsql AS $$
DECLARE
    doc xml := admin.toxml(inputxml);
    guarantor int := COALESCE(admin.xmltext(doc, '/patient/guarid')::int, 0);
BEGIN
    IF COALESCE(admin.xmltext(doc, '/patient/lastname'), '') = '' OR COALESCE(admin.xmltext(doc, '/patient/firstname'), '') = '' THEN
        RAISE EXCEPTION 'Patient first and last name are required';
    END IF;
    IF guarantor <> 0 AND NOT EXISTS (SELECT 1 FROM admin.patient WHERE patid = guarantor) THEN
        RAISE EXCEPTION 'Guarantor % does not exist', guarantor;
    END IF;
    INSERT INTO admin.patient (firstvisitdate) VALUES (current_date) RETURNING patid INTO patient_id;
    UPDATE admin.patient SET guarid = CASE guarantor WHEN 0 THEN patient_id ELSE guarantor END,
        isguar = CASE guarantor WHEN 0 THEN 1 ELSE 0 END
    WHERE patid = patient_id;
    CALL admin.sp_writepatient(patient_id, doc);
END $$;

-- before Dentrix 16.3: a patient from its name, provider and guarantor
CREATE PROCEDURE admin.sp_createpatient(fname text, lname text, provid text, linktoid int, INOUT patient_id int DEFAULT NULL) LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO admin.patient (firstname, lastname, provid1, firstvisitdate) VALUES (fname, lname, provid, current_date)
    RETURNING patid INTO patient_id;
    UPDATE admin.patient SET guarid = CASE COALESCE(linktoid, 0) WHEN 0 THEN patient_id ELSE linktoid END,
        isguar = CASE COALESCE(linktoid, 0) WHEN 0 THEN 1 ELSE 0 END
    WHERE patid = patient_id;
END $$;

-- edits the patient the <patguid> of the XML names
CREATE PROCEDURE admin.sp_editpatient(inputxml text) LANGUAGE plpgsql AS $$
DECLARE
    doc xml := admin.toxml(inputxml);
    target int;
BEGIN
    SELECT patid INTO target FROM admin.patient WHERE patguid = admin.xmltext(doc, '/patient/patguid');
    IF target IS NULL THEN
        RAISE EXCEPTION 'No patient with GUID %', admin.xmltext(doc, '/patient/patguid');
    END IF;
    CALL admin.sp_writepatient(target, doc);
END $$;

-- ---------------------------------------------------------------------------------------------
-- appointments
-- ---------------------------------------------------------------------------------------------

-- writes the fields an <Appt_Rec> carries to an appointment
CREATE PROCEDURE admin.sp_writeappointment(target int, doc xml) LANGUAGE plpgsql AS $$
DECLARE
    code xml;
    position int := 0;
BEGIN
    UPDATE admin.appt SET
        patid = COALESCE(NULLIF(admin.xmltext(doc, '/Appt_Rec/PatientId')::int, 0), patid),
        apptdate = COALESCE(NULLIF(admin.xmltext(doc, '/Appt_Rec/ApptDate'), '')::date, apptdate),
        timehr = COALESCE(admin.xmltext(doc, '/Appt_Rec/TimeHr')::int, timehr),
        timemin = COALESCE(admin.xmltext(doc, '/Appt_Rec/TimeMin')::int, timemin),
        apptlen = COALESCE(admin.xmltext(doc, '/Appt_Rec/ApptLength')::int, apptlen),
        opid = COALESCE(admin.xmltext(doc, '/Appt_Rec/OpId'), opid),
        provid = COALESCE(admin.xmltext(doc, '/Appt_Rec/ProviderId'), provid),
        staffid = COALESCE(admin.xmltext(doc, '/Appt_Rec/StaffId'), staffid),
        amt = COALESCE(admin.xmltext(doc, '/Appt_Rec/Amount')::numeric, amt),
        setamt = CASE WHEN xpath_exists('/Appt_Rec/Amount', doc) THEN 1 ELSE setamt END,
        apptreason = COALESCE(admin.xmltext(doc, '/Appt_Rec/ApptReason'), apptreason),
        status = COALESCE(admin.xmltext(doc, '/Appt_Rec/Status')::int, status),
        refid = COALESCE(admin.xmltext(doc, '/Appt_Rec/RefId')::int, refid),
        automodifiedtimestamp = now()
    WHERE apptid = target;

    IF xpath_exists('/Appt_Rec/ProcCodeList', doc) THEN
        UPDATE admin.appt SET
            codetype1 = 0, codetype2 = 0, codetype3 = 0, codetype4 = 0, codetype5 = 0, codetype6 = 0, codetype7 = 0,
            codetype8 = 0, codetype9 = 0, codetype10 = 0, codetype11 = 0, codetype12 = 0, codetype13 = 0, codetype14 = 0,
            codetype15 = 0, codetype16 = 0, codetype17 = 0, codetype18 = 0, codetype19 = 0, codetype20 = 0,
            codeid1 = 0, codeid2 = 0, codeid3 = 0, codeid4 = 0, codeid5 = 0, codeid6 = 0, codeid7 = 0, codeid8 = 0, codeid9 = 0,
            codeid10 = 0, codeid11 = 0, codeid12 = 0, codeid13 = 0, codeid14 = 0, codeid15 = 0, codeid16 = 0, codeid17 = 0,
            codeid18 = 0, codeid19 = 0, codeid20 = 0
        WHERE apptid = target;
        FOREACH code IN ARRAY xpath('/Appt_Rec/ProcCodeList/ProcCode', doc) LOOP
            position := position + 1;
            EXIT WHEN position > 20;
            EXECUTE format('UPDATE admin.appt SET codetype%1$s = $1, codeid%1$s = $2 WHERE apptid = $3', position)
                USING (xpath('/ProcCode/@Type', code))[1]::text::int, (xpath('/ProcCode/text()', code))[1]::text::int, target;
        END LOOP;
    END IF;
END $$;

CREATE PROCEDURE admin.sp_checkappointment(target int) LANGUAGE plpgsql AS $$
DECLARE
    appointment admin.appt;
BEGIN
    SELECT * INTO appointment FROM admin.appt WHERE apptid = target;
    IF appointment.apptdate IS NULL THEN
        RAISE EXCEPTION 'Appointment date is required';
    END IF;
    IF NOT EXISTS (SELECT 1 FROM admin.rsc WHERE rsctype = 1 AND rscid = appointment.provid) THEN
        RAISE EXCEPTION 'Provider % does not exist', appointment.provid;
    END IF;
    IF NOT EXISTS (SELECT 1 FROM admin.rsc WHERE rsctype = 3 AND rscid = appointment.opid) THEN
        RAISE EXCEPTION 'Operatory % does not exist', appointment.opid;
    END IF;
    IF appointment.patid <> 0 AND NOT EXISTS (SELECT 1 FROM admin.patient WHERE patid = appointment.patid) THEN
        RAISE EXCEPTION 'Patient % does not exist', appointment.patid;
    END IF;
END $$;

-- an appointment for an existing patient from <Appt_Rec> XML
CREATE PROCEDURE admin.sp_addpatientappointment(xml text, note text, INOUT appt_id int DEFAULT NULL) LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO admin.appt DEFAULT VALUES RETURNING apptid INTO appt_id;
    CALL admin.sp_writeappointment(appt_id, admin.toxml(xml));
    CALL admin.sp_checkappointment(appt_id);
    UPDATE admin.appt SET apptnote = COALESCE(note, '') WHERE apptid = appt_id;
END $$;

-- an appointment for a new patient: the name, address, phone and e-mail from <NewPatientInfo> XML
CREATE PROCEDURE admin.sp_addnewpatientappointment(newpatientinfo text, xml text, note text, INOUT appt_id int DEFAULT NULL) LANGUAGE plpgsql AS $$
DECLARE
    info xml := admin.toxml(newpatientinfo);
    address_id int;
BEGIN
    INSERT INTO admin.address (street1, street2, city, state, zipcode)
    VALUES (COALESCE(admin.xmltext(info, '/NewPatientInfo/Street1'), ''), COALESCE(admin.xmltext(info, '/NewPatientInfo/Street2'), ''),
            COALESCE(admin.xmltext(info, '/NewPatientInfo/City'), ''), COALESCE(admin.xmltext(info, '/NewPatientInfo/St'), ''),
            COALESCE(admin.xmltext(info, '/NewPatientInfo/Zip'), ''))
    RETURNING addrid INTO address_id;
    INSERT INTO admin.fullnotes (noteid, notetype, notetext)
    VALUES (address_id, 116, concat_ws(E'\r\n', COALESCE(admin.xmltext(info, '/NewPatientInfo/MPhone'), ''), COALESCE(admin.xmltext(info, '/NewPatientInfo/Email'), '')));
    INSERT INTO admin.appt (patname, newpataddrid, phone)
    VALUES (concat_ws(', ', admin.xmltext(info, '/NewPatientInfo/LName'), admin.xmltext(info, '/NewPatientInfo/FName')),
            address_id, admin.xmltext(info, '/NewPatientInfo/HPhone'))
    RETURNING apptid INTO appt_id;
    CALL admin.sp_writeappointment(appt_id, admin.toxml(xml));
    CALL admin.sp_checkappointment(appt_id);
    UPDATE admin.appt SET apptnote = COALESCE(note, '') WHERE apptid = appt_id;
END $$;

-- edits the appointment the <ApptId> of the XML names
CREATE PROCEDURE admin.sp_editpatientappointment(xml text, note text) LANGUAGE plpgsql AS $$
DECLARE
    doc xml := admin.toxml(xml);
    target int := admin.xmltext(doc, '/Appt_Rec/ApptId')::int;
BEGIN
    IF NOT EXISTS (SELECT 1 FROM admin.appt WHERE apptid = target) THEN
        RAISE EXCEPTION 'Appointment % does not exist', target;
    END IF;
    CALL admin.sp_writeappointment(target, doc);
    CALL admin.sp_checkappointment(target);
    IF note IS NOT NULL THEN
        UPDATE admin.appt SET apptnote = note WHERE apptid = target;
    END IF;
END $$;

CREATE PROCEDURE admin.sp_deletepatientappointment(apptid int, userid int) LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM admin.appt a WHERE a.apptid = sp_deletepatientappointment.apptid;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Appointment % does not exist', sp_deletepatientappointment.apptid;
    END IF;
END $$;

CREATE PROCEDURE admin.sp_addappointmentnote(apptid int, notetext text) LANGUAGE plpgsql AS $$
BEGIN
    UPDATE admin.appt a SET apptnote = concat_ws(E'\r\n', NULLIF(a.apptnote, ''), sp_addappointmentnote.notetext), automodifiedtimestamp = now()
    WHERE a.apptid = sp_addappointmentnote.apptid;
    IF NOT FOUND THEN
        RAISE EXCEPTION 'Appointment % does not exist', sp_addappointmentnote.apptid;
    END IF;
END $$;

-- ---------------------------------------------------------------------------------------------
-- schedules: one row each, of INOUT parameters (a PostgreSQL procedure returns one row)
-- ---------------------------------------------------------------------------------------------
DO $$
DECLARE
    days text[] := ARRAY['sunday', 'monday', 'tuesday', 'wednesday', 'thursday', 'friday', 'saturday'];
    week_params text;
    week_body text;
    period_params text;
    kind record;
BEGIN
    SELECT string_agg(format('INOUT %1$s_start_time%2$s time DEFAULT NULL, INOUT %1$s_end_time%2$s time DEFAULT NULL', days[d + 1], p), ', ' ORDER BY d, p),
           string_agg(format('SELECT start%2$s, end%2$s INTO %1$s_start_time%2$s, %1$s_end_time%2$s FROM admin.rscsched WHERE rsctype = resource_type AND rscid = resource_id AND schedday = %3$s;', days[d + 1], p, d), E'\n' ORDER BY d, p)
      INTO week_params, week_body
      FROM generate_series(0, 6) d, generate_series(1, 3) p;
    SELECT string_agg(format('INOUT start_time%1$s time DEFAULT NULL, INOUT end_time%1$s time DEFAULT NULL', p), ', ')
      INTO period_params FROM generate_series(1, 3) p;

    FOR kind IN SELECT * FROM (VALUES
            ('practice', 'practiceschedule', 'practiceschedexceptions', 0, '', '', 'closed_flag'),
            ('provider', 'providerschedule', 'provschedexceptions', 1, 'provid text, ', 'prov_id', 'vacation_flag'),
            ('operatory', 'operatoryschedule', 'operatoryschedexceptions', 3, 'opid text, ', 'op_id', 'closed_flag'))
            AS k(name, weekly, exceptions, rsctype, id_param, id_column, flag_column) LOOP
        -- the weekly default of a resource (the practice has one)
        EXECUTE format($f$
            CREATE PROCEDURE admin.sp_get%1$s(%2$s INOUT modified_time_stamp timestamp DEFAULT NULL, %3$s %4$s) LANGUAGE plpgsql AS $p$
            DECLARE
                resource_type int := %5$s;
                resource_id text;
            BEGIN
                resource_id := %6$s;
                SELECT max(automodifiedtimestamp) INTO modified_time_stamp FROM admin.rscsched
                 WHERE rsctype = resource_type AND rscid = resource_id AND schedday IS NOT NULL;
                %7$s
                %8$s
            END $p$;$f$,
            kind.weekly, kind.id_param,
            CASE kind.id_column WHEN '' THEN '' ELSE format('INOUT %s text DEFAULT NULL, ', kind.id_column) END,
            week_params, kind.rsctype,
            CASE kind.id_column WHEN '' THEN '(SELECT rscid FROM admin.rsc WHERE rsctype = 0 LIMIT 1)' ELSE 'upper(' || split_part(kind.id_param, ' ', 1) || ')' END,
            CASE kind.id_column WHEN '' THEN '' ELSE format('%s := resource_id;', kind.id_column) END,
            week_body);
        -- the first exception of a resource between two times
        EXECUTE format($f$
            CREATE PROCEDURE admin.sp_get%1$s(%2$s starttime timestamp, endtime timestamp, INOUT modified_time_stamp timestamp DEFAULT NULL, %3$s
                INOUT sched_exception_date timestamp DEFAULT NULL, INOUT %4$s int DEFAULT NULL, %5$s) LANGUAGE plpgsql AS $p$
            DECLARE
                resource_id text;
            BEGIN
                resource_id := %6$s;
                SELECT s.automodifiedtimestamp, s.schedexceptiondate, s.closedflag, s.start1, s.end1, s.start2, s.end2, s.start3, s.end3
                  INTO modified_time_stamp, sched_exception_date, %4$s, start_time1, end_time1, start_time2, end_time2, start_time3, end_time3
                  FROM admin.rscsched s
                 WHERE s.rsctype = %7$s AND s.rscid = resource_id AND s.schedexceptiondate >= starttime AND s.schedexceptiondate < endtime
                 ORDER BY s.schedexceptiondate LIMIT 1;
                %8$s
            END $p$;$f$,
            kind.exceptions, kind.id_param,
            CASE kind.id_column WHEN '' THEN '' ELSE format('INOUT %s text DEFAULT NULL, ', kind.id_column) END,
            kind.flag_column, period_params,
            CASE kind.id_column WHEN '' THEN '(SELECT rscid FROM admin.rsc WHERE rsctype = 0 LIMIT 1)' ELSE 'upper(' || split_part(kind.id_param, ' ', 1) || ')' END,
            kind.rsctype,
            CASE kind.id_column WHEN '' THEN '' ELSE format('%s := resource_id;', kind.id_column) END);
    END LOOP;
END $$;
