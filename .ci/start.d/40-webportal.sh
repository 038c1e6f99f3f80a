#!/usr/bin/env bash
# Hosts the web portal (004) on http://127.0.0.1:8004/ (fastcgi 9004), with the folders its pages
# write into. Idempotent; returns when the site answers.
#   .ci/start.d/40-webportal.sh [siteDir port fastcgiPort]   (another copy of the site elsewhere)
set -e
cd "$(dirname "$0")/../.."
site=${1:-Audio_Demo_Project}
mkdir -p "$site/Upload/OutPutDir" "$site/UploadFiles" "$site/WebSideCAR/LocalFTPFiles" "$site/FCC OPIF PORTAL"
bash scripts/host-site.sh "$site" "${2:-8004}" "${3:-9004}"
