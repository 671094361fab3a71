#!/usr/bin/env python3
# Builds the race's track and environment bundles (data/tracks/<id>/, data/environments/<id>/) from the shipped
# track table (bundles/stageData/TrackData.json): each track's segments, laid one after another, become the
# lanes' points, rotations and events that Track, MoveOnTrack and CarStatusController read, the pieces that
# TrackBuilder places, and the camera points of RaceCameraConroller. Each lap runs in its own lane, so a track
# has as many lanes (and cars) as laps. The number of points goes back into TrackData as "length", which
# RaceManager checks against the track it loads. Run it after changing TrackData, then checksums.py.
import json
import math
import os

HERE = os.path.dirname(os.path.abspath(__file__))
UNIT = 10.0      # world units for a segment length of 1
STEP = 2.0       # world units between two points
LANE = 3.0       # world units between two lanes
PIECES = {"straight": "Straight", "corner": "Corner", "slope": "Slope", "wave": "Wave", "jump": "Jump", "lanechange": "Cross"}
ENVIRONMENTS = ["env_001"]


def lap(segments):
    """One lap along the centre line: its points (x, y, z, heading), events (index, type, value) and pieces."""
    x = y = z = heading = 0.0
    points, events, pieces = [], [], []
    for seg in segments:
        kind, length = seg["type"], seg["length"] * UNIT
        n = max(1, int(round(length / STEP)))
        start = len(points)
        pieces.append({"id": len(pieces), "position": [round(x, 3), round(y, 3), round(z, 3)], "eulerAngles": [0, round(heading, 3), 0],
                       "type": PIECES[kind], "flipped": False})
        angle = seg.get("angle", 0)
        if kind == "corner":
            # the sharper the corner, the more it turns the car away from its drive (Mini4WD's steer angle)
            events.append((start, "Corner", round(1.0 - 0.002 * angle / 90.0, 4)))
        elif kind == "slope":
            events.append((start, "Uphill", round(math.tan(math.radians(angle)), 4)))
            events.append((start + n // 2, "Downhill", round(-math.radians(angle), 4)))
        elif kind == "wave":
            events.append((start, "Wave", 0.995))
        elif kind == "jump":
            events.append((start, "Straight", 0))
            events.append((start + n // 2, "Jump", angle))
        else:
            events.append((start, "Straight", 0))
        for i in range(n):
            points.append((x, y, z, heading))
            if kind == "corner":
                heading += angle / n
            d = length / n
            if kind == "slope":
                y += (1 if i < n // 2 else -1) * d * math.tan(math.radians(angle))
            x += d * math.sin(math.radians(heading))
            z += d * math.cos(math.radians(heading))
        if kind == "slope":
            events.append((len(points), "EndHill", 0))
    return points, events, pieces


def track(track_id, row):
    laps = row["laps"]
    points, events, pieces = lap(row["segments"])
    n = len(points)
    positions, rotations, lane_events = [], [], []
    for k in range(laps):
        for (x, y, z, h) in points:
            # lane k runs k lanes to the right of the centre line
            r = math.radians(h + 90)
            positions.append([round(x + k * LANE * math.sin(r), 3), round(y, 3), round(z + k * LANE * math.cos(r), 3)])
            rotations.append([0, round(h, 3), 0])
        for (i, kind, value) in events:
            if i < n:
                lane_events.append({"point": k * n + i, "type": kind, "value": value})
        if k < laps - 1:
            lane_events.append({"point": (k + 1) * n, "type": "LapEnd", "value": 0})
    positions.append(positions[0])
    rotations.append(rotations[0])
    cameras = [
        {"position": "(0, 0, 0)", "rotateAngles": "(0, 0, 0)", "fieldOfView": 60, "followPosition": True, "followRotation": True, "lookAtTarget": True,
         "offsetPosition": "(0, 6, -12)", "offsetRotateAngles": "(20, 0, 0)"},
        {"position": "(0, 60, 0)", "rotateAngles": "(90, 0, 0)", "fieldOfView": 70, "followPosition": False, "followRotation": False, "lookAtTarget": True,
         "offsetPosition": "(0, 0, 0)", "offsetRotateAngles": "(0, 0, 0)"},
        {"position": "(0, 0, 0)", "rotateAngles": "(0, 0, 0)", "fieldOfView": 50, "followPosition": True, "followRotation": False, "lookAtTarget": True,
         "offsetPosition": "(15, 5, 0)", "offsetRotateAngles": "(0, 0, 0)"},
    ]
    prefab = {"name": track_id, "components": [{"type": "Track", "fields": {
        "lanesData": {"numOfLanes": laps, "startPointIndexs": [k * n for k in range(laps)], "pointsPosition": positions,
                      "pointsRotation": rotations, "eventData": lane_events},
        "partsDataList": pieces,
        "cameraPointsJson": json.dumps(cameras, separators=(",", ":"))}}]}
    return prefab, len(positions)


def environment(envir_id):
    material = {"material": envir_id, "shader": "Standard"}
    return {"name": envir_id, "components": [{"type": "MeshFilter"}, {"type": "MeshRenderer", "fields": {"sharedMaterial": material}}],
            "children": [{"name": "Ground", "components": [{"type": "MeshFilter"}, {"type": "MeshRenderer", "fields": {"sharedMaterial": material}}]}]}


def write(folder, name, prefab):
    os.makedirs(folder, exist_ok=True)
    with open(os.path.join(folder, name + ".prefab"), "w") as f:
        json.dump(prefab, f, separators=(",", ":"))
        f.write("\n")


def main():
    table_path = os.path.join(HERE, "bundles", "stageData", "TrackData.json")
    with open(table_path) as f:
        table = json.load(f)
    for track_id, row in table.items():
        prefab, length = track(track_id, row)
        write(os.path.join(HERE, "tracks", track_id), track_id, prefab)
        row["length"] = length
    with open(table_path, "w") as f:
        json.dump(table, f, indent=1, ensure_ascii=False)
        f.write("\n")
    for envir_id in ENVIRONMENTS:
        write(os.path.join(HERE, "environments", envir_id), envir_id, environment(envir_id))


if __name__ == "__main__":
    main()
