#!/usr/bin/env bash
# Signs the built updater as a release build is signed, with a throwaway self-signed code-signing
# certificate made here: "stubs/sign.sh IN.exe OUT.exe" makes cert.pem (the certificate that the
# wintrust.dll stand-in trusts through WINTRUST_CAFILE) and key.pem in OUT.exe's folder unless a
# certificate valid for another day is there, then signs IN.exe into OUT.exe with osslsigncode.
set -euo pipefail
in=$1 out=$2 dir=$(dirname "$2")
mkdir -p "$dir"
if ! openssl x509 -checkend 86400 -noout -in "$dir/cert.pem" >/dev/null 2>&1; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=Throwaway code signing" \
    -addext extendedKeyUsage=codeSigning -addext keyUsage=digitalSignature \
    -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
fi
rm -f "$out"
osslsigncode sign -certs "$dir/cert.pem" -key "$dir/key.pem" -in "$in" -out "$out" >/dev/null
