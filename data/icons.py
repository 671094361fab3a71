#!/usr/bin/env python3
# Writes the icon bundles ResourcesManager loads (LoadPartsIcon, LoadMaterialIcon): bundles/<type>icon/ for each part
# type of PartsData (the icons of its parts, by part id or modelId, and a body's stickers) and bundles/materialicon/
# (the materials of ModData, by id and icon name), and bundles/mainpageicon, which the main page loads (LoadIcon) for its
# offers' buttons: MainPageAction.OfferType's names, with their labels by IMAGE_KEY (_0 EN, _1 ZH-HK).
# Each holds one SpriteDataList asset: its keys and blank sprites.
# Adds the bundles to dlc.json and to the built-in assets' versions (src/Resources/BuildInAssetsVersion.json), so the
# first start installs them with the others. Run it after changing PartsData or ModData.
import json, os
here = os.path.dirname(os.path.abspath(__file__))
def load(name):
    return json.load(open(os.path.join(here, "bundles", "gameData", name), encoding="utf-8-sig"))
def write(bundle, keys):
    folder = os.path.join(here, "bundles", bundle)
    os.makedirs(folder, exist_ok=True)
    asset = {"type": "SpriteDataList", "fields": {"keys": keys, "sprites": [{"sprite": k} for k in keys]}}
    with open(os.path.join(folder, bundle + ".asset"), "w", encoding="utf-8", newline="\n") as f:
        f.write(json.dumps(asset, indent=1) + "\n")
bundles = []
for part_type, rows in load("PartsData.json").items():
    keys = []
    for part_id, row in rows.items():
        for key in (part_id, row.get("modelId"), row.get("sticker")):
            if key and key not in keys:
                keys.append(key)
    write(part_type + "icon", keys)
    bundles.append(part_type + "icon")
materials = load("ModData.json")["Materials"]
keys = []
for mat_id, row in materials.items():
    for key in (mat_id, row.get("icon")):
        if key and key not in keys:
            keys.append(key)
write("materialicon", keys)
bundles.append("materialicon")
write("mainpageicon", [k for offer in ("starterpack", "special", "iap") for k in (offer, offer + "_0", offer + "_1")])
bundles.append("mainpageicon")
dlc_file = os.path.join(here, "dlc.json")
dlc = json.load(open(dlc_file, encoding="utf-8"))
for b in bundles:
    dlc.setdefault(b, {"version": 1})
with open(dlc_file, "w", encoding="utf-8", newline="\n") as f:
    f.write("{\n" + ",\n".join(" %s: %s" % (json.dumps(k), json.dumps(v)) for k, v in dlc.items()) + "\n}\n")
version_file = os.path.join(here, "..", "src", "Resources", "BuildInAssetsVersion.json")
versions = json.load(open(version_file, encoding="utf-8"))
for b in bundles:
    versions.setdefault(b, dlc[b]["version"])
with open(version_file, "w", encoding="utf-8", newline="\n") as f:
    f.write(json.dumps(versions) + "\n")
