#!/usr/bin/python3
# Stand-in for the watchdog web service that WatchdogService.cs and WatchdogStop.cs call at a fixed
# URL, which can't be had here. Start it as `watchdog.py PORT STATEFILE` and point the program at
# it with http_proxy=http://127.0.0.1:PORT: a request for the service's URL then comes here.
# A PUT of {"auth_key": ..., "alert_key": ...} to /api/v1/watchdog/service or /stop is answered
# 201 Created and kept in STATEFILE (JSON), per auth_key and alert_key: whether the watchdog was
# last serviced, with the time, or stopped. A body without both keys is answered 400.
import json, sys, time
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit

ACTIONS = {"/api/v1/watchdog/service": "serviced", "/api/v1/watchdog/stop": "stopped"}
state_file = sys.argv[2]
watchdogs = {}


class Handler(BaseHTTPRequestHandler):
    def do_PUT(self):
        action = ACTIONS.get(urlsplit(self.path).path)
        if action is None:
            return self.answer(404, {"error": "not found"})
        try:
            body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))))
            auth_key, alert_key = body["auth_key"], body["alert_key"]
        except (ValueError, KeyError, TypeError):
            return self.answer(400, {"error": "auth_key and alert_key are required"})
        if not auth_key or not alert_key:
            return self.answer(400, {"error": "auth_key and alert_key are required"})
        watchdogs.setdefault(auth_key, {})[alert_key] = {"state": action, "time": time.strftime("%Y-%m-%dT%H:%M:%S")}
        with open(state_file, "w") as out:
            json.dump(watchdogs, out)
        self.answer(201, watchdogs[auth_key][alert_key])

    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
