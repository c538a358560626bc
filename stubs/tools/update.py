# Stand-in for the updater and its release server. The folder releases/ beside the programs
# stands in for the server: each subfolder is a release named by its version and holds that
# release's files. "check" prints the newest version above the one in VERSION, or nothing;
# "install" copies that release over the program folder, writes VERSION and prints the version.
import os
import shutil
import sys

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
RELEASES = os.path.join(ROOT, "releases")
VERSION = os.path.join(ROOT, "VERSION")


def number(version):
    try:
        return tuple(int(part) for part in version.strip().split("."))
    except ValueError:
        return None


def main(argv):
    if argv not in (["check"], ["install"]):
        print("usage: update.py check|install")
        return 1
    if not os.path.isdir(RELEASES):
        print("Can't reach the release server")
        return 1
    with open(VERSION, encoding="utf-8") as file:
        current = number(file.read()) or ()
    newer = [name for name in os.listdir(RELEASES)
             if os.path.isdir(os.path.join(RELEASES, name)) and (number(name) or ()) > current]
    if not newer:
        return 0
    newest = max(newer, key=number)
    if argv == ["install"]:
        shutil.copytree(os.path.join(RELEASES, newest), ROOT, dirs_exist_ok=True)
        with open(VERSION, "w", encoding="utf-8") as file:
            file.write(newest + "\n")
    print(newest)
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv[1:]))
