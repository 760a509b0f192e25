#!/usr/bin/env python3
# A stand-in for the document queue service of the back office (it prints the documents queued
# in the company database's DocQueue with their forms and e-mails them; it can't be had here),
# for development and tests. Every second it sends each unsent DocQueue row to its e-mail address
# as a plain message naming the document, through the SMTP server, and marks the row sent. It
# reaches the database with the mariadb client over the server's socket.
#
#   python3 docqueue.py --socket .run/mysql.sock --database DGCompany --smtp-port 2525
import argparse
import smtplib
import subprocess
import time
from email.message import EmailMessage

p = argparse.ArgumentParser()
p.add_argument("--socket", required=True)
p.add_argument("--database", default="DGCompany")
p.add_argument("--smtp-port", type=int, default=2525)
p.add_argument("--sender", default="documents@localhost")
args = p.parse_args()


def sql(text):
    return subprocess.run(["mariadb", "--no-defaults", "-uroot", "--socket=" + args.socket, "-N", "-B", args.database, "-e", text],
                          capture_output=True, text=True, check=True).stdout


while True:
    try:
        for line in sql("SELECT DocQueueID, EmailAddress, COALESCE(DocumentNumber, DocumentID), DocTypeID FROM DocQueue WHERE Sent IS NULL").splitlines():
            doc_id, address, number, form = line.split("\t")
            msg = EmailMessage()
            msg["From"], msg["To"], msg["Subject"] = args.sender, address, "Invoice " + number
            msg.set_content("Invoice " + number + " (form " + form + ").")
            with smtplib.SMTP("127.0.0.1", args.smtp_port) as smtp:
                smtp.send_message(msg)
            sql("UPDATE DocQueue SET Sent = NOW() WHERE DocQueueID = " + str(int(doc_id)))
    except (subprocess.CalledProcessError, OSError) as e:
        print(e, flush=True)
    time.sleep(1)
