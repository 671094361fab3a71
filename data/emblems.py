#!/usr/bin/env python3
# Writes what EmblemManager draws a team's emblem from: the four emblem part bundles it loads (guildpatternicon,
# guildcoreicon, guildoutlineicon, guildtexticon; each one SpriteDataList asset of its keys and blank sprites),
# and its frame and mask textures (src/Resources/Textures/Emblem/, 256x256 PNGs: the emblem is drawn inside the
# mask's round, over the frame's size). Adds the bundles to dlc.json and the built-in assets' versions.
import json, os, struct, zlib
here = os.path.dirname(os.path.abspath(__file__))
parts = {
    "guildpatternicon": ["EP001", "EP002", "EP003"],
    "guildcoreicon": ["EC001", "EC002", "EC003"],
    "guildoutlineicon": ["EF001", "EF002", "EF003"],
    "guildtexticon": list("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ"),
}
for bundle, keys in parts.items():
    folder = os.path.join(here, "bundles", bundle)
    os.makedirs(folder, exist_ok=True)
    asset = {"type": "SpriteDataList", "fields": {"keys": keys, "sprites": [{"sprite": k} for k in keys]}}
    with open(os.path.join(folder, bundle + ".asset"), "w", encoding="utf-8", newline="\n") as f:
        f.write(json.dumps(asset, indent=1) + "\n")

def png(path, size, pixel):
    rows = b"".join(b"\0" + b"".join(bytes(pixel(x, y)) for x in range(size)) for y in range(size))
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data) & 0xffffffff)
    data = b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", size, size, 8, 6, 0, 0, 0)) + \
        chunk(b"IDAT", zlib.compress(rows, 9)) + chunk(b"IEND", b"")
    os.makedirs(os.path.dirname(path), exist_ok=True)
    open(path, "wb").write(data)
textures = os.path.join(here, "..", "src", "Resources", "Textures", "Emblem")
inside = lambda x, y: (x - 127.5) ** 2 + (y - 127.5) ** 2 <= 120 ** 2
png(os.path.join(textures, "EmblemFrame.png"), 256, lambda x, y: (40, 40, 40, 255) if inside(x, y) and not inside(x * 1.04 - 5, y * 1.04 - 5) else (0, 0, 0, 0))
png(os.path.join(textures, "EmblemMask.png"), 256, lambda x, y: (255, 255, 255, 255) if inside(x, y) else (0, 0, 0, 0))

dlc_file = os.path.join(here, "dlc.json")
dlc = json.load(open(dlc_file, encoding="utf-8"))
for b in parts:
    dlc.setdefault(b, {"version": 1})
with open(dlc_file, "w", encoding="utf-8", newline="\n") as f:
    f.write("{\n" + ",\n".join(" %s: %s" % (json.dumps(k), json.dumps(v)) for k, v in dlc.items()) + "\n}\n")
version_file = os.path.join(here, "..", "src", "Resources", "BuildInAssetsVersion.json")
versions = json.load(open(version_file, encoding="utf-8"))
for b in parts:
    versions.setdefault(b, dlc[b]["version"])
with open(version_file, "w", encoding="utf-8", newline="\n") as f:
    f.write(json.dumps(versions) + "\n")
