#!/usr/bin/env python3
"""Stand-in for a GSM modem in PDU mode, on a pseudo-terminal linked at PORT.

Not a device: at 9600 baud, 8 data bits, no parity and one stop bit it answers the AT commands
GsmModem sends (AT, AT+CSCA?, AT+CMGF=0, AT+CNMI, AT+CMGS, AT+CMGL=4, AT+CMGD) with OK or ERROR
as a modem does, prints each PDU it is given to send, and keeps a SIM store filled from SIM_FILE
(one SMS-DELIVER PDU a line).

    python3 stubs/modem.py [PORT] [SIM_FILE]      (PORT defaults to /tmp/gsmmodem)
"""
import os
import re
import signal
import sys
import termios
import tty

CENTER = "+8613800270500"


def tpdu_length(pdu):
    # octets after the service-centre address
    return len(pdu) // 2 - int(pdu[:2], 16) - 1


def main():
    port = sys.argv[1] if len(sys.argv) > 1 else "/tmp/gsmmodem"
    sim = {}
    if len(sys.argv) > 2:
        with open(sys.argv[2]) as f:
            pdus = [line.strip() for line in f if line.strip()]
        sim = {i + 1: pdu for i, pdu in enumerate(pdus)}

    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(port):
        os.remove(port)
    os.symlink(os.ttyname(slave), port)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print("modem on " + port, flush=True)

    sent = 0
    pending = None  # TPDU length given by AT+CMGS while waiting for the PDU
    buf = b""
    try:
        while True:
            buf += os.read(master, 4096)
            # the modem makes nothing of what comes at other line settings than 9600 8N1
            attrs = termios.tcgetattr(slave)
            if attrs[2] & (termios.CSIZE | termios.PARENB | termios.CSTOPB) != termios.CS8 \
                    or attrs[5] != termios.B9600:
                buf = b""
                continue
            while True:
                if pending is not None:
                    if b"\x1a" not in buf:
                        break
                    pdu, buf = buf.split(b"\x1a", 1)
                    pdu = pdu.decode("ascii", "replace").strip()
                    ok = re.fullmatch(r"([0-9A-F]{2})+", pdu) and tpdu_length(pdu) == pending
                    pending = None
                    if ok:
                        sent += 1
                        print("PDU " + pdu, flush=True)
                        os.write(master, b"\r\n+CMGS: %d\r\n\r\nOK\r\n" % sent)
                    else:
                        os.write(master, b"\r\nERROR\r\n")
                    continue
                if b"\r" not in buf:
                    break
                line, buf = buf.split(b"\r", 1)
                cmd = line.decode("ascii", "replace").strip(" \n\x1a").upper()
                if not cmd:
                    continue
                reply = "OK"
                m = re.fullmatch(r"AT\+(CMGS|CMGD)=(\d+)", cmd)
                if cmd in ("AT", "AT+CMGF=0") or cmd.startswith("AT+CNMI="):
                    pass
                elif cmd == "AT+CSCA?":
                    reply = '+CSCA: "%s",145\r\n\r\nOK' % CENTER
                elif cmd == "AT+CMGL=4":
                    reply = "".join("+CMGL: %d,1,,%d\r\n%s\r\n" % (i, tpdu_length(p), p)
                                    for i, p in sorted(sim.items())) + "\r\nOK"
                elif m and m.group(1) == "CMGS":
                    pending = int(m.group(2))
                    os.write(master, b"\r\n> ")
                    continue
                elif m and int(m.group(2)) in sim:
                    del sim[int(m.group(2))]
                else:
                    reply = "ERROR"
                os.write(master, ("\r\n" + reply + "\r\n").encode("ascii"))
    finally:
        os.remove(port)


if __name__ == "__main__":
    main()
