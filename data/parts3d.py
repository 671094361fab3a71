#!/usr/bin/env python3
# Writes partsassets/: the car parts' 3D assets that DLCManager finds in its data folder once installed (the built-in
# assets carry them): Meshs/<mesh>.bytes (a box of the part's size, in MeshSerializer's layout), Textures/<texture>.png
# (a blank 4x4 image) and Ref/<id>.txt (the part's mount points, "[x,y,z;...][x,y,z;...]" positions then rotations:
# a chassis places every part of the car, by PartsID; a stay places its two rollers). Names follow resData's table
# (mesh and texture are the part id; a body's stickers are textures too), and Textures/<track id>.png, the tracks' mini maps.
# Also Textures/<banner>.png, the main page's banners.
# Run it after changing PartsData or TrackData.
import json, os, struct, zlib
here = os.path.dirname(os.path.abspath(__file__))
parts = json.load(open(os.path.join(here, "bundles", "gameData", "PartsData.json"), encoding="utf-8-sig"))
out = os.path.join(here, "partsassets")
for sub in ("Meshs", "Textures", "Ref"):
    os.makedirs(os.path.join(out, sub), exist_ok=True)

# Box half-sizes (x, y, z) in metres by part type.
SIZES = {"body": (0.05, 0.02, 0.08), "chassis": (0.045, 0.005, 0.08), "motor": (0.01, 0.01, 0.015), "gearset": (0.01, 0.008, 0.01),
         "wheel": (0.005, 0.012, 0.012), "tire": (0.006, 0.014, 0.014), "battery": (0.005, 0.005, 0.025), "frontstay": (0.05, 0.003, 0.01),
         "midstay": (0.05, 0.003, 0.01), "rearstay": (0.05, 0.003, 0.01), "roller": (0.006, 0.004, 0.006)}
# Where a chassis places each part (PartsID order).
CHASSIS_POINTS = [(0, 0.02, 0), (0, 0, 0), (0, 0.01, -0.03), (0, 0.01, -0.05), (-0.01, 0.01, 0), (0.01, 0.01, 0),
                  (-0.04, 0, 0.05), (0.04, 0, 0.05), (-0.04, 0, -0.05), (0.04, 0, -0.05),
                  (-0.04, 0, 0.05), (0.04, 0, 0.05), (-0.04, 0, -0.05), (0.04, 0, -0.05),
                  (0, 0, 0.08), (0, 0, 0), (0, 0, -0.08),
                  (-0.05, 0, 0.09), (0.05, 0, 0.09), (-0.05, 0, 0), (0.05, 0, 0), (-0.05, 0, -0.09), (0.05, 0, -0.09)]
STAY_POINTS = [(-0.05, 0, 0.01), (0.05, 0, 0.01)]

def box(hx, hy, hz):
    v = [(x * hx, y * hy, z * hz) for x in (-1, 1) for y in (-1, 1) for z in (-1, 1)]
    faces = [(0, 1, 3, 2), (4, 6, 7, 5), (0, 4, 5, 1), (2, 3, 7, 6), (0, 2, 6, 4), (1, 5, 7, 3)]
    tris = [i for a, b, c, d in faces for i in (a, b, c, a, c, d)]
    return struct.pack("<ii", len(v), len(tris)) + b"".join(struct.pack("<fff", *p) for p in v) + b"".join(struct.pack("<i", i) for i in tris)

def png(w=4, h=4):
    raw = b"".join(b"\x00" + b"\xff\xff\xff\xff" * w for _ in range(h))
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data) & 0xffffffff)
    return b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 6, 0, 0, 0)) + chunk(b"IDAT", zlib.compress(raw)) + chunk(b"IEND", b"")

def ref(points):
    text = lambda ps: ";".join("%g,%g,%g" % p for p in ps)
    return "[" + text(points) + "][" + text([(0, 0, 0)] * len(points)) + "]"

for part_type, rows in parts.items():
    for part_id, row in rows.items():
        open(os.path.join(out, "Meshs", part_id + ".bytes"), "wb").write(box(*SIZES[part_type]))
        open(os.path.join(out, "Textures", part_id + ".png"), "wb").write(png())
        if row.get("sticker"):
            open(os.path.join(out, "Textures", row["sticker"] + ".png"), "wb").write(png())
        points = CHASSIS_POINTS if part_type == "chassis" else STAY_POINTS if part_type.endswith("stay") else [(0, 0, 0)]
        with open(os.path.join(out, "Ref", part_id + ".txt"), "w", encoding="utf-8", newline="\n") as f:
            f.write(ref(points))

# The tracks' mini maps (ResourcesManager.GetTrackMiniMapSprite reads the texture named by the track id): blank images too.
for track_id in json.load(open(os.path.join(here, "bundles", "stageData", "TrackData.json"), encoding="utf-8-sig")):
    open(os.path.join(out, "Textures", track_id + ".png"), "wb").write(png())

# The main page's banners (SystemData's Banners; MainPageAction loads each by its img through ResourcesManager.GetSprites).
for rows in json.load(open(os.path.join(here, "bundles", "gameData", "SystemData.json"), encoding="utf-8-sig"))["Banners"].values():
    for row in rows:
        open(os.path.join(out, "Textures", row["img"] + ".png"), "wb").write(png(16, 8))
