#!/bin/bash
# Builds valvilio.exe and the tests, then runs the tests under Mono and Xvfb.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build tests/tests.csproj -c Debug -nologo -v q
RUNNER=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
set +e
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$RUNNER" tests/bin/tests.dll -parallel none -xml tests/bin/results.xml
rc=$?
python3 - <<'PY'
import xml.etree.ElementTree as E
a = E.parse('tests/bin/results.xml').getroot().find('assembly')
print('%s passed, %s failed, %s skipped' % (a.get('passed'), int(a.get('failed')) + int(a.get('errors')), a.get('skipped')))
PY
exit $rc
