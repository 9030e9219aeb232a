#!/usr/bin/env python3
"""Writes the game's data assets as .xnb files (MonoGame's content format) from the readable sources
beside them:  *.curve.json -> Curve,  *.txt -> string[] (one entry a line),
*.levels.json -> MultiplayerMissionInformation[],  *.stages.json -> SingleplayerStageInformation[],
*.shop.json -> DeviceShop.
Run from anywhere:  python3 src/Content/build_content.py"""
import json, os, struct, sys

ROOT = os.path.dirname(os.path.abspath(__file__))

def varint(n):
    out = b""
    while True:
        b = n & 0x7F
        n >>= 7
        out += bytes([b | (0x80 if n else 0)])
        if not n:
            return out

def string(s):
    data = s.encode("utf-8")
    return varint(len(data)) + data

def xnb(readers, body):
    """readers: reader type names in index order; body: the root object, starting with its reader index."""
    head = varint(len(readers)) + b"".join(string(r) + struct.pack("<i", 0) for r in readers) + varint(0)
    content = head + body
    return b"XNBd" + bytes([5, 0]) + struct.pack("<I", 10 + len(content)) + content

def curve(src):
    keys = json.load(open(src))["keys"]
    body = varint(1) + struct.pack("<iii", 0, 0, len(keys))  # PreLoop, PostLoop = Constant
    for position, value, tangent_in, tangent_out in keys:
        body += struct.pack("<ffffi", position, value, tangent_in, tangent_out, 0)  # Smooth continuity
    return xnb(["Microsoft.Xna.Framework.Content.CurveReader"], body)

def string_array(src):
    lines = [l.rstrip("\n") for l in open(src, encoding="utf-8") if l.strip()]
    body = varint(1) + struct.pack("<I", len(lines)) + b"".join(varint(2) + string(l) for l in lines)
    return xnb(["Microsoft.Xna.Framework.Content.ArrayReader`1[[System.String, mscorlib]]",
                "Microsoft.Xna.Framework.Content.StringReader"], body)

def record_array(element, reader, fields):
    """An array of the game's own records, each written field by field in its reader's order."""
    def build(src):
        items = json.load(open(src, encoding="utf-8"))
        body = varint(1) + struct.pack("<I", len(items))
        for item in items:
            body += varint(2)
            for name, kind in fields:
                v = item[name]
                body += {"byte": lambda: struct.pack("<B", v), "bool": lambda: struct.pack("<?", v),
                         "float": lambda: struct.pack("<f", v), "string": lambda: string(v)}[kind]()
        return xnb(["Microsoft.Xna.Framework.Content.ArrayReader`1[[%s, BattleHavoc]]" % element, reader + ", BattleHavoc"], body)
    return build

levels = record_array("BattleHavoc.MultiplayerMissionInformation", "BattleHavoc.MultiplayerMissionInformationReader",
    [("MissionID", "byte"), ("MaxPlayers", "byte"), ("MissionFile", "string"), ("MissionName", "string"),
     ("MapType", "byte"), ("CanPlayInTrial", "bool")])
stages = record_array("BattleHavoc.Game.Module.Singleplayer.SingleplayerStageInformation",
    "BattleHavoc.Game.Module.Singleplayer.SingleplayerStageInformationReader",
    [("Name", "string"), ("NumberOfTargets", "byte"), ("TimeForGold", "float"), ("TimeForSilver", "float"),
     ("TimeForBronze", "float"), ("MissionFile", "string"), ("MissionThumb", "string"), ("CanPlayInTrial", "bool")])

def shop(src):
    items = json.load(open(src, encoding="utf-8"))
    body = varint(1) + struct.pack("<i", len(items))
    for i in items:
        body += string(i["Name"]) + string(i["Description"]) + struct.pack("<HHf?", i["Price"], i["DeviceID"], i["Amount"], i["AllowInTrial"]) + string(i["DeviceIcon"])
    return xnb(["DreamscapeEngine.Game.Objects.Devices.DeviceShopReader, DreamscapeEngine"], body)

BUILDERS = [(".shop.json", shop), (".levels.json", levels), (".stages.json", stages), (".curve.json", curve), (".txt", string_array)]

def main():
    for folder, _, names in os.walk(ROOT):
        for name in names:
            for ending, build in BUILDERS:
                if name.endswith(ending):
                    src = os.path.join(folder, name)
                    dst = src[: -len(ending)] + ".xnb"
                    open(dst, "wb").write(build(src))
                    print(os.path.relpath(dst, ROOT))

if __name__ == "__main__":
    sys.exit(main())
