#!/usr/bin/env python3
# Writes bundles/gameData/TwitchyData.json: the MD5 (lower-case hex of the UTF-8 text, as Util.Md5Sum computes it)
# of every data file of the gameData and stageData bundles, keyed by file name without extension.
# GameDataManager.CheckTCode refuses a file whose text does not match. Run it after changing a data file.
import hashlib, json, os
here = os.path.dirname(os.path.abspath(__file__))
codes = {}
for bundle in ("gameData", "stageData"):
    folder = os.path.join(here, "bundles", bundle)
    for name in sorted(os.listdir(folder)):
        key = os.path.splitext(name)[0]
        if key == "TwitchyData":
            continue
        text = open(os.path.join(folder, name), encoding="utf-8-sig").read()
        codes[key] = hashlib.md5(text.encode("utf-8")).hexdigest()
with open(os.path.join(here, "bundles", "gameData", "TwitchyData.json"), "w", encoding="utf-8", newline="\n") as f:
    f.write(json.dumps(codes, indent=1) + "\n")
