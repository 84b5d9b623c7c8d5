#!/bin/bash
# Builds both programs into bin/ and runs the Setup and UnInstall jobs under Mono, each in a
# scratch folder of its own with the stand-ins of stubs/ on PATH (see shared/HOST.md).
cd "$(dirname "$0")/.." || exit 1
root=$PWD
dotnet build -nologo -v q Setup/Setup.csproj && dotnet build -nologo -v q UnInstall/UnInstall.csproj || exit 1
work=$(mktemp -d)
passed=0 failed=0
check() { if [ "$2" = 0 ]; then passed=$((passed + 1)); echo "ok   $1"; else failed=$((failed + 1)); echo "FAIL $1"; fi; }
# scratch DIR: a setup folder with both programs and the SetupConfig.xml read from stdin
scratch() { mkdir -p "$work/$1" && cp "$root"/bin/*.exe "$work/$1" && cat > "$work/$1/SetupConfig.xml"; }
# run DIR PROGRAM ARGS...: runs PROGRAM in DIR and prints what it wrote to stdout
run() { (cd "$work/$1" && env -u XDG_DESKTOP_DIR HOME="$PWD" LANG=C.UTF-8 PATH="$root/stubs:$PATH" mono "${@:2}"); }
installed() { [ -e "$work/$1/Apps\\" ] || [ -e "$work/$1/\\ObnoTix" ]; }

# Setup's job: the last id-0 RunFile is run, the shortcut reaches the desktop, the files are copied
scratch job <<'X'
<configuration>
  <RunFile id="0" name="NoSuchInstaller.application" Process="NoSuchApp" />
  <CopyFile name="one.txt" /><CopyFile name="two.txt" />
  <RunFile id="0" name="ObnoTixDivDeploy.application" Process="ObnoTixDiv" />
  <ShortCutFile name="UnInstall.exe" /><ShortCutFile name="three.txt" />
</configuration>
X
cd "$work/job" && echo 1 > one.txt && echo 2 > two.txt && echo 3 > three.txt && cd "$root"
out=$(run job Setup.exe -install)
(
  [ "$out" = $'正在执行安装程序......\n安装程序执行完成\n开始拷贝文件\n文件拷贝完成' ] &&
  cd "$work/job" && cmp 'Desktop\ObnoTixDiv.appref-ms' '\ObnoTix/ObnoTixDiv.appref-ms' &&
  cmp one.txt 'Apps\one.txt' && cmp two.txt 'Apps\two.txt' &&
  cmp UnInstall.exe '\ObnoTix\UnInstall.exe' && cmp three.txt '\ObnoTix\three.txt'
); check "Setup -install installs, copies the shortcut to the desktop and the listed files" $?

echo changed > "$work/job/Desktop\\ObnoTixDiv.appref-ms"
run job Setup.exe -install > /dev/null
[ "$(cat "$work/job/Desktop\\ObnoTixDiv.appref-ms")" = changed ]; check "a shortcut already on the desktop is kept" $?

# UnInstall's job, in the folder that Setup installed
run job UnInstall.exe > /dev/null 2>&1
(
  cd "$work/job" && [ -d '\ObnoTix' ] && [ ! -e '\ObnoTix/ObnoTixDiv.appref-ms' ] &&
  [ "$(iconv -f GB2312 -t UTF-8 '\UnObnoTix.bat')" = $'cd "\\"\ndel /f /q ObnoTix \nRMDIR /s /q ObnoTix \ndel /f /q UnObnoTix.bat ' ]
); check "UnInstall removes the deployment's shortcut and writes the batch file" $?
scratch gone < /dev/null && run gone UnInstall.exe > /dev/null 2>&1
[ -f "$work/gone/\\UnObnoTix.bat" ]; check "UnInstall with the Start-menu folder already gone goes on to the batch file" $?

default='<configuration><RunFile id="0" name="ObnoTixDivDeploy.application" Process="ObnoTixDiv" /></configuration>'
scratch args <<< "$default"
out=$(run args Setup.exe; run args Setup.exe -other; run args Setup.exe -install -other)
scratch noconfig < /dev/null && rm "$work/noconfig/SetupConfig.xml"
out+=$(run noconfig Setup.exe -install)
[ -z "$out" ] && ! installed args && ! installed noconfig; check "no -install alone or no SetupConfig.xml: nothing is done" $?

scratch noprocess <<< '<configuration><RunFile id="0" name="ObnoTixDivDeploy.application" /></configuration>'
scratch otherid <<< '<configuration><RunFile id="1" name="ObnoTixDivDeploy.application" Process="ObnoTixDiv" /></configuration>'
run noprocess Setup.exe -install > /dev/null; run otherid Setup.exe -install > /dev/null
! installed noprocess && ! installed otherid; check "a RunFile without Process or of another id installs nothing" $?

# waits about two minutes, the code's rule
scratch notfound <<< '<configuration><RunFile id="0" name="ObnoTixDivDeploy.application" Process="NoSuchApp" /><CopyFile name="UnInstall.exe" /></configuration>'
out=$(run notfound Setup.exe -install)
[ "${out##*$'\n'}" = "NoSuchApp Process not found!" ] && [ ! -e "$work/notfound/Apps\\UnInstall.exe" ]
check "an application that never starts: Process not found, nothing copied" $?

rm -rf "$work"
echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
