# Stand-in for starting the built game with the launcher's saved settings (--play --saved).
# It reads private/launcher.json, prints the settings the game would start with, checks the
# runner that build_game.py wrote and that the disc image it records still exists.
import json
import os
import sys

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
RUNNER = os.path.join(ROOT, "build", "recomp-program-mingw", "recomp_program_runner.exe")
SETTINGS = os.path.join(ROOT, "private", "launcher.json")


def main(argv):
    if argv != ["--play", "--saved"]:
        print("usage: run_game.py --play --saved")
        return 1
    try:
        with open(SETTINGS, encoding="utf-8") as file:
            settings = json.load(file)
    except (OSError, ValueError) as error:
        print("Can't read the settings in private/launcher.json: %s" % error)
        return 1
    for key in sorted(settings):
        print("%s = %s" % (key, json.dumps(settings[key])))
    try:
        with open(RUNNER, encoding="utf-8") as file:
            built = dict(line.rstrip("\n").split("=", 1) for line in file if "=" in line)
    except OSError:
        print("The game is not built: no build/recomp-program-mingw/recomp_program_runner.exe")
        return 1
    if not os.path.isfile(built.get("image", "")):
        print("The disc image the game was built from is gone: %s" % built.get("image"))
        return 1
    print("Starting the game built from %s" % os.path.basename(built["image"]))
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv[1:]))
