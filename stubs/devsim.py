#!/usr/bin/env python3
"""Stand-in for the device at the other end of the program's serial link (115200 8N1, framed
CRC-16 packets, see GALLATROSerialPort and DeviceComms.Device.Device).

It opens a pseudo-terminal, links its slave under a name Mono's SerialPort.GetPortNames() lists
(the first free /dev/ttyUSB<N>, or the path given), prints that name, and answers from its own
state: an 8 MB external flash with firmware, settings, config and logging partitions. Files the
program writes (FileHdr / FileDataReq / FileData / FileEOT) are kept in that flash, the file list
and file reads (FileReq) walk it, sector erase clears it. Other requests get a NACK.
Start (as root, for /dev): python3 stubs/devsim.py [/dev/ttyUSB9]; stop with Ctrl-C or SIGTERM.
The program needs the pty shim stubs/ptyshim.c preloaded to open the pseudo-terminal (see README).
"""
import os, select, signal, struct, sys, tty

# Packet codes (enum pkt, DeviceComms/Device/Device.2.cs).
ACK, NACK = 0x06, 0x15
DEV_INFO_REQ, DEV_INFO, DEV_RESET = 0x20, 0x21, 0x22
FILES_INFO_REQ, FILES_INFO = 0x23, 0x24
CONFIG_INFO_REQ, CONFIG_INFO = 0x2E, 0x2F
FILE_HDR, FILE_DATA, FILE_REQ, FILE_DATA_REQ, FILE_EOT = 0x30, 0x31, 0x32, 0x70, 0x71
ERASE_REQ, ERASE_BSY, ERASE_DONE = 0x33, 0x34, 0x35
FLASH_INFO_REQ, FLASH_INFO, PARTITIONS_SET = 0x40, 0x41, 0x42
LOGS_INFO_REQ, LOGS_INFO = 0x48, 0x49
FW_INFO_REQ, FW_INFO = 0x50, 0x51

SIZE, PAGE, SECTOR = 0x800000, 256, 0x1000
SERIAL = 123456
# sysinfo's NXE: the application BRANELOR_NXE_APP over the primary bootloader
# BRANELOR_NXE_12_A0_PRIBOOT; no secondary bootloader (0xFFFF)
APP, PRI_BOOT, SEC_BOOT = 0x0DB8, 0x0DB9, 0xFFFF
CONFIG, FILES_INFO_TYPE = 0, 1        # GALLATROFile.TypeEnum


def crc16(data, crc=0):
    """crc_ccitt_update (avr-libc), as GALLATROSerialPort."""
    for b in data:
        b ^= crc & 0xFF
        b = (b ^ (b << 4)) & 0xFF
        crc = ((b << 8) | (crc >> 8)) ^ (b >> 4) ^ (b << 3)
    return crc & 0xFFFF


