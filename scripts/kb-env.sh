# What the program needs on this machine, sourced by start.sh and test.sh: Debian's packages,
# the build, and the stand-ins for what can't be had here (see the README).
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
CONFIGURATION=${CONFIGURATION:-Release}
SUDO=""
[ "$(id -u)" = 0 ] || SUDO=sudo

install_packages()
{
	local missing="" package
	for package in mono-complete xvfb openbox fonts-liberation gss-ntlmssp cups printer-driver-cups-pdf poppler-utils gcc; do
		dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
	done
	if [ -n "$missing" ]; then
		$SUDO apt-get update -q
		DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -q $missing
	fi
}

build()
{
	dotnet build "$ROOT/src/KnowledgeBase.csproj" -c "$CONFIGURATION" -nologo -v q
	dotnet build "$ROOT/stubs/SqlServerStub/SqlServerStub.csproj" -c Release -nologo -v q
}

port_open()
{
	(exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null
}

# The SQL Server stand-in (data in $KB_SQL_DATA), Windows sign-in through gss-ntlmssp, the host
# name that DB.Connect() names pointed at this machine, and the PDF printer as the default one.
start_stand_ins()
{
	export NTLM_USER_FILE="$ROOT/stubs/ntlm-users"
	export MONO_IOMAP=all
	export FONTCONFIG_FILE="$ROOT/scripts/fonts.conf"
	export LANG=C.UTF-8
	grep -q "sqlhost.example" /etc/hosts || echo "127.0.0.1 sqlhost.example" | $SUDO tee -a /etc/hosts >/dev/null

	if ! port_open 1433; then
		mkdir -p "$KB_SQL_DATA"
		dotnet "$ROOT/stubs/SqlServerStub/bin/Release/net10.0/SqlServerStub.dll" "$KB_SQL_DATA" >"$KB_SQL_DATA/server.log" 2>&1 &
		SQL_SERVER_PID=$!
		for _ in $(seq 1 60); do
			port_open 1433 && break
			sleep 0.5
		done
	fi

	pgrep -x cupsd >/dev/null || $SUDO cupsd
	for _ in $(seq 1 20); do
		lpstat -r >/dev/null 2>&1 && break
		sleep 0.5
	done
	lpstat -p PDF >/dev/null 2>&1 || $SUDO lpadmin -p PDF -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd -E 2>/dev/null
	$SUDO lpadmin -d PDF
}
