# Stand-in for the voice importer, which decodes the voice banks of the disc's snd.afs. With
# --save-selections it checks that snd.afs is an AFS archive and writes
# tools/doa4_voice_selections.json beside itself: for each fighter folder under --out that has a
# selections/ folder, its clips' names with their SHA-256 and its voice.ini values.
import argparse
import hashlib
import json
import os
import sys

HERE = os.path.dirname(os.path.abspath(__file__))


def ini(path):
    values = {}
    if os.path.isfile(path):
        with open(path, encoding="utf-8") as file:
            for line in file:
                key, equals, value = line.strip().partition("=")
                if equals and key and not key.startswith("#"):
                    values[key.strip()] = value.strip()
    return values


def main(argv):
    parser = argparse.ArgumentParser()
    parser.add_argument("afs")
    parser.add_argument("--save-selections", action="store_true")
    parser.add_argument("--out", required=True)
    args = parser.parse_args(argv)
    try:
        with open(args.afs, "rb") as file:
            head = file.read(8)
    except OSError as error:
        print("Can't read %s: %s" % (args.afs, error.strerror or error))
        return 1
    if len(head) < 8 or head[:4] != b"AFS\0":
        print("%s is not an AFS archive" % args.afs)
        return 1
    entries = int.from_bytes(head[4:8], "little")
    if not args.save_selections:
        print("Nothing to do without --save-selections")
        return 1
    fighters = {}
    for name in sorted(os.listdir(args.out)):
        selections = os.path.join(args.out, name, "selections")
        if not os.path.isdir(selections):
            continue
        clips = {}
        for clip in sorted(os.listdir(selections)):
            if clip.lower().endswith(".wav") and os.path.isfile(os.path.join(selections, clip)):
                with open(os.path.join(selections, clip), "rb") as file:
                    clips[clip] = hashlib.sha256(file.read()).hexdigest()
        fighters[name] = {"clips": clips, "voice": ini(os.path.join(selections, "voice.ini"))}
    with open(os.path.join(HERE, "doa4_voice_selections.json"), "w", encoding="utf-8") as file:
        json.dump(fighters, file, indent=2, sort_keys=True)
    print("Saved %d fighters and %d clips (the archive holds %d entries)."
          % (len(fighters), sum(len(f["clips"]) for f in fighters.values()), entries))
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv[1:]))
