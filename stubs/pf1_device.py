#!/usr/bin/env python3
"""Stand-in for a PF1 unit on its USB serial port, for machines that have no PF1.

It opens a pseudo-terminal, prints the terminal's path as its first line and then answers the
commands of PF1Port's command table (read from src/PF1Port.cs) in the packet framing written down
in PF1Port.cs: "<header>[ <parameters>] *<checksum>\\r\\n". It holds the serial number and firmware
version it was started with, stores what each command with parameters writes and answers reads
from that state. A packet with a wrong checksum gets "$err 1", an unknown command, or one given
parameters where its rule takes none, "$err 2". Once its bootloader is invoked it stops
answering. With --bad-checksum every reply goes out with a wrong checksum, as on a noisy line.
Every packet it receives and sends is printed, so a caller can see what the updater asked for.

    pf1_device.py --sn PF1-0042 --fw V1.02.03
"""
import argparse
import ast
import os
import pty
import re
import sys
import tty

PF1PORT_CS = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "src", "PF1Port.cs")
RULE = re.compile(r'new PF1_Protocol_Rules\("(\w+)","((?:[^"\\]|\\.)*)",(\d+),"((?:[^"\\]|\\.)*)",(\d+),(\d+)\)')


def command_table():
    """tx_hdr -> (rx_hdr, rx_parms_qty, tx_parms_qty) for every rule that sends something."""
    table = {}
    with open(PF1PORT_CS, encoding="utf-8") as source:
        for _name, tx_hdr, tx_qty, rx_hdr, rx_qty, _timeout in RULE.findall(source.read()):
            tx_hdr = ast.literal_eval('"' + tx_hdr + '"')
            if tx_hdr:
                table[tx_hdr] = (ast.literal_eval('"' + rx_hdr + '"'), int(rx_qty), int(tx_qty))
    return table


def checksum(data, parameters):
    """PF1Port.Checksum_Calculate: XOR of the bytes, with its excluded values replaced by 0x55."""
    value = 0
    for byte in data:
        value ^= byte
    if value in (0x00, 0x20) or (parameters and value in (0x2A, 0x2C)):
        value = 0x55
    return value


def packet(body, parameters, bad_checksum=False):
    data = body.encode("latin-1")
    return data + b" *" + bytes([(checksum(data, parameters) + bad_checksum) & 0xFF]) + b"\r\n"


class Device:
    def __init__(self, serial_number, firmware_version, bad_checksum=False):
        self.table = command_table()
        self.bad_checksum = bad_checksum
        self.state = {"$read srno": serial_number, "$user srno": serial_number, "$fw ver": firmware_version}
        self.bootloader = False

    def answer(self, line):
        """The reply to one received line (without its \\r\\n), or None once in the bootloader."""
        if self.bootloader:
            return None
        if len(line) < 3 or line[-3:-1] != b" *":
            return packet("$err 2", True, self.bad_checksum)
        body = line[:-3].decode("latin-1")
        matches = [tx for tx in self.table if body == tx or body.startswith(tx + " ")]
        tx_hdr = max(matches, key=len) if matches else None
        parameters = body[len(tx_hdr) + 1:] if matches and body != tx_hdr else None
        if tx_hdr is None or (parameters is not None) != (self.table[tx_hdr][2] != 0):
            return packet("$err 2", True, self.bad_checksum)
        if checksum(line[:-3], parameters is not None) != line[-1]:
            return packet("$err 1", True, self.bad_checksum)
        rx_hdr, rx_qty, _tx_qty = self.table[tx_hdr]
        if parameters is not None:
            self.state[rx_hdr] = parameters
        value = self.state.get(rx_hdr, ",".join(["0"] * rx_qty))
        if tx_hdr == "$fw image updt":
            self.bootloader = True
            value = "OK"
            print("bootloader invoked", flush=True)
        return packet(rx_hdr + " " + value if rx_qty else rx_hdr, rx_qty != 0, self.bad_checksum)


def main():
    parser = argparse.ArgumentParser(description="PF1 device stand-in on a pseudo-terminal")
    parser.add_argument("--sn", default="PF1-0001", help="serial number it reports")
    parser.add_argument("--fw", default="V1.00.00", help="firmware version it reports")
    parser.add_argument("--bad-checksum", action="store_true", help="send every reply with a wrong checksum")
    args = parser.parse_args()

    device = Device(args.sn, args.fw, args.bad_checksum)
    master, slave = pty.openpty()
    tty.setraw(slave)
    print(os.ttyname(slave), flush=True)

    received = b""
    while True:
        try:
            received += os.read(master, 4096)
        except OSError:
            break
        end = received.find(b"\r\n")
        while end != -1:
            line, received = received[:end], received[end + 2:]
            print("rx", line, flush=True)
            reply = device.answer(line)
            if reply is not None:
                os.write(master, reply)
                print("tx", reply, flush=True)
            end = received.find(b"\r\n")


if __name__ == "__main__":
    sys.exit(main())
