#!/usr/bin/env python3
# A stand-in for the card vault, the outside payment service that keeps the customers' cards
# (it can't be had here), for development and tests. It takes the portal's redirect
# (DG.CCP.Processor.RedirectToVault: GET with request=STORE|SALE, amount, the card holder's
# details and return_url) and sends the browser back to return_url with the answer of a vault
# that declines:
#     result=DECLINED&message=Declined
# Only a test's own call, POST /accept, makes it approve the next request instead, with a test
# card (and, for SALE, a transaction for the amount asked):
#     result=APPROVED&token=...&card_type=VISA&card_number=XXXX-XXXX-XXXX-1111&exp=1230
#     [&transaction=...&amount=...]
#
#   python3 cardvault.py --port 8091
import argparse
import threading
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlencode, urlparse

accept_next = threading.Event()


class Vault(BaseHTTPRequestHandler):
    def do_POST(self):
        if urlparse(self.path).path != "/accept":
            self.send_error(404)
            return
        accept_next.set()
        self.send_response(204)
        self.end_headers()

    def do_GET(self):
        q = {k: v[0] for k, v in parse_qs(urlparse(self.path).query).items()}
        if "return_url" not in q:
            self.send_error(400, "return_url missing")
            return
        if accept_next.is_set():
            accept_next.clear()
            answer = {"result": "APPROVED", "token": uuid.uuid4().hex, "card_type": "VISA",
                      "card_number": "XXXX-XXXX-XXXX-1111", "exp": "1230"}
            if q.get("request") == "SALE":
                answer.update(transaction=uuid.uuid4().hex[:12].upper(), amount=q.get("amount", "0"))
        else:
            answer = {"result": "DECLINED", "message": "Declined"}
        url = q["return_url"]
        self.send_response(302)
        self.send_header("Location", url + ("&" if "?" in url else "?") + urlencode(answer))
        self.end_headers()


if __name__ == "__main__":
    p = argparse.ArgumentParser()
    p.add_argument("--port", type=int, default=8091)
    ThreadingHTTPServer(("127.0.0.1", p.parse_args().port), Vault).serve_forever()