class Device:
    def __init__(self, fd):
        self.fd, self.frame, self.rx = fd, 0, b''
        self.flash = bytearray(b'\xff' * SIZE)
        # Firmware, Settings, Config1, Config2, Logging: (address, length)
        self.parts = [(0, 0x100000), (0x100000, 0x10000), (0x110000, 0x600000), (0x710000, 0), (0x710000, 0xF0000)]
        self.incoming = None                  # (address, data, offsets received) of a file being written
        self.reading = 0                      # address of the file being read

    def send(self, *payload):
        data = b''.join(bytes(p) if isinstance(p, (bytes, bytearray)) else bytes([p]) for p in payload)
        head = struct.pack('<BH', self.frame, len(data) + 9)
        self.frame = (self.frame + 1) & 0xFF
        os.write(self.fd, b'\xff\xff\x02' + head + struct.pack('<H', crc16(head)) + data + struct.pack('<H', crc16(data)) + b'\x03')

    def feed(self, chunk):
        self.rx += chunk
        while len(self.rx) >= 9:
            i = self.rx.find(b'\x02')
            if i < 0 or len(self.rx) - i < 6:
                self.rx = self.rx[i:] if i >= 0 else b''
                return
            frame, length = self.rx[i + 1], struct.unpack_from('<H', self.rx, i + 2)[0]
            if crc16(self.rx[i + 1:i + 6]) or length < 9:
                self.rx = self.rx[i + 1:]
                continue
            if len(self.rx) - i < length:
                return
            pkt = self.rx[i:i + length]
            if pkt[-1] != 3 or crc16(pkt[1:-1]):
                self.rx = self.rx[i + 1:]
                continue
            self.rx = self.rx[i + length:]
            self.handle(frame, pkt[6:-3])

    def file_at(self, addr):
        """Length of the file container whose header is valid at addr, else 0."""
        if addr < 0 or addr + 27 > SIZE or crc16(self.flash[addr:addr + 25]):
            return 0
        size = struct.unpack_from('<I', self.flash, addr)[0]
        return size if 27 <= size <= SIZE - addr else 0

    def files(self):
        """Files laid one after another, sector-aligned, from the start of Config1; a leading
        files-info file gives their count."""
        found, addr = [], self.parts[2][0]
        while addr < self.parts[2][0] + self.parts[2][1] and self.file_at(addr):
            size = self.file_at(addr)
            found.append((addr, size, self.flash[addr + 14]))
            addr += -(-size // SECTOR) * SECTOR
        if found and found[0][2] == FILES_INFO_TYPE:
            found = found[:struct.unpack_from('<H', self.data_of(*found[0][:2]))[0]]
        return found

    def data_of(self, addr, size):
        """The data inside a file container (V2: from byte 25, V3: after the MD5 header)."""
        start = 25 + (struct.unpack_from('<H', self.flash, addr + 15)[0] if self.flash[addr + 4] >= 3 else 0)
        return bytes(self.flash[addr + start:addr + size - 2])

    def handle(self, frame, d):
        code = d[0]
        if code == DEV_INFO_REQ:
            stamp = b'Dec 14 2025' + b'12:00:00'
            block = lambda code, major, minor: bytes([code >> 8, code & 0xFF, major, minor]) + stamp
            self.send(DEV_INFO, 1, bytes(range(1, 13)), block(PRI_BOOT, 1, 4), block(SEC_BOOT, 1, 4), block(APP, 1, 170),
                      struct.pack('<I', SERIAL)[:3], 0)
        elif code == FLASH_INFO_REQ:
            self.send(FLASH_INFO, 3, struct.pack('<I', 0x1740EF)[:3], struct.pack('<IHI', SIZE, PAGE, SECTOR),
                      b''.join(struct.pack('<ii', *p) for p in self.parts))
        elif code == PARTITIONS_SET:
            self.parts = [struct.unpack_from('<ii', d, 1 + 8 * k) for k in range(5)]
            self.send(ACK, code, frame)
        elif code == CONFIG_INFO_REQ:
            cfg = [self.data_of(a, s) for a, s, t in self.files() if t == CONFIG]
            if cfg and len(cfg[0]) >= 2:
                self.send(CONFIG_INFO, 1, b'\x00', struct.pack('<I', len(cfg[0])), cfg[0][-2:], cfg[0][-2:])
            else:
                self.send(CONFIG_INFO, 0)
        elif code == LOGS_INFO_REQ:
            self.send(LOGS_INFO, struct.pack('<I', 0))
        elif code == FW_INFO_REQ:
            addr, size = self.parts[0][0], self.file_at(self.parts[0][0])
            head = self.data_of(addr, size)[:4] if size else bytes(4)     # major, minor, client, product
            self.send(FW_INFO, 1 if size else 2, head, struct.pack('<I', size),
                      bytes(self.flash[addr + size - 2:addr + size]) if size else b'\0\0')
        elif code == FILES_INFO_REQ:
            files, idx = self.files(), d[1] if len(d) > 1 else 0
            entries = b''
            for addr, size, typ in files[idx:]:
                entries += struct.pack('<II', addr, size) + self.flash[addr + size - 2:addr + size] + bytes([typ])
                if typ == CONFIG:
                    cfg = self.data_of(addr, size)
                    entries += struct.pack('<I', len(cfg)) + cfg[-2:] + cfg[-2:]
                else:                                # type data the program skips over
                    entries += bytes({3: 4, 4: 1, 6: 2, 9: 2, 11: 3}.get(typ, 0))
            self.send(FILES_INFO, len(files), idx, entries)
        elif code == ERASE_REQ:
            addr, count = struct.unpack_from('<IH', d, 1)
            self.send(ACK, code, frame)
            for k in range(0, count, max(1, count // 4)):
                self.send(ERASE_BSY, struct.pack('<HH', k, count))
            ok = addr % SECTOR == 0 and addr + count * SECTOR <= SIZE
            if ok:
                self.flash[addr:addr + count * SECTOR] = b'\xff' * (count * SECTOR)
            self.send(ERASE_DONE, 0 if ok else 1)
        elif code == DEV_RESET:
            self.send(ACK, code, frame)
            self.incoming = None
        elif code == FILE_HDR:                       # the program writes a file
            addr, size = struct.unpack_from('<II', d, 1)
            if addr + size > SIZE:
                self.send(NACK, code, frame, 2)
                return
            self.incoming = (addr, bytearray(size), set())
            self.send(ACK, code, frame)
            self.send(FILE_DATA_REQ, struct.pack('<II', 0, size))
        elif code == FILE_DATA and self.incoming:
            offset, n = struct.unpack_from('<IH', d, 1)
            addr, buf, got = self.incoming
            buf[offset:offset + n] = d[7:7 + n]
            got.update(range(offset, offset + n))
            if len(got) == len(buf):
                self.flash[addr:addr + len(buf)] = buf
                self.incoming = None
                self.send(FILE_EOT, 0)
        elif code == FILE_REQ:                       # the program reads a file
            self.reading = struct.unpack_from('<I', d, 1)[0]
            size = self.file_at(self.reading)
            if size:
                self.send(FILE_HDR, struct.pack('<II', self.reading, size))
            else:
                self.send(NACK, code, frame, 2)
        elif code == FILE_DATA_REQ:
            offset, n = struct.unpack_from('<II', d, 1)
            n = min(n, self.file_at(self.reading) - offset)
            for o in range(offset, offset + n, 280):
                k = min(280, offset + n - o)
                self.send(FILE_DATA, struct.pack('<IH', o, k), bytes(self.flash[self.reading + o:self.reading + o + k]))
        elif code == FILE_EOT:
            self.send(ACK, code, frame)
        elif code != ACK:
            self.send(NACK, code, frame, 0)


def main():
    master, slave = os.openpty()
    tty.setraw(slave)                # the kept slave end holds the line open between connections
    link = sys.argv[1] if len(sys.argv) > 1 else next(
        '/dev/ttyUSB%d' % n for n in range(256) if not os.path.lexists('/dev/ttyUSB%d' % n))
    os.symlink(os.ttyname(slave), link)
    try:
        signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
        print(link, flush=True)
        device = Device(master)
        while True:
            select.select([master], [], [])
            device.feed(os.read(master, 4096))
    except KeyboardInterrupt:
        pass
    finally:
        os.unlink(link)


if __name__ == '__main__':
    main()
