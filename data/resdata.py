#!/usr/bin/env python3
# Writes bundles/resData: the car parts' resource table that ResourcesManager reads (PartsResData: for each part of
# PartsData, its mesh, material and texture names and its colour; for each body, its stickers) and the sprite table
# (SpriteResData, an empty object: ResourcesManager reads nothing from it); and bundles/avataricon, the avatars'
# icons (one SpriteDataList asset: AvatarData's ids and blank sprites), which LoadAvatarIcon installs for GetIcon.
# Both ship in the built-in assets. Run it after changing PartsData or AvatarData.
import json, os
here = os.path.dirname(os.path.abspath(__file__))
parts = json.load(open(os.path.join(here, "bundles", "gameData", "PartsData.json"), encoding="utf-8-sig"))
res, stickers = {}, {}
for part_type, rows in parts.items():
    for part_id, row in rows.items():
        res[part_id] = {"id": part_id, "mesh": part_id, "material": part_type, "texture": part_id, "color": row.get("color", 16777215)}
        if part_type == "body" and row.get("sticker"):
            stickers[part_id] = [{"texture": row["sticker"], "color": 16777215}]
out = os.path.join(here, "bundles", "resData")
os.makedirs(out, exist_ok=True)
with open(os.path.join(out, "PartsResData.txt"), "w", encoding="utf-8", newline="\n") as f:
    f.write(json.dumps({"parts": res, "stickers": stickers}, indent=1) + "\n")
with open(os.path.join(out, "SpriteResData.txt"), "w", encoding="utf-8", newline="\n") as f:
    f.write("{}\n")

avatars = json.load(open(os.path.join(here, "bundles", "gameData", "AvatarData.json"), encoding="utf-8-sig"))
icons = os.path.join(here, "bundles", "avataricon")
os.makedirs(icons, exist_ok=True)
keys = list(avatars.keys())
with open(os.path.join(icons, "avataricon.asset"), "w", encoding="utf-8", newline="\n") as f:
    f.write(json.dumps({"type": "SpriteDataList", "fields": {"keys": keys, "sprites": [{"sprite": k} for k in keys]}}, indent=1) + "\n")
