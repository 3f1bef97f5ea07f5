#!/usr/bin/env python3
# Stand-in for the game's content server: writes its pack listing and its packs (zips of src/Resources files) into a folder for a static file server.
import json
import os
import sys
import zipfile

APP_ID = "racer"
LATEST_APP_VERSION = "1.0"
# fileName, assetVersion, screenSize ("0320x0480" marks a tutorial pack), folders of src/Resources it holds
PACKS = [
    ("design", "1.0.0", "0320x0480", ["IAPCosts", "Localisation", "OtherDesignOTA"]),
    ("levels", "1.0.0", "1080x1920", ["LevelsCSV"]),
]


def main():
    if len(sys.argv) < 3:
        sys.exit("usage: build.py BASE_URL OUT_DIR [RESOURCES_DIR]")
    base_url, out_dir = sys.argv[1].rstrip("/"), sys.argv[2]
    here = os.path.dirname(os.path.abspath(__file__))
    resources = sys.argv[3] if len(sys.argv) > 3 else os.path.join(here, "..", "..", "src", "Resources")

    os.makedirs(os.path.join(out_dir, "packs"), exist_ok=True)
    data = []
    for name, version, screen, folders in PACKS:
        path = os.path.join(out_dir, "packs", name + ".zip")
        with zipfile.ZipFile(path, "w", zipfile.ZIP_DEFLATED) as z:
            for folder in folders:
                for file in sorted(os.listdir(os.path.join(resources, folder))):
                    z.write(os.path.join(resources, folder, file), folder + "/" + file)
        data.append({"fileName": name, "assetVersion": version, "status": "liv",
                     "url": base_url + "/packs/" + name + ".zip", "screenSize": screen,
                     "fileSize": os.path.getsize(path)})

    listing = os.path.join(out_dir, "amps", "api", "listassets")
    os.makedirs(listing, exist_ok=True)
    with open(os.path.join(listing, APP_ID), "w") as f:
        json.dump({"result": {"meta": {"latestAppVersion": LATEST_APP_VERSION}, "data": data}}, f, indent=1)


main()
