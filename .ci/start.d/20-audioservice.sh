#!/usr/bin/env bash
# AudioWcfService (011) on http://127.0.0.1:8011/AudioService.svc (fastcgi 9011).
cd "$(dirname "$0")/../.."
exec bash scripts/host-site.sh AudioWcfService 8011 9011
