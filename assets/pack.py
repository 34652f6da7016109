#!/usr/bin/env python3
"""Packs the files of this folder (all but this script) into a GOB of the new form, the
assets.gob that valvilio.exe opens next to itself.

Usage: python3 pack.py OUTPUT.gob

Layout (little-endian): "GOB ", uint32 version 0x14, uint32 index offset 12; at 12 uint32 count,
then count entries of uint32 offset, uint32 length, char[128] NUL-padded name; then the data.
"""
import os
import struct
import sys

here = os.path.dirname(os.path.abspath(__file__))
me = os.path.basename(__file__)
names = sorted(n for n in os.listdir(here) if n != me and os.path.isfile(os.path.join(here, n)))
blobs = [open(os.path.join(here, n), 'rb').read() for n in names]

index = struct.pack('<I', len(names))
offset = 12 + 4 + len(names) * (8 + 128)
for name, blob in zip(names, blobs):
    raw = name.encode('latin-1')
    if len(raw) > 127:
        sys.exit('name too long for a GOB entry: ' + name)
    index += struct.pack('<II128s', offset, len(blob), raw)
    offset += len(blob)

out = sys.argv[1]
tmp = out + '.tmp'
with open(tmp, 'wb') as f:
    f.write(b'GOB ' + struct.pack('<II', 0x14, 12) + index + b''.join(blobs))
os.replace(tmp, out)
