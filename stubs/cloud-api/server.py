#!/usr/bin/env python3
"""Stand-in for the cloud practice API that DallaTor uploads to (BaseApiURI + the endpoint paths
of ConfigurationLoader's defaults). It keeps what it receives per connector, in memory, and
answers in the JSON shapes the WebResults classes parse:

- Login accepts the account it was started with and lists the connectors it was started with;
  ValidateToken knows the tokens it handed out.
- Add/Sync endpoints keep each record under its connector and id; records for a connector it
  does not know are answered not inserted. Delete endpoints remove the records they name.
- SyncDetail answers, per endpoint, when records last arrived for the connector (null when none has);
  a connector it does not know is refused.
- RetrievePatientURL hands out the patients queued for a connector; PatientUpdateResponse keeps
  the results and takes the answered patients off the queue.
- POST /stand-in/pending-patients {"ConnectorId", "Patients"} queues patients; GET /stand-in/records
  reads back everything it holds, with the number of uploads and records each endpoint received.

Usage: server.py --port 8645 --account user:password --connector KEY:Location [--connector ...]
"""
import argparse
import json
import threading
import time
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlsplit

PREFIX = "/RLAPI/api/PatientReward/"
# path -> endpoint key, as ConfigurationLoader names them
UPLOADS = {
    "AddPatient": "AddPatient", "AddPatientProcedure": "AddProcedure", "AddAppointments": "AddAppointment",
    "InsertProvider": "InsertProvider", "AddOperatory": "AddOperatory", "AddInsurancePayment": "SyncInsurancePayment",
    "AddInsuranceCarrier": "SyncInsurance", "AddInsuredRecord": "SyncInsured", "AddStandardPayment": "SyncPatientPayment",
    "AddAdjustmentDetails": "SyncAdjustment", "AddFinanceCharges": "SyncPatientCharges",
    "AddPatientAccountAgingDetails": "SyncAccountAging", "AddClinicalNote": "SyncClinicalNotes",
}
# delete path -> the endpoint key of the records it removes
DELETES = {
    "DeletePatients": "AddPatient", "DeleteProcedure": "AddProcedure", "DeleteAppointments": "AddAppointment",
    "DeleteProvider": "InsertProvider", "DeleteOperatory": "AddOperatory", "DeleteInsurancePayment": "SyncInsurancePayment",
    "DeleteInsuranceCarrier": "SyncInsurance", "DeleteInsuredRecord": "SyncInsured", "DeleteStandardPayment": "SyncPatientPayment",
    "DeleteAdjustmentDetails": "SyncAdjustment", "DeleteFinanceCharges": "SyncPatientCharges", "DeleteClinicalNote": "SyncClinicalNotes",
}


class Store:
    def __init__(self, account, connectors):
        self.lock = threading.Lock()
        self.account = account
        self.connectors = connectors
        self.tokens = set()
        self.records = {key: {} for key in connectors}      # connector -> endpoint -> id -> record
        self.deleted = {key: {} for key in connectors}      # connector -> endpoint -> [ids]
        self.last_received = {key: {} for key in connectors}  # connector -> endpoint -> epoch ms
        self.batches = {key: {} for key in connectors}      # connector -> endpoint -> uploads received
        self.received = {key: {} for key in connectors}     # connector -> endpoint -> records received
        self.pending = {key: [] for key in connectors}      # connector -> [patient]
        self.patient_responses = []
        self.next_id = 1000


def ok(**fields):
    return dict({"StatusCode": 200, "IsSuccess": True, "Message": "OK"}, **fields)


def failure(status, message):
    return {"StatusCode": status, "IsSuccess": False, "Message": message}


