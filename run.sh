#!/usr/bin/env bash
# Builds and runs the CRM here: Apache with mod_mono under Mono, MariaDB standing in for SQL Server,
# an SMTP sink for outgoing mail and dovecot for incoming mail, all on loopback.
#   bash run.sh start   install what is missing, build, start everything, print the URL and the first login
#   bash run.sh stop    stop everything
#   bash run.sh build   build src/bin (and the client libraries)
#   bash run.sh test    start on a fresh database, run the tests, stop; exits non-zero on any failure
set -u
ROOT="$(cd "$(dirname "$0")" && pwd)"
RUN="$ROOT/.run"
SRC="$ROOT/src"
DB_PORT=3307
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

log() { echo "run.sh: $*"; }

install() {
	local pkgs=() p
	for p in mono-complete libapache2-mod-mono mariadb-server dovecot-pop3d dovecot-imapd postfix; do
		dpkg -s "$p" >/dev/null 2>&1 || pkgs+=("$p")
	done
	if [ ${#pkgs[@]} -gt 0 ]; then
		log "installing ${pkgs[*]}"
		apt-get update -q >/dev/null
		DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${pkgs[@]}" >/dev/null || { log "apt-get install failed"; exit 1; }
	fi
	# the Debian packages start their own services; this script runs its own on other ports
	for p in apache2 mariadb dovecot postfix; do service "$p" stop >/dev/null 2>&1 || true; done
	if [ ! -f "$ROOT/node_modules/jquery/dist/jquery.min.js" ] || [ ! -f "$ROOT/node_modules/jquery-ui-dist/jquery-ui.min.js" ]; then
		(cd "$ROOT" && npm ci --no-audit --no-fund >/dev/null) || { log "npm ci failed"; exit 1; }
	fi
}

build() {
	mkdir -p "$SRC/js/lib"
	cp "$ROOT/node_modules/jquery/dist/jquery.min.js" "$ROOT"/node_modules/jquery-ui-dist/jquery-ui.min.{js,css} "$SRC/js/lib/"
	cp -r "$ROOT/node_modules/jquery-ui-dist/images" "$SRC/js/lib/"
	(
		flock 9
		dotnet build "$SRC/ZendeBex.csproj" -nologo -v q -clp:ErrorsOnly
	) 9>/tmp/zendebex-build.lock || { log "build failed"; exit 1; }
}

start_db() {
	local fresh=0
	mkdir -p "$RUN"
	if [ ! -d "$RUN/mysql/mysql" ]; then
		mariadb-install-db --user=root --datadir="$RUN/mysql" --auth-root-authentication-method=normal >"$RUN/mariadb-install.log" 2>&1 \
			|| { log "mariadb-install-db failed, see $RUN/mariadb-install.log"; exit 1; }
		fresh=1
	fi
	mariadbd --user=root --datadir="$RUN/mysql" --port=$DB_PORT --bind-address=127.0.0.1 \
		--socket="$RUN/mysqld.sock" --pid-file="$RUN/mysqld.pid" --log-error="$RUN/mariadb.log" \
		--character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci >/dev/null 2>&1 &
	for _ in $(seq 60); do
		mariadb -uroot -S "$RUN/mysqld.sock" -e "SELECT 1" >/dev/null 2>&1 && break
		sleep 0.5
	done
	if [ $fresh = 1 ]; then
		mariadb -uroot -S "$RUN/mysqld.sock" < "$ROOT/db/schema.sql" || { log "loading db/schema.sql failed"; exit 1; }
	fi
}

start_mail() {
	mkdir -p "$RUN/mail" "$RUN/dovecot/mail"
	chown -R postfix "$RUN/mail" 2>/dev/null || true
	smtp-sink -u postfix -R / -d "$RUN/mail/%Y%m%d%H%M%S." 127.0.0.1:2525 100 >"$RUN/smtp-sink.log" 2>&1 </dev/null &
	echo $! >"$RUN/smtp-sink.pid"
	# one mailbox, user crm / password crm, for POP3 and IMAP
	echo "crm:{PLAIN}crm:$(id -u dovenull):$(id -g dovenull)::$RUN/dovecot/mail" >"$RUN/dovecot/passwd"
	chown -R dovenull:dovenull "$RUN/dovecot/mail"
	cat >"$RUN/dovecot/dovecot.conf" <<EOF
protocols = pop3 imap
listen = 127.0.0.1
base_dir = $RUN/dovecot/base
state_dir = $RUN/dovecot/state
log_path = $RUN/dovecot/dovecot.log
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain login
mail_location = maildir:~/Maildir
first_valid_uid = 1
passdb {
  driver = passwd-file
  args = $RUN/dovecot/passwd
}
userdb {
  driver = passwd-file
  args = $RUN/dovecot/passwd
}
service pop3-login {
  inet_listener pop3 {
    address = 127.0.0.1
    port = 1110
  }
}
service imap-login {
  inet_listener imap {
    address = 127.0.0.1
    port = 1143
  }
}
pop3_uidl_format = %08Xu%08Xv
EOF
	dovecot -c "$RUN/dovecot/dovecot.conf" >/dev/null 2>&1 </dev/null || { log "dovecot failed, see $RUN/dovecot/dovecot.log"; exit 1; }
}

start_web() {
	mkdir -p "$RUN/apache" "$RUN/mono"
	chown www-data "$RUN/apache" "$RUN/mono"
	cat >"$RUN/apache/httpd.conf" <<EOF
ServerRoot /etc/apache2
ServerName 127.0.0.1
PidFile $RUN/apache/httpd.pid
ErrorLog $RUN/apache/error.log
Mutex file:$RUN/apache
LoadModule mpm_prefork_module /usr/lib/apache2/modules/mod_mpm_prefork.so
LoadModule authz_core_module /usr/lib/apache2/modules/mod_authz_core.so
LoadModule mime_module /usr/lib/apache2/modules/mod_mime.so
LoadModule dir_module /usr/lib/apache2/modules/mod_dir.so
LoadModule mono_module /usr/lib/apache2/modules/mod_mono.so.0.0.0
User www-data
Group www-data
TypesConfig /etc/mime.types
Listen 127.0.0.1:8080
Listen 127.0.0.1:8081
MonoAutoApplication disabled
<VirtualHost 127.0.0.1:8080>
  DocumentRoot $SRC
  MonoServerPath crm /usr/bin/mod-mono-server4
  MonoApplications crm "/:$SRC"
  MonoUnixSocket crm $RUN/mono/crm
  MonoSetEnv crm HOME=$RUN/mono
  <Location />
    Require all granted
    MonoSetServerAlias crm
    SetHandler mono
  </Location>
</VirtualHost>
<VirtualHost 127.0.0.1:8081>
  DocumentRoot $ROOT/stubs/helpdesk
  MonoServerPath helpdesk /usr/bin/mod-mono-server4
  MonoApplications helpdesk "/:$ROOT/stubs/helpdesk"
  MonoUnixSocket helpdesk $RUN/mono/helpdesk
  MonoSetEnv helpdesk HOME=$RUN/mono
  <Location />
    Require all granted
    MonoSetServerAlias helpdesk
    SetHandler mono
  </Location>
</VirtualHost>
EOF
	apache2 -f "$RUN/apache/httpd.conf" -k start >/dev/null 2>&1 </dev/null || { log "apache2 failed, see $RUN/apache/error.log"; exit 1; }
	for _ in $(seq 120); do
		[ "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/Login.aspx)" = 200 ] && return 0
		sleep 1
	done
	log "the site did not answer on http://127.0.0.1:8080/Login.aspx, see $RUN/apache/error.log"
	exit 1
}

start() {
	install
	build
	stop >/dev/null 2>&1
	start_db
	start_mail
	start_web
	log "CRM at http://127.0.0.1:8080/  (first login: admin / admin)"
}

stop() {
	[ -f "$RUN/apache/httpd.pid" ] && apache2 -f "$RUN/apache/httpd.conf" -k stop
	pkill -f "mod-mono-server4.exe.*$RUN/mono/" 2>/dev/null
	[ -f "$RUN/dovecot/dovecot.conf" ] && dovecot -c "$RUN/dovecot/dovecot.conf" stop 2>/dev/null
	[ -f "$RUN/smtp-sink.pid" ] && kill "$(cat "$RUN/smtp-sink.pid")" 2>/dev/null
	[ -f "$RUN/mysqld.pid" ] && kill "$(cat "$RUN/mysqld.pid")" 2>/dev/null
	for _ in $(seq 40); do
		pgrep -f "mariadbd.*$RUN/mysql" >/dev/null || pgrep -f "apache2 -f $RUN" >/dev/null || break
		sleep 0.5
	done
	rm -f "$RUN/apache/httpd.pid" "$RUN/smtp-sink.pid" "$RUN/mysqld.pid"
	return 0
}

run_tests() {
	local out rc total failed errors skipped runner
	stop >/dev/null 2>&1
	rm -rf "$RUN"
	start
	dotnet build "$ROOT/tests/ZendeBex.Tests/ZendeBex.Tests.csproj" -nologo -v q -clp:ErrorsOnly || { log "test build failed"; stop; exit 1; }
	runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
	out="$RUN/test-output.txt"
	mono "$runner" "$ROOT/tests/ZendeBex.Tests/bin/ZendeBex.Tests.dll" -noshadow -verbose 2>&1 | tee "$out"
	rc=${PIPESTATUS[0]}
	stop
	read -r total errors failed skipped < <(grep -oE "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" "$out" | tail -1 | tr -dc '0-9 ' | tr -s ' ')
	total=${total:-0}; failed=$(( ${failed:-0} + ${errors:-0} )); skipped=${skipped:-0}
	echo "$((total - failed - skipped)) passed, $failed failed, $skipped skipped"
	[ "$rc" = 0 ] && [ "$failed" = 0 ] && [ "$total" -gt 0 ]
}

case "${1:-}" in
	start) start ;;
	stop) stop ;;
	build) build ;;
	test) run_tests ;;
	*) echo "usage: bash run.sh start|stop|build|test"; exit 2 ;;
esac
