#!/usr/bin/env bash
# Builds pdf-install and the setup stand-in, then starts pdf-install as a user would, one case a job,
# each in a fresh folder, with the two download servers pointed at a local python3 http.server.
set -u
cd "$(dirname "$0")/.."
dotnet build src -nologo -v q > /dev/null && dotnet build stubs/setup -nologo -v q > /dev/null || exit 1
exe=$PWD/src/bin/Debug/net48/pdf-install.exe
setup=$PWD/stubs/setup/bin/Debug/net48/PDFCreator-1_1_0_setup.exe
file=PDFCreator-1_1_0_setup.exe
work=$(mktemp -d)
root=$work/root
downloads=$root/http:/www.downloads.example/files
mirror=$root/http:/www.mirror.example/files
mkdir -p "$downloads" "$mirror"
python3 -u -m http.server 0 --bind 127.0.0.1 --directory "$root" > "$work/server.out" 2>&1 &
server=$!
trap 'kill $server; rm -rf "$work" /pdfcreator' EXIT
until port=$(grep -o 'port [0-9]*' "$work/server.out" | cut -d' ' -f2) && [ -n "$port" ]; do sleep 0.1; done
export MONO_IOMAP=all http_proxy=http://127.0.0.1:$port
unset no_proxy NO_PROXY
passed=0
failed=0

# fresh NAME: a new current folder $dir, no server files, /pdfcreator removed
fresh()
{
    dir=$work/$1
    log=$dir/pdf-install.log
    mkdir "$dir"
    rm -rf /pdfcreator "$downloads/$file" "$mirror/$file"
}
# start ARGS...: pdf-install as README starts it, from $dir
start()
{
    (cd "$dir" && mono "$exe" "$@" > "$dir/out" 2>&1)
}
has()
{
    grep -qF -- "$1" "$log"
}
installed()
{
    has "Installing ... " && has "Installation completed" && [ -f /pdfcreator/pdfcreator.exe ] &&
        grep -q -- /verysilent /pdfcreator/setup-args.txt && grep -q -- /forceinstall /pdfcreator/setup-args.txt
}
check()
{
    if "$1"; then
        passed=$((passed + 1))
    else
        failed=$((failed + 1))
        echo "FAILED: $1"
        cat "$dir/out"
    fi
}

nowhere()
{
    fresh nowhere
    start -x && grep -q 'pdf-install\.exe$' "$log" && has "Bad input parameter expect -path= got -x" &&
        [ "$(grep -c "File not found on server" "$log")" = 2 ] &&
        tail -n 1 "$log" | grep -q "Installation file does not exist$" && [ ! -e /pdfcreator ]
}
already_installed()
{
    fresh already_installed
    mkdir /pdfcreator && cp "$setup" /pdfcreator/pdfcreator.exe && cp "$setup" "$dir/$file"
    start && has "Program installed" && has "Version 1.1.0.0" && ! has "Installing" && [ ! -e /pdfcreator/setup-args.txt ]
}
local_folder()
{
    fresh local_folder
    cp "$setup" "$dir/$file"
    start && has "Install file found in local folder" && installed
}
path_argument()
{
    fresh path_argument
    mkdir "$work/share" && cp "$setup" "$work/share/$file"
    start "/path=$work/share" && has "copying file from" && cmp -s "$setup" "$dir/$file" && installed
}
download_server()
{
    fresh download_server
    cp "$setup" "$downloads/$file"
    start && cmp -s "$setup" "$dir/$file" && installed
}
mirror()
{
    fresh mirror
    cp "$setup" "$mirror/$file"
    start && has "File not found on server" && has "Source: http://www.mirror.example/files/$file" &&
        cmp -s "$setup" "$dir/$file" && installed
}

for job in nowhere already_installed local_folder path_argument download_server mirror; do
    check $job
done
echo "$passed passed, $failed failed"
[ $failed = 0 ]
