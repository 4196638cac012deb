#!/usr/bin/env bash
# Runs the updater on Mono with the stand-ins in stubs/:
#   stubs/run-updater.sh server 8080     the update server stand-in on 127.0.0.1:8080, serving the
#                                        signed updater and the installer stand-in (record:
#                                        stubs/out/run/server.txt)
#   stubs/run-updater.sh ARGS...         builds the updater and the stand-ins, signs the updater
#                                        into stubs/out/run/ (stubs/sign.sh), puts Installer.exe
#                                        and VMSWizards.exe beside it and starts it with ARGS
# The stand-ins' records and folders are in stubs/out/run/ unless their variables are set.
set -euo pipefail
stubs=$(cd "$(dirname "$0")" && pwd)
run=$stubs/out/run
if [ "${1-}" = server ]; then
  mkdir -p "$run"
  exec python3 "$stubs/vms-server.py" --port "${2:-8080}" --updater "$run/Updater.exe" \
    --installer "$run/Installer.exe" --record "$run/server.txt"
fi
for project in src/Install/Updater/Updater.csproj stubs/Installer/Installer.csproj stubs/VMSWizards/VMSWizards.csproj; do
  dotnet build "$stubs/../$project" -nologo -v q >/dev/null
done
make -s -C "$stubs/native"
bin=$stubs/../src/Install/Updater/bin/Debug/net48
"$stubs/sign.sh" "$bin/Updater.exe" "$run/Updater.exe"
cp "$bin/Updater.exe.config" "$run/"
cp "$stubs/Installer/bin/Debug/net48/Installer.exe" "$stubs/VMSWizards/bin/Debug/net48/VMSWizards.exe" "$run/"
# The updater relaunches itself from -cdir: Mono finds its assemblies through MONO_PATH.
export MONO_PATH=$(cd "$bin" && pwd)
export LD_LIBRARY_PATH=$stubs/native/out${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
export PATH=$stubs/shutdown:$PATH
export WINTRUST_CAFILE=$run/cert.pem
export MONO_REGISTRY_PATH=${MONO_REGISTRY_PATH:-$run/registry}
export TASKSCHEDULER_DIR=${TASKSCHEDULER_DIR:-$run/tasks}
export INSTALLER_RECORD=${INSTALLER_RECORD:-$run/installer.txt}
export VMSWIZARDS_RECORD=${VMSWIZARDS_RECORD:-$run/vmswizards.txt}
export SHUTDOWN_RECORD=${SHUTDOWN_RECORD:-$run/shutdown.txt}
exec mono "$run/Updater.exe" "$@"
