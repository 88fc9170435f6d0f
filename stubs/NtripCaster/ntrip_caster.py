#!/usr/bin/env python3
"""Stand-in NTRIP caster (NTRIP 1 style) for EltaDor's example and tests; not a real caster.

It listens on 127.0.0.1 at the port given (0: any free port). It reads a request up to its empty
line, lines ending in LF or CRLF. A request for the known mount point with good Basic credentials
gets "ICY 200 OK" and then the bytes of the data file, chunk by chunk at a steady pace, over and
over until the client closes. Wrong credentials get "401 Unauthorized", an unknown mount point
"404 Not Found", and the connection is closed. Lines starting with '$' that the client sends after
its request (NMEA GGA sentences) are recorded. Everything it does is printed, one line each:
LISTENING <port>, REQUEST <line>, 401|404 ..., STREAM <mount>, GGA <sentence>, CLOSED <bytes sent>.

The data file sample.rtcm3 holds RTCM 3-framed messages (0xD3 preamble, length, CRC-24Q) with
numbers 1005/1077/1087/1097 and random contents: RTCM-like bytes, not real corrections.

  python3 ntrip_caster.py 2101 --mount EltaDor --user user:pass
"""
import argparse
import base64
import os
import socket
import threading
import time


def log(text):
    print(text, flush=True)


def read_gga(reader, closed):
    try:
        for line in reader:
            text = line.strip().decode("ascii", "replace")
            if text.startswith("$"):
                log("GGA " + text)
    except OSError:
        pass
    closed.set()


def serve(conn, args, data):
    reader = conn.makefile("rb")
    lines = []
    while True:
        line = reader.readline()
        if not line:
            conn.close()
            return
        line = line.rstrip(b"\r\n").decode("latin-1")
        if not line:
            break
        lines.append(line)
    log("REQUEST " + (lines[0] if lines else ""))
    parts = lines[0].split() if lines else []
    mount = parts[1].lstrip("/") if len(parts) > 1 else ""
    auth = ""
    for line in lines[1:]:
        name, _, value = line.partition(":")
        if name.strip().lower() == "authorization":
            auth = value.strip()
    good = "Basic " + base64.b64encode(args.user.encode()).decode()
    if mount != args.mount:
        log("404 " + mount)
        conn.sendall(b"HTTP/1.0 404 Not Found\r\n\r\n")
        conn.close()
        return
    if auth != good:
        log("401 " + mount)
        conn.sendall(b"HTTP/1.0 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"/" + mount.encode() + b"\"\r\n\r\n")
        conn.close()
        return
    log("STREAM " + mount)
    closed = threading.Event()
    threading.Thread(target=read_gga, args=(reader, closed), daemon=True).start()
    sent = 0
    pos = 0
    try:
        conn.sendall(b"ICY 200 OK\r\n\r\n")
        while not closed.is_set():
            chunk = data[pos:pos + args.chunk]
            pos = (pos + len(chunk)) % len(data)
            conn.sendall(chunk)
            sent += len(chunk)
            time.sleep(args.interval)
    except OSError:
        pass
    conn.close()
    log("CLOSED %d" % sent)


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    parser = argparse.ArgumentParser(description="Stand-in NTRIP caster on 127.0.0.1")
    parser.add_argument("port", type=int, help="TCP port on 127.0.0.1, 0 for any free one")
    parser.add_argument("--mount", default="EltaDor", help="known mount point")
    parser.add_argument("--user", default="user:pass", help="accepted user:password")
    parser.add_argument("--data", default=os.path.join(here, "sample.rtcm3"), help="bytes to stream")
    parser.add_argument("--chunk", type=int, default=256, help="bytes per chunk")
    parser.add_argument("--interval", type=float, default=0.1, help="seconds between chunks")
    args = parser.parse_args()
    with open(args.data, "rb") as f:
        data = f.read()
    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(("127.0.0.1", args.port))
    server.listen(5)
    log("LISTENING %d" % server.getsockname()[1])
    try:
        while True:
            conn, _ = server.accept()
            threading.Thread(target=serve, args=(conn, args, data), daemon=True).start()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
