#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server (the customer's GoldMine database), which these machines lack.

A TDS 7.4 server on 127.0.0.1 that runs each query MS_Startup sends in an in-memory sqlite3 database seeded from
the .sql files given, with T-SQL `SELECT TOP n ...` rewritten to `... LIMIT n`. Like a real server it accepts only
the SQL login and password it is given. No TLS (PRELOGIN answers ENCRYPT_NOT_SUP).
Usage: sqlserver.py PORT USER PASSWORD SEED.sql [SEED.sql ...]
"""
import re
import socketserver
import sqlite3
import struct
import sys

COLLATION = bytes.fromhex("0904d00034")
PACKET = 4096


def ucs2(text):
    return text.encode("utf-16-le")


def b_varchar(text):
    return bytes([len(text)]) + ucs2(text)


def token(kind, body):
    return bytes([kind]) + struct.pack("<H", len(body)) + body


def done(status=0, rows=0):
    return b"\xfd" + struct.pack("<HHQ", status, 0xC1 if status & 0x10 else 0, rows)


def error(number, message, severity=16):
    body = struct.pack("<iBBH", number, 1, severity, len(message)) + ucs2(message)
    return token(0xAA, body + b_varchar("sqlserver") + b_varchar("") + struct.pack("<i", 1)) + done(0x02)


def prelogin():
    # VERSION (15.0.2000) and ENCRYPTION (not supported); offsets from the start, big-endian
    return b"\x00" + struct.pack(">HH", 11, 6) + b"\x01" + struct.pack(">HH", 17, 1) + b"\xff" + bytes([15, 0, 7, 0xD0, 0, 0, 2])


def rpc(payload):
    """sp_executesql: returns the statement and the named parameters (NVARCHAR only, as SqlClient sends strings)."""
    i = struct.unpack_from("<I", payload)[0]  # ALL_HEADERS
    name_length = struct.unpack_from("<H", payload, i)[0]
    i += 4 + 2 if name_length == 0xFFFF else 2 + 2 * name_length + 2  # ProcID or name, then option flags
    values = []
    while i < len(payload):
        name = payload[i + 1:i + 1 + 2 * payload[i]].decode("utf-16-le")
        i += 1 + 2 * payload[i] + 1  # name, status
        if payload[i] != 0xE7:
            raise ValueError("parameter type 0x%02X is not supported" % payload[i])
        length = struct.unpack_from("<H", payload, i + 8)[0]  # type, max length, collation
        i += 10
        values.append((name, None if length == 0xFFFF else payload[i:i + length].decode("utf-16-le")))
        i += 0 if length == 0xFFFF else length
    return values[0][1], {name.lstrip("@"): value for name, value in values[2:]}


class Handler(socketserver.BaseRequestHandler):
    def receive(self, count):
        data = b""
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def read_message(self):
        kind, status, payload = 0, 0, b""
        while not status & 0x01:  # end of message
            kind, status, length = struct.unpack(">BBH4x", self.receive(8))
            payload += self.receive(length - 8)
        return kind, payload

    def send(self, payload):
        for start in range(0, len(payload), PACKET - 8):
            chunk = payload[start:start + PACKET - 8]
            last = start + PACKET - 8 >= len(payload)
            self.request.sendall(struct.pack(">BBHHBB", 0x04, 1 if last else 0, len(chunk) + 8, 0, 1, 0) + chunk)

    def login(self, payload):
        def field(offset):
            start, length = struct.unpack_from("<HH", payload, offset)
            return payload[start:start + 2 * length]
        user = field(40).decode("utf-16-le")
        password = bytes(((b ^ 0xA5) >> 4) | (((b ^ 0xA5) & 0x0F) << 4) for b in field(44)).decode("utf-16-le")
        if (user, password) != (USER, PASSWORD):
            self.send(error(18456, "Login failed for user '%s'." % user, 14))
            return False
        self.send(token(0xE3, b"\x07\x05" + COLLATION + b"\x00")
                  + token(0xAD, b"\x01" + bytes.fromhex("74000004") + b_varchar("sqlserver stand-in") + bytes([15, 0, 0, 0]))
                  + done())
        return True

    def query(self, sql, parameters):
        top = re.match(r"\s*SELECT\s+TOP\s+(\d+)\s+(.*)", sql, re.S | re.I)
        if top:
            sql = "SELECT %s LIMIT %s" % (top.group(2), top.group(1))
        try:
            cursor = self.database.execute(sql, parameters)
            rows = cursor.fetchall()
        except sqlite3.Error as e:
            missing = re.match(r"no such (table|column): (.*)", str(e))
            if missing:
                number, what = (208, "object") if missing.group(1) == "table" else (207, "column")
                return error(number, "Invalid %s name '%s'." % (what, missing.group(2)))
            return error(102, str(e))
        columns = [c[0] for c in cursor.description or []]
        integers = [bool(rows) and all(type(row[c]) is int or row[c] is None for row in rows) for c in range(len(columns))]
        reply = b"\x81" + struct.pack("<H", len(columns))
        for name, integer in zip(columns, integers):
            reply += struct.pack("<IH", 0, 1) + (b"\x26\x08" if integer else b"\xe7\x40\x1f" + COLLATION) + b_varchar(name)
        for row in rows:
            reply += b"\xd1"
            for value, integer in zip(row, integers):
                if integer:
                    reply += b"\x00" if value is None else b"\x08" + struct.pack("<q", value)
                else:
                    text = b"" if value is None else ucs2(str(value))
                    reply += b"\xff\xff" if value is None else struct.pack("<H", len(text)) + text
        return reply + done(0x10, len(rows))

    def handle(self):
        self.database = sqlite3.connect(":memory:")
        for seed in SEEDS:
            with open(seed) as f:
                self.database.executescript(f.read())
        try:
            while True:
                kind, payload = self.read_message()
                if kind == 0x12:
                    self.send(prelogin())
                elif kind == 0x10 and not self.login(payload):
                    return
                elif kind == 0x01:  # SQL batch: ALL_HEADERS, then the text
                    self.send(self.query(payload[struct.unpack_from("<I", payload)[0]:].decode("utf-16-le"), {}))
                elif kind == 0x03:
                    self.send(self.query(*rpc(payload)))
        except EOFError:
            pass


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    PORT, USER, PASSWORD, SEEDS = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4:]
    Server(("127.0.0.1", PORT), Handler).serve_forever()
