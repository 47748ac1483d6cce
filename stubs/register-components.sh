#!/bin/sh
# Stand-in for the product installer's registry entries (the installer is not in this commit).
# Writes, in Mono's registry, the keys that EllaRix and the toolbox installers read:
#   HKLM\SOFTWARE\Microsoft\.NETFramework\AssemblyFolders\<assembly name>, default value = folder,
#     for each component assembly (Briderix.Power*.dll) found in <folder>;
#   HKLM\SOFTWARE\Microsoft\VisualStudio\<version>, InstallDir = <dir>, for each version=dir given.
# HKLM lives under $MONO_REGISTRY_PATH (Mono's default: /etc/mono/registry). Mono keeps key names
# in lower case, and the programs build an assembly's file name from its key, so each assembly also
# gets a lower-case name (a link) beside it.
# usage: register-components.sh <folder> [<version>=<InstallDir> ...]
set -e
[ $# -ge 1 ] || { echo "usage: $0 <folder> [<version>=<InstallDir> ...]" >&2; exit 2; }
hklm="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/microsoft"
folder=$(cd "$1" && pwd)
shift

# set_value <key folder> <value name> <value>
set_value() {
    mkdir -p "$1"
    text=$(printf '%s' "$3" | sed -e 's/&/\&amp;/g' -e 's/</\&lt;/g' -e 's/>/\&gt;/g')
    printf '<values>\n<value name="%s"\ntype="string">%s</value>\n</values>\n' "$2" "$text" > "$1/values.xml"
}

for dll in "$folder"/[Bb][Rr][Ii][Dd][Ee][Rr][Ii][Xx].[Pp][Oo][Ww][Ee][Rr]*.dll; do
    [ -f "$dll" ] || continue
    name=$(basename "$dll" .dll)
    lower=$(printf '%s' "$name" | tr 'A-Z' 'a-z')
    [ "$name" = "$lower" ] || ln -sf "$name.dll" "$folder/$lower.dll"
    set_value "$hklm/.netframework/assemblyfolders/$lower" "" "$folder"
    echo "registered $lower in $folder"
done

for ide in "$@"; do
    version=${ide%%=*}
    set_value "$hklm/visualstudio/$version" InstallDir "${ide#*=}"
    echo "registered Visual Studio $version"
done
