#!/usr/bin/env python3
"""Stand-in for one ECM-1220/ECM-1240 power monitor (the device is not rebuilt).

    ecm_device.py serial PORTNAME [options]   a raw pseudo-terminal linked at PORTNAME
    ecm_device.py network HOST PORT [options] connects to the program's ECM port

Once a second it sends a packet in the layout that ProcessPacket decodes, its counters grown
by the steady load given with --ch1, --ch2, --aux and --volts. It answers the command exchange
of ECMSerialInterface and ECMNetworkInterface, every step with 0xFC.
"""
import argparse
import os
import select
import signal
import socket
import sys
import time
import tty

ACK = b"\xfc"


class Monitor:
    def __init__(self, args):
        self.args = args
        self.ext = False          # type 3 packets after XTD, type 1 after PLR
        self.streaming = True
        self.command = False      # a 0xFC handshake pauses the stream until the command ends
        self.text = b""
        self.channel = 0          # CT1 or CT2, for TYP and RNG
        self.value_for = None     # the settings byte that the next byte sets
        self.settings = bytearray(32)
        self.settings[0:8] = bytes([1, 2, 1, 2, 0, 1, 1, 5])
        self.settings[8:10] = (args.firmware >> 8, args.firmware & 0xFF)
        self.settings[10] = args.id
        self.settings[11:13] = (args.serial & 0xFF, args.serial >> 8)
        self.settings[28] = 1
        self.flags = 0            # byte 31: bit 3 CH1 polarity, bit 4 CH2 polarity
        self.reset()

    def reset(self):
        self.seconds = 0
        self.ws = [0, 0]
        self.aux = [0] * 5

    def tick(self):
        self.seconds = (self.seconds + 1) % 0x1000000
        self.ws = [w + p for w, p in zip(self.ws, (self.args.ch1, self.args.ch2))]
        self.aux = [w + p for w, p in zip(self.aux, self.args.aux)]

    def packet(self):
        a = self.args
        b = bytearray([0xFE, 0xFF, 3 if self.ext else 1])
        b += int(a.volts * 10).to_bytes(2, "big")
        for w in self.ws + self.ws:                   # watt-seconds, then polarized
            b += (w % (1 << 40)).to_bytes(5, "little")
        b += bytes(4)                                 # 25..28
        b += bytes([0, 0, self.flags, a.id])          # 29..30 I/O, 31 flags, 32 I/O low
        for watts in (a.ch1, a.ch2):
            b += round(watts / a.volts * 100).to_bytes(2, "little")
        b += self.seconds.to_bytes(3, "little")
        if self.ext:
            for w in self.aux:
                b += (w % (1 << 32)).to_bytes(4, "little")
            b += (a.dc).to_bytes(2, "little")
        b += b"\xff\xfe"
        return bytes(b + bytes([sum(b) & 0xFF]))

    def block(self):
        self.settings[31] = sum(self.settings[:31]) & 0xFF
        return bytes(self.settings)

    def receive(self, data):
        """Returns what to send back for the bytes that came in."""
        out = b""
        for c in data:
            if self.value_for is not None:
                self.settings[self.value_for] = c
                self.value_for = None
                self.command = False
                out += ACK
            elif c == 0xFC:
                self.command, self.text = True, b""
                out += ACK
            elif self.command:
                self.text += bytes([c])
                if len(self.text) == 3:
                    out += self.run(self.text.decode("ascii", "replace"))
                    self.text = b""
        return out

    def run(self, cmd):
        done = True
        reply = ACK
        if cmd in ("XTD", "PLR"):
            self.ext, self.streaming = cmd == "XTD", True
        elif cmd == "OFF":
            self.streaming = False
        elif cmd == "RCV":
            reply += self.block()
        elif cmd in ("NG1", "NG2"):
            self.flags ^= 0x08 if cmd == "NG1" else 0x10
        elif cmd == "RST":
            self.reset()
        elif cmd == "SPK":
            reply += self.packet()
        elif cmd in ("CT1", "CT2"):
            self.channel, done = int(cmd[2]) - 1, False
        elif cmd in ("TYP", "RNG", "PTT", "PTR"):
            self.value_for = {"TYP": 2 * self.channel, "RNG": 2 * self.channel + 1, "PTT": 4, "PTR": 5}[cmd]
            done = False
        elif cmd in ("TOG", "SET", "RQS"):
            done = False
        else:
            return b""
        if done:
            self.command = False
        print("command", cmd, flush=True)
        return reply


def main():
    p = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
    p.add_argument("mode", choices=["serial", "network"])
    p.add_argument("target", nargs="+", help="PORTNAME, or HOST PORT")
    p.add_argument("--ch1", type=int, default=600, help="CH1 load in watts")
    p.add_argument("--ch2", type=int, default=240, help="CH2 load in watts")
    p.add_argument("--aux", type=int, nargs=5, default=[100, 50, 25, 10, 5], help="AUX1..5 loads in watts")
    p.add_argument("--volts", type=float, default=120.0)
    p.add_argument("--dc", type=int, default=12, help="AUX5 DC volts")
    p.add_argument("--id", type=int, default=1, help="device id")
    p.add_argument("--serial", type=int, default=1234, help="serial number")
    p.add_argument("--firmware", type=int, default=300)
    args = p.parse_args()

    if args.mode == "serial":
        master, slave = os.openpty()
        tty.setraw(master)
        tty.setraw(slave)
        if os.path.lexists(args.target[0]):
            os.remove(args.target[0])
        os.symlink(os.ttyname(slave), args.target[0])
        # The slave stays open here too, so the line lives on while the program closes it.
        # While nobody reads, what is sent is dropped rather than waited on, as on a real line.
        os.set_blocking(master, False)

        def write(b):
            try:
                os.write(master, b)
            except BlockingIOError:
                pass
        read = lambda: os.read(master, 256)
        print("serial", args.target[0], "->", os.ttyname(slave), flush=True)
    else:
        sock = socket.create_connection((args.target[0], int(args.target[1])))
        master = sock.fileno()
        read, write = (lambda: sock.recv(256)), sock.sendall
        print("network", args.target[0], args.target[1], flush=True)

    monitor = Monitor(args)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    try:
        run(monitor, master, read, write)
    finally:
        if args.mode == "serial":
            os.remove(args.target[0])


def run(monitor, master, read, write):
    due = time.monotonic() + 1
    while True:
        if select.select([master], [], [], max(0, due - time.monotonic()))[0]:
            data = read()
            if not data:
                break
            reply = monitor.receive(data)
            if reply:
                write(reply)
        if time.monotonic() >= due:
            due += 1
            monitor.tick()
            if monitor.streaming and not monitor.command:
                write(monitor.packet())


if __name__ == "__main__":
    main()
