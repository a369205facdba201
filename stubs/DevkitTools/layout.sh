#!/bin/sh
# Lays out the DevkitTools stand-in (one exe, copied under each tool's name) in the folders where the hardware
# plug-ins look for the vendor tools, with the data files they read:
#   <env-root>/CyletecSDK/Tools/CommandLineTools/InitializeSdev|Edev|Hdev.exe        (020, env root = recorder environment)
#   <env-root>/CyletecSDK/Resources/Firmwares/NX/FirmwareVersion.txt                 (NX_FIRMWARE, default 5.1.0)
#   <bridge-tools>/FSEmul|getbridgeconfig|devkitmsg|SessionManagerUtil.exe, HostBridge.ini, fw.<BRIDGE_FIRMWARE>.bin
#       (default 0.3.16.0), and ImageUploader.exe + DotNetZip from projects/ImageUploader's build   ($MION_BRIDGE_TOOLS)
#   <cafe-root>/system/bin/tool/cafex|mionps.exe, system/include/sdk_ver.h (CAFE_SDK, default 21302),
#       system/bin/ghs/cafe/boot/wmc_JPN|USA|EUR_ALL.wumad (small menu-changer images the real ImageUploader accepts)
# The cafe root must lie at most 10 folders below an environment root (021 finds it by searching down for cafex.exe).
# Usage: layout.sh <env-root> <bridge-tools-dir> <cafe-root> [default-bridge-name] [default-bridge-ip]
set -e
[ $# -ge 3 ] || { echo "usage: layout.sh <env-root> <bridge-tools-dir> <cafe-root> [default-bridge-name] [default-bridge-ip]"; exit 2; }
here=$(cd "$(dirname "$0")" && pwd)
exe=${DEVKITTOOLS_EXE:-$here/bin/Debug/net48/DevkitTools.exe}
uploader=${IMAGEUPLOADER_DIR:-$here/../../projects/ImageUploader/bin/Debug/net48}
[ -f "$exe" ] || { echo "layout.sh: $exe is missing; build stubs/DevkitTools first"; exit 1; }
sdk=$1/CyletecSDK tools=$2 cafe=$3 name=${4:-bridge} ip=${5:-127.0.0.1}

mkdir -p "$sdk/Tools/CommandLineTools" "$sdk/Resources/Firmwares/NX" "$tools" \
    "$cafe/system/bin/tool" "$cafe/system/include" "$cafe/system/bin/ghs/cafe/boot"
for t in InitializeSdev InitializeEdev InitializeHdev; do cp "$exe" "$sdk/Tools/CommandLineTools/$t.exe"; done
for t in FSEmul getbridgeconfig devkitmsg SessionManagerUtil; do cp "$exe" "$tools/$t.exe"; done
for t in cafex mionps; do cp "$exe" "$cafe/system/bin/tool/$t.exe"; done
if [ -f "$uploader/ImageUploader.exe" ]; then
    cp "$uploader/ImageUploader.exe" "$uploader"/*.dll "$tools/"
else
    echo "layout.sh: no ImageUploader build in $uploader; the menu changer needs it in $tools"
fi

set -- $(echo "${NX_FIRMWARE:-5.1.0}" | tr . ' ')
printf '#define NN_FIRMWARE_VERSION_MAJOR %s\n#define NN_FIRMWARE_VERSION_MINOR %s\n#define NN_FIRMWARE_VERSION_MICRO %s\n' \
    "$1" "$2" "$3" > "$sdk/Resources/Firmwares/NX/FirmwareVersion.txt"
printf 'MION firmware image\n' > "$tools/fw.${BRIDGE_FIRMWARE:-0.3.16.0}.bin"
printf '#define CAFE_OS_SDK_VERSION %s\n' "${CAFE_SDK:-21302}" > "$cafe/system/include/sdk_ver.h"
cat > "$tools/HostBridge.ini" <<EOF
DEFAULT_BRIDGE_NAME=$name
DEFAULT_BRIDGE_IP=$ip
SESSION_NAME=session0
SESSION_DEBUG_OUT=6001
SESSION_DEBUG_CONTROL=6002
SESSION_HIO_OUT=6003
SESSION_LAUNCH_CTRL=6004
SESSION_NET_MANAGE=6005
SESSION_PCFS_SATA=6006
SESSION_CHARPCFS=6007
SESSION_BLOCKPCFS=6008
SESSION_HIO_BASE=6009
SESSION_ATAPI_EMUL=6010
EOF

python3 - "$cafe/system/bin/ghs/cafe/boot" <<'EOF'
import os, sys, zipfile
for region in ("JPN", "USA", "EUR"):
    header = bytearray(0x10000)
    header[0:5] = b"Wii U"
    header[0x844] = 0x01                        # one disc
    header[0x854:0x854 + 7] = ("WMC-" + region).encode()
    header[0x1000] = 0x20                       # part0.bin at 0x20 * 2 KiB, 2 * 32 KiB long
    header[0x1004] = 2
    header[0x4000:0x4009] = b"part0.bin"
    with zipfile.ZipFile(os.path.join(sys.argv[1], "wmc_%s_ALL.wumad" % region), "w") as z:
        z.writestr("masterheader.bin", bytes(header))
        z.writestr("part0.bin", bytes(0x10000))
        z.writestr("res.appxml.bin", "<app><os_version>0005001010008000</os_version></app>")
EOF
echo "layout.sh: tools laid out; set MION_BRIDGE_TOOLS=$tools"
