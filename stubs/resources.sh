#!/bin/bash
# Stand-in for Xamarin.Android's resource step: Debian's aapt makes R.java from Resources/ and the
# manifest, and its ids become the C# Resource class under the files' own names.
# Usage: stubs/resources.sh <project dir> <output .cs> <namespace>
set -e
proj=$1; out=$2; ns=$3
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
names=()
for f in "$proj"/Resources/*/*.xml; do
    d=$(basename "$(dirname "$f")"); n=$(basename "$f" .xml)
    mkdir -p "$tmp/res/$d"
    cp "$f" "$tmp/res/$d/${n,,}.xml"
    names+=("$n")
done
mkdir -p "$tmp/gen"
aapt package -f -m -J "$tmp/gen" -M "$proj/Properties/AndroidManifest.xml" -S "$tmp/res" \
    -I /usr/share/android-framework-res/framework-res.apk
rename=""
for n in "${names[@]}"; do rename+="s/ int ${n,,} = / int $n = /;"; done
{
    echo "// Made by stubs/resources.sh from the R.java that aapt generated from Resources/."
    echo "namespace $ns"
    echo "{"
    echo "    public partial class Resource"
    echo "    {"
    sed -n -E 's/^ *public static final class ([a-z])([a-z_]*) \{/        public partial class \u\1\2\n        {/p; s/^ *public static final int ([A-Za-z0-9_]+)=(0x[0-9a-f]+);/            public const int \1 = \2;/p; s/^ *\}$/        }/p' \
        "$(find "$tmp/gen" -name R.java)" | sed -E "/class Layout/,/^        }/{$rename}" | sed '$d'
    echo "    }"
    echo "}"
} > "$out"
