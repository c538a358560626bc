# Stand-in for the game's build, which lifts and recompiles the game from the Disc 2 image.
# It checks that the image is an Xbox disc image (the MICROSOFT*XBOX*MEDIA mark at sector 32),
# reads it through, and writes build/recomp-program-mingw/recomp_program_runner.exe: a small
# text file, the stand-in for the built game, recording the image's path and SHA-256.
import hashlib
import os
import sys

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
RUNNER = os.path.join(ROOT, "build", "recomp-program-mingw", "recomp_program_runner.exe")
MARK = b"MICROSOFT*XBOX*MEDIA"
SECTOR = 2048


def main(argv):
    if len(argv) != 1:
        print("usage: build_game.py <disc image>")
        return 1
    image = os.path.abspath(argv[0])
    print("Reading " + os.path.basename(image))
    try:
        size = os.path.getsize(image)
        digest = hashlib.sha256()
        with open(image, "rb") as disc:
            disc.seek(32 * SECTOR)
            if disc.read(len(MARK)) != MARK:
                print("Not an Xbox disc image: no MICROSOFT*XBOX*MEDIA mark at sector 32")
                return 1
            print("Found the Xbox media header")
            disc.seek(0)
            done, shown = 0, -1
            for chunk in iter(lambda: disc.read(1 << 22), b""):
                digest.update(chunk)
                done += len(chunk)
                percent = done * 100 // size if size else 100
                if percent // 10 != shown:
                    shown = percent // 10
                    print("Reading the image: %d%%" % percent)
    except OSError as error:
        print("Can't read the disc image: %s" % (error.strerror or error))
        return 1
    print("Lifting and compiling the game")
    os.makedirs(os.path.dirname(RUNNER), exist_ok=True)
    with open(RUNNER, "w", encoding="utf-8") as runner:
        runner.write("image=%s\nsha256=%s\n" % (image, digest.hexdigest()))
    print("Built " + os.path.relpath(RUNNER, ROOT))
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv[1:]))
