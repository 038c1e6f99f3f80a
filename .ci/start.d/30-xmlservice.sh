#!/usr/bin/env bash
# XMLWcfService (012) site on http://127.0.0.1:8012/XMLService.svc (fastcgi 9012).
cd "$(dirname "$0")/../.." && bash scripts/host-site.sh XMLWcfService 8012 9012