def make_handler(store):
    class Handler(BaseHTTPRequestHandler):
        def log_message(self, fmt, *args):
            pass

        def reply(self, body, status=200):
            data = json.dumps(body).encode()
            self.send_response(status)
            self.send_header("Content-Type", "application/json")
            self.send_header("Content-Length", str(len(data)))
            self.end_headers()
            self.wfile.write(data)

        def do_GET(self):
            if urlsplit(self.path).path != "/stand-in/records":
                return self.do_POST()
            with store.lock:
                self.reply({"Records": store.records, "Batches": store.batches, "Received": store.received, "Deleted": store.deleted, "Pending": store.pending,
                            "PatientResponses": store.patient_responses})

        def do_POST(self):
            url = urlsplit(self.path)
            query = dict(parse_qsl(url.query))
            length = int(self.headers.get("Content-Length") or 0)
            body = json.loads(self.rfile.read(length) or b"null") if length else None
            with store.lock:
                answer = self.route(url.path, query, body)
            if answer is None:
                return self.reply(failure(404, "Not found"), 404)
            self.reply(answer)

        def route(self, path, query, body):
            if path == "/RLAPI/api/PMS/Login":
                return login(body or {})
            if path == "/RLAPI/api/PMS/ValidateToken":
                token = (body or {}).get("Token")
                return ok() if token in store.tokens else failure(401, "Token invalid or expired")
            if path == "/stand-in/pending-patients":
                store.pending[body["ConnectorId"]].extend(body["Patients"])
                return ok()
            if not path.startswith(PREFIX):
                return None
            name = path[len(PREFIX):]
            if name in UPLOADS:
                return upload(UPLOADS[name], body or [])
            if name in DELETES:
                return delete(DELETES[name], body or [])
            if name == "DentrixSyncDetail":
                return sync_detail(query.get("DentrixConnectorId"))
            if name == "RetrievePatient":
                return retrieve_patients(body or {})
            if name == "PMSPatientResponse":
                return patient_response(body or {})
            return None

    def login(body):
        user, password = store.account
        if body.get("Username") != user or body.get("Password") != password:
            return failure(401, "Invalid user name or password")
        token = str(uuid.uuid4())
        store.tokens.add(token)
        connectors = [{"DentrixConnectorId": i + 1, "DentrixConnectorkey": key, "LocationId": i + 1,
                       "LocationName": name, "AccountId": 1} for i, (key, name) in enumerate(store.connectors.items())]
        return ok(Result={"Token": token, "DentrixConnectors": connectors})

    def upload(endpoint, records):
        inserted, not_inserted = [], []
        for connector in {record.get("ConnectorID") for record in records} & set(store.connectors):
            store.batches[connector][endpoint] = store.batches[connector].get(endpoint, 0) + 1
        for record in records:
            connector, record_id = record.get("ConnectorID"), record.get("DentrixId")
            if connector not in store.connectors:
                not_inserted.append({"DentrixId": record_id, "RLId": 0, "ErrorMessage": "Unknown connector"})
                continue
            store.records[connector].setdefault(endpoint, {})[str(record_id)] = record
            store.received[connector][endpoint] = store.received[connector].get(endpoint, 0) + 1
            store.last_received[connector][endpoint] = int(time.time() * 1000)
            store.next_id += 1
            inserted.append({"DentrixId": record_id, "RLId": store.next_id, "ErrorMessage": None})
        return ok(Result={"ReceivedRecords": len(records), "TotalInsertedRecord": len(inserted),
                          "TotalNotInsertedRecord": len(not_inserted), "InsertedList": inserted,
                          "NotInsertedList": not_inserted})

    def delete(endpoint, records):
        for record in records:
            connector = record.get("ConnectorID")
            if connector in store.connectors:
                store.records[connector].get(endpoint, {}).pop(str(record.get("DentrixId")), None)
                store.deleted[connector].setdefault(endpoint, []).append(record.get("DentrixId"))
        return ok()

    def sync_detail(connector):
        if connector not in store.connectors:
            return failure(404, "Unknown connector")
        received = store.last_received.get(connector, {})
        return ok(Result=[{"APIMethods": endpoint, "LastSyncDate": "/Date(%d)/" % received[endpoint] if endpoint in received else None}
                          for endpoint in UPLOADS.values()])

    def retrieve_patients(body):
        pending = store.pending.get(body.get("PMSConnectorId"), [])
        size, page = int(body.get("FetchRecordCount") or 100), int(body.get("PageIndex") or 1)
        return ok(Result=pending[(page - 1) * size:page * size], TotalRecord=len(pending),
                  RequestId=body.get("RequestID") or str(uuid.uuid4()))

    def patient_response(body):
        store.patient_responses.append(body)
        answered = {result.get("RL_ID") for result in body.get("Result", [])}
        connector = body.get("PMSConnectorId")
        if connector in store.pending:
            store.pending[connector] = [p for p in store.pending[connector] if p.get("rl_id") not in answered]
        return ok()

    return Handler


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the cloud practice API")
    parser.add_argument("--port", type=int, default=8645)
    parser.add_argument("--account", default="office@maple.example:maple-pass", help="user:password that Login accepts")
    parser.add_argument("--connector", action="append", default=[], help="KEY:Location name, one per integration")
    args = parser.parse_args()
    connectors = dict(c.split(":", 1) for c in (args.connector or ["MAPLE-MAIN:Maple Street Dental"]))
    store = Store(tuple(args.account.split(":", 1)), connectors)
    ThreadingHTTPServer(("127.0.0.1", args.port), make_handler(store)).serve_forever()


if __name__ == "__main__":
    main()
